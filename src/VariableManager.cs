using System.Collections.Generic;

// Named numbers shared between the game and its sequences (e.g. "game_timer", the fraction of the match left).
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

	private Dictionary<string, double> _numbers = new Dictionary<string, double>();

	public double GetNumber(string name, double defaultValue)
	{
		double value;
		return _numbers.TryGetValue(name, out value) ? value : defaultValue;
	}

	public void SetNumber(string name, double value)
	{
		_numbers[name] = value;
	}
}
