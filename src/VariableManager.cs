// Named numbers shared between the game and its sequences (e.g. "game_timer", the fraction of the match left).
// Only sequences set them, and none sets one in this build: each reads as the caller's default.
public class VariableManager
{
	private static VariableManager _instance;
	public static VariableManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new VariableManager();
			}
			return _instance;
		}
	}

	public double GetNumber(string name, double defaultValue)
	{
		return defaultValue;
	}
}
