// A large menu button with a glare highlight over it.
public class MenuButtonScript : ButtonScript
{
	public void SetGlareActive(bool active)
	{
		NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Glare"), active);
	}
}
