using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// The story campaign: its missions (read from the "campaigndb" text asset), the one being played,
/// the best score of each won mission, and campaign plus (the campaign replayed once its last mission is won).
/// </summary>
public class CampaignData : MonoBehaviour, ISaveLoadInterface
{
	private static CampaignData _instance;
	public static CampaignData Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("CampaignData");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<CampaignData>();
				_instance.Load();
				Hub.Instance.SaveLoadManager.Register(_instance);
			}
			return _instance;
		}
	}

	public List<SinglePlayerPrefab> Missions = new List<SinglePlayerPrefab>();
	public int CurrentMission;

	private Dictionary<string, int> _highScores = new Dictionary<string, int>();

	private void Load()
	{
		TextAsset asset = EB.Assets.Load<TextAsset>("campaigndb");
		ArrayList missions = (ArrayList)EB.JSON.Parse(asset.text);
		EB.Assets.Unload(asset);

		foreach (Hashtable data in missions)
		{
			GameObject go = new GameObject((string)data["name"]);
			go.transform.parent = transform;
			SinglePlayerPrefab mission = go.AddComponent<SinglePlayerPrefab>();
			EB.Serialization.Deserialize(data, ref mission);
			mission.Players = MakeRobots((ArrayList)data["robots"], go.transform);
			List<SinglePlayerPrefab.CampaignPlusData> plus = new List<SinglePlayerPrefab.CampaignPlusData>();
			foreach (Hashtable p in (ArrayList)data["plus"])
			{
				plus.Add(new SinglePlayerPrefab.CampaignPlusData { minLevel = EB.Dot.Integer("minLevel", p, 0), RandomPlayers = MakeRobots((ArrayList)p["robots"], go.transform) });
			}
			mission.CampaignPlusTable = plus.ToArray();
			SinglePlayerRewards rewards = go.AddComponent<SinglePlayerRewards>();
			EB.Serialization.Deserialize(data["rewards"], ref rewards);
			Missions.Add(mission);
		}
		EB.Debug.Log("Loaded " + Missions.Count + " campaign missions");
	}

	// Makes the robots described in the data (CharacterPrefab fields by name) as children of parent.
	public static CharacterPrefab[] MakeRobots(ArrayList data, Transform parent)
	{
		CharacterPrefab[] robots = new CharacterPrefab[data.Count];
		for (int i = 0; i < robots.Length; ++i)
		{
			GameObject go = new GameObject(EB.Dot.String("Name", data[i], "robot"));
			go.transform.parent = parent;
			robots[i] = go.AddComponent<CharacterPrefab>();
			EB.Serialization.Deserialize(data[i], ref robots[i]);
		}
		return robots;
	}

	public SinglePlayerPrefab CurrentMissionPrefab()
	{
		return Missions[CurrentMission];
	}

	public SinglePlayerRewards GetCurrentMissionRewards()
	{
		return CurrentMissionPrefab().GetComponent<SinglePlayerRewards>();
	}

	public bool IsLastMission()
	{
		return CurrentMission == Missions.Count - 1;
	}

	public bool IsNextMissionUnlocked()
	{
		return !IsLastMission() && UnlocksManager.Instance.IsUnlocked(Missions[CurrentMission + 1].name);
	}

	public bool IsCampaignPlus()
	{
		return _highScores.ContainsKey(Missions[Missions.Count - 1].name);
	}

	// Records the score of a won mission; true when it beats the mission's best. The win opens the mission and the
	// next one a frame later, as the server answers, once the game's end has counted its first-win rewards.
	public bool SetHighScore(SinglePlayerPrefab mission, int score)
	{
		SinglePlayerPrefab next = Missions[Mathf.Min(Missions.IndexOf(mission) + 1, Missions.Count - 1)];
		EB.Coroutines.NextFrame(() =>
		{
			UnlocksManager.Instance.Unlock(mission.name);
			UnlocksManager.Instance.Unlock(next.name);
		});
		int best;
		if (_highScores.TryGetValue(mission.name, out best) && score <= best)
		{
			return false;
		}
		_highScores[mission.name] = score;
		Hub.Instance.SaveLoadManager.Save(this);
		return true;
	}

	public string Key { get { return "campaign"; } }
	public bool PostLoadSaveRequired { get { return false; } }

	public IEnumerator Save(Id userId, Hashtable data)
	{
		foreach (KeyValuePair<string, int> p in _highScores)
		{
			data[p.Key] = p.Value;
		}
		yield break;
	}

	public IEnumerator Load(Id userId, Hashtable data)
	{
		_highScores.Clear();
		foreach (DictionaryEntry e in data)
		{
			_highScores[(string)e.Key] = System.Convert.ToInt32(e.Value);
		}
		yield break;
	}

	public IEnumerator PostLoad(Id userId)
	{
		yield break;
	}
}
