using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

// Items unlocked ahead of the player's level, and the championship milestones already celebrated.
public class UnlocksManager : MonoBehaviour, ISaveLoadInterface
{
	// Appended to an item name once the player has found it in a crate.
	public const string showUnlockSuffix = "_show";

	public static UnlocksManager Instance { get; private set; }

	List<string> _unlocked = new List<string>();
	int _divisionsSeen;
	bool _allStars;

	void Awake()
	{
		Instance = this;
		Hub.Instance.SaveLoadManager.Register(this);
	}

	public bool IsUnlocked(string name)
	{
		return _unlocked.Contains(name);
	}

	public Coroutine Unlock(string name)
	{
		if (!IsUnlocked(name))
		{
			_unlocked.Add(name);
			Hub.Instance.SaveLoadManager.Save(this);
		}
		return null;
	}

	// The division whose completion has not been celebrated yet (1 bronze, 2 silver, 3 gold), else 0;
	// setting it marks the current divisions as celebrated.
	public int unlockedDivision
	{
		get
		{
			int won = DivisionsWon();
			return won > _divisionsSeen ? won : 0;
		}
		set
		{
			_divisionsSeen = DivisionsWon();
			Hub.Instance.SaveLoadManager.Save(this);
		}
	}

	// Every division before the last open one is won; the last one too once the championship is finished.
	static int DivisionsWon()
	{
		return ChampionshipData.DivisionsUnlocked() + (ChampionshipData.Instance.IsFinishedChampionship() ? 1 : 0);
	}

	public bool _hasCollectedAllStars
	{
		get { return _allStars; }
		set
		{
			_allStars = value;
			Hub.Instance.SaveLoadManager.Save(this);
		}
	}

	public string Key
	{
		get { return "unlocks"; }
	}

	public bool PostLoadSaveRequired
	{
		get { return false; }
	}

	public IEnumerator Save(Id userId, Hashtable data)
	{
		data["items"] = new ArrayList(_unlocked);
		data["divisions"] = _divisionsSeen;
		data["allStars"] = _allStars;
		yield break;
	}

	public IEnumerator Load(Id userId, Hashtable data)
	{
		_unlocked.Clear();
		foreach (object name in EB.Dot.Array("items", data, new ArrayList()))
		{
			_unlocked.Add(name.ToString());
		}
		_divisionsSeen = EB.Dot.Integer("divisions", data, 0);
		_allStars = EB.Dot.Bool("allStars", data, false);
		yield break;
	}

	public IEnumerator PostLoad(Id userId)
	{
		yield break;
	}
}
