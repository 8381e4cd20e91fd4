// The start: does what Unity's first scene would for Blastron.
public static class Program
{
	public static void Main(string[] args)
	{
	}
}
