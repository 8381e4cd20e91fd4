/*
 * Holds hall-of-fame bracket tuning as a lazily loaded singleton and maps point totals to bracket
 * levels. It also computes the points awarded for a finishing place and can spawn a master
 * sequence object that persists across scenes. Level, Points, ToAlmostNextLevel and
 * RivetMultiplier all index into _brackets, and Level treats that array as ordered by rising _max.
 */
using UnityEngine;
using EB.Sparx;

public class HoFData : MonoBehaviour {

	static private string _masterSequencePath = "Prefab_Sequences/sequence_hof_master";

	private static HoFData _instance;
	/// <summary>
	/// The first access loads the hof/hof asset and caches its HoFData component. Later calls
	/// return the cached component.
	/// </summary>
	public static HoFData Instance
	{
		get {
			if(_instance == null)
			{
				GameObject go = EB.Assets.Load("hof/hof") as GameObject;
				_instance = go.GetComponent<HoFData>();
			}
			return _instance;
		}
		private set { _instance = value; }
	}

	public static void CreateHoFMasterSeq()
	{
		Object masterCSTaskPrefab = EB.Assets.Load(_masterSequencePath);
		if(masterCSTaskPrefab != null)
		{
			GameObject cstaskIns = Instantiate(masterCSTaskPrefab) as GameObject;
			DontDestroyOnLoad(cstaskIns);			
		}
	}

	[System.Serializable]
	public class HoFBracket {
		public string _name;
		public int _max;
		public float _scoreMultiplier = 0.0002f;
		public int _differentialBonus = 3;
		public int[] _bracketBonus = { 25, 20, 16, 10 };
		public float _rivetMultiplier = 1;

		/// <summary>
		/// The place argument indexes both hofPoints and _bracketBonus, so with the default bonus
		/// table it must be below 4. For example, place 0 with score 11619 and points {44,55,33,76}
		/// gives an average of the others of 164/3≈54.67. Since 44 is not above that average the
		/// differential is +3, and 25+2.3238+3+0.5 floors to 30.
		/// </summary>
		public int Calculate(int place, int score, int[] hofPoints)
		{
			int count = hofPoints.Length;

			// Average of the other players' points
			float average = 0f;
			for(int i = 0; i < count; ++i)
			{
				if(i == place)
				{
					continue;
				}
				average += hofPoints[i];
			}
			// With a single player the average stays 0, and the division is skipped so it cannot
			// divide by zero.
			if(count > 1)
			{
				average /= count - 1;
			}

			float differential = hofPoints[place] > average ? -_differentialBonus : _differentialBonus;
			return Mathf.FloorToInt(_bracketBonus[place] + score * _scoreMultiplier + differential + 0.5f);
		}
	}
	public HoFBracket[] _brackets = new HoFBracket[5];

	private int[] _testScores = { 11619, 7748, 4804, 3947 };
	private int[] _testHoF = { 44, 55, 33, 76 };

	/// <summary>
	/// Returns the first bracket whose _max is at least hofPoints. Totals above every _max clamp to
	/// the last bracket.
	/// </summary>
	public int Level(int hofPoints)
	{
		for(int i = 0; i < _brackets.Length; ++i)
		{
			if(hofPoints <= _brackets[i]._max)
			{
				return i;
			}
		}
		return _brackets.Length - 1;
	}

	public int Points(int bracket, int place, int score, int[] hofPoints)
	{
		return _brackets[bracket].Calculate(place, score, hofPoints);
	}

	/// <summary>
	/// Returns how far points is below the current bracket's cap. The top bracket returns 0.
	/// </summary>
	public int ToAlmostNextLevel(int level, int points)
	{
		if(level < _brackets.Length - 1)
		{
			return _brackets[level]._max - points;
		}
		return 0;
	}
	
	// Bonus rivet multiplier determined byreaching a level
	public float RivetMultiplier(int bracket)
	{
		if (bracket < _brackets.Length)
		{
			return _brackets[bracket]._rivetMultiplier;
		}
		return 1.0f;
	}

	public void TestBracket()
	{
		int b = 1;

		for(int i = 0; i < 4; ++i)
		{
			Debug.Log("ACE: " + _brackets[b].Calculate(i, _testScores[i], _testHoF));
		}
	}
}
