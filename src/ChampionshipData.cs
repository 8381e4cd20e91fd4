using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// The championship: its divisions and stages (read from the "championshipdb" text asset), the star
/// reward tiers, the stage the player picked, and the player's progress (played, stars, high scores).
/// </summary>
public class ChampionshipData : MonoBehaviour, ISaveLoadInterface
{
	// Progress of one stage: star state is -1 until the stage is won, then the best GetStarsFor result.
	class StageRecord
	{
		public bool played;
		public int stars = -1;
		public int points;
		public int kills;
	}

	private static ChampionshipData _instance;
	public static ChampionshipData Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("ChampionshipData");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<ChampionshipData>();
				_instance.Load();
				Hub.Instance.SaveLoadManager.Register(_instance);
			}
			return _instance;
		}
	}

	public static ChampionshipRewardTiers RewardTiers { get { return Instance._rewardTiers; } }

	public int _selectedDivision = -1;
	public Division.Stage SelectedStage { get; set; }
	public bool _rewardWeapon;
	public bool _rewardItem;

	private List<Division> _divisions = new List<Division>();
	private ChampionshipRewardTiers _rewardTiers;
	private Dictionary<int, StageRecord> _records = new Dictionary<int, StageRecord>();
	private int _playDivision = -1;
	private Division.Stage _playStage;

	private void Load()
	{
		TextAsset asset = EB.Assets.Load<TextAsset>("championshipdb");
		Hashtable data = (Hashtable)EB.JSON.Parse(asset.text);
		EB.Assets.Unload(asset);

		foreach (object divData in (ArrayList)data["divisions"])
		{
			GameObject go = new GameObject("division" + _divisions.Count);
			go.transform.parent = transform;
			Division div = go.AddComponent<Division>();
			EB.Serialization.Deserialize(divData, ref div);
			ArrayList stages = EB.Dot.Array("st", divData, null);
			for (int i = 0; i < div._stages.Length; ++i)
			{
				Division.Stage stage = div._stages[i];
				Hashtable story = EB.Dot.Object("story", stages[i], new Hashtable());
				stage.worldStory = new Division.StoryBuilder { storycharacters = Story(story["w"], _divisions.Count, stage) };
				stage.introStory = new Division.StoryBuilder { storycharacters = Story(story["in"], _divisions.Count, stage) };
				stage.outroStory = new Division.OutroStoryCharacters
				{
					win = new Division.OutroStoryCharacters.state { storycharacters = Story(story["win"], _divisions.Count, stage) },
					lose = new Division.OutroStoryCharacters.state { storycharacters = Story(story["lose"], _divisions.Count, stage) }
				};
			}
			_divisions.Add(div);
		}

		_rewardTiers = gameObject.AddComponent<ChampionshipRewardTiers>();
		EB.Serialization.Deserialize(data["tiers"], ref _rewardTiers.Tiers);
		_rewardTiers.Init();

		EB.Debug.Log("Loaded " + _divisions.Count + " championship divisions");
	}

	// The characters of one of a stage's stories: on their side, the player or the robot of that name in the
	// stage's championship prefab, playing one animation for each line of the story ("" for none).
	private static List<Division.StoryCharacters> Story(object data, int division, Division.Stage stage)
	{
		List<Division.StoryCharacters> list = new List<Division.StoryCharacters>();
		foreach (Hashtable c in data != null ? (ArrayList)data : new ArrayList())
		{
			Division.StoryCharacters character = new Division.StoryCharacters();
			character.side = (Division.StoryCharacters.speakerSide)System.Enum.Parse(typeof(Division.StoryCharacters.speakerSide), (string)c["side"]);
			if (c.ContainsKey("speaker"))
			{
				character._Speaker = Prefab(division, stage).transform.Find((string)c["speaker"]).gameObject;
			}
			EB.Serialization.Deserialize(c["anims"], ref character.animationForBots);
			list.Add(character);
		}
		return list;
	}

	// The stage's championship prefab (its AI robots and loadout), where StoryManager loads it too.
	private static GameObject Prefab(int division, Division.Stage stage)
	{
		string[] folders = { "Div_01_Bronze", "Div_02_Silver", "Div_03_Gold" };
		return (GameObject)EB.Assets.Load("prefabs/" + folders[division] + "/" + stage._championshipPrefab);
	}

	public Division GetDivision(int index)
	{
		return _divisions[index];
	}

	private StageRecord Record(int division, Division.Stage stage)
	{
		int key = division * 100 + GetDivision(division).FindIndexForStage(stage);
		StageRecord rec;
		if (!_records.TryGetValue(key, out rec))
		{
			rec = new StageRecord();
			_records[key] = rec;
		}
		return rec;
	}

	public static int StarState(int division, Division.Stage stage)
	{
		return Instance.Record(division, stage).stars;
	}

	public void UpdateStarState(int division, Division.Stage stage, int points, int kills)
	{
		StageRecord rec = Record(division, stage);
		rec.stars = Mathf.Max(rec.stars, stage.GetStarsFor(points, kills));
		Hub.Instance.SaveLoadManager.Save(this);
	}

	public void SetPlayed(int division, Division.Stage stage, bool played)
	{
		Record(division, stage).played = played;
		Hub.Instance.SaveLoadManager.Save(this);
	}

	public bool IsFirstTime(int division, Division.Stage stage)
	{
		return !Record(division, stage).played;
	}

	public void GetHighScore(int division, Division.Stage stage, out int points, out int kills)
	{
		StageRecord rec = Record(division, stage);
		points = rec.points;
		kills = rec.kills;
	}

	// Keeps the better result (kills first in kill-count stages); true when it beat the old one.
	public bool SetHighScore(int division, Division.Stage stage, int points, int kills)
	{
		StageRecord rec = Record(division, stage);
		bool killCount = stage._mode == GameAttributes.GameModeType.KillCount;
		int score = killCount ? kills : points;
		int best = killCount ? rec.kills : rec.points;
		if (score <= best)
		{
			return false;
		}
		rec.points = points;
		rec.kills = kills;
		Hub.Instance.SaveLoadManager.Save(this);
		return true;
	}

	public static int TotalStars()
	{
		int total = 0;
		foreach (StageRecord rec in Instance._records.Values)
		{
			total += rec.stars + 1;
		}
		return total;
	}

	public static int MaxStars()
	{
		int total = 0;
		foreach (Division div in Instance._divisions)
		{
			total += div._stages.Length * 3;
		}
		return total;
	}

	private bool IsDivisionWon(int division)
	{
		foreach (Division.Stage stage in GetDivision(division)._stages)
		{
			if (StarState(division, stage) < 0)
			{
				return false;
			}
		}
		return true;
	}

	// Index of the last division open to play: each opens once every stage of the one before is won.
	public static int DivisionsUnlocked()
	{
		int div = 0;
		while (div < Instance._divisions.Count - 1 && Instance.IsDivisionWon(div))
		{
			div++;
		}
		return div;
	}

	public static int CurrentDivision { get { return DivisionsUnlocked(); } }
	public static int CurrentDivIndex { get { return DivisionsUnlocked(); } }

	// The first stage of the division not won yet (the last one once all are).
	public static Division.Stage CurrentForDiv(int division)
	{
		Division.Stage[] stages = Instance.GetDivision(division)._stages;
		foreach (Division.Stage stage in stages)
		{
			if (StarState(division, stage) < 0)
			{
				return stage;
			}
		}
		return stages[stages.Length - 1];
	}

	public static int StageIndexFromName(int division, string level)
	{
		return System.Array.FindIndex(Instance.GetDivision(division)._stages, s => s._level == level);
	}

	public bool IsStageUnlocked(int division, int stageIndex)
	{
		if (division > DivisionsUnlocked() || stageIndex < 0)
		{
			return false;
		}
		return stageIndex == 0 || StarState(division, GetDivision(division)._stages[stageIndex - 1]) >= 0;
	}

	public bool IsStageUnlocked(int division, Division.Stage stage)
	{
		return IsStageUnlocked(division, GetDivision(division).FindIndexForStage(stage));
	}

	public bool IsFinishedChampionship()
	{
		int last = _divisions.Count - 1;
		return DivisionsUnlocked() == last && IsDivisionWon(last);
	}

	// Whether a progress of (division, stage number) lies past the last stage of the last division.
	public bool IsFinishedChampionship(int division, int stage)
	{
		return division >= _divisions.Count || (division == _divisions.Count - 1 && stage >= GetDivision(division)._stages.Length);
	}

	public void SetupGame(int division, Division.Stage stage)
	{
		_playDivision = division;
		_playStage = stage;
		_selectedDivision = division;
		SelectedStage = stage;
	}

	public int GetSelectedDivision()
	{
		return _playDivision;
	}

	public Division.Stage GetSelectedStage()
	{
		return _playStage;
	}

	public void AddTelemetryEventData(Hashtable eventData)
	{
		eventData["division"] = _playDivision;
		eventData["stage"] = GetDivision(_playDivision).FindIndexForStage(_playStage);
		eventData["level"] = _playStage._level;
		eventData["mode"] = _playStage._mode.ToString();
	}

	// Starts the stage's game with its championship prefab.
	public void PlayGame()
	{
		Prefab(_playDivision, _playStage).GetComponent<ChampionshipPrefab>().Play(_playStage._level, _playStage._mode);
	}

	public string Key { get { return "championship"; } }
	public bool PostLoadSaveRequired { get { return false; } }

	// Each stage's record, keyed by division * 100 + stage index: [played, stars, points, kills].
	public IEnumerator Save(Id userId, Hashtable data)
	{
		foreach (KeyValuePair<int, StageRecord> p in _records)
		{
			data[p.Key.ToString()] = new ArrayList { p.Value.played ? 1 : 0, p.Value.stars, p.Value.points, p.Value.kills };
		}
		yield break;
	}

	public IEnumerator Load(Id userId, Hashtable data)
	{
		_records.Clear();
		foreach (DictionaryEntry e in data)
		{
			ArrayList v = (ArrayList)e.Value;
			_records[int.Parse((string)e.Key)] = new StageRecord { played = System.Convert.ToInt32(v[0]) != 0, stars = System.Convert.ToInt32(v[1]), points = System.Convert.ToInt32(v[2]), kills = System.Convert.ToInt32(v[3]) };
		}
		yield break;
	}

	public IEnumerator PostLoad(Id userId)
	{
		yield break;
	}
}
