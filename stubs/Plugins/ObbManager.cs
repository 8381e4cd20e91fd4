// Stand-in for the Android expansion-file (OBB) manager: off Android the content is local, so a check mounts it.
public class ObbManager
{
	public bool IsMounted { get; private set; }

	public object Check()
	{
		IsMounted = true;
		return null;
	}
}
