/*
 * Holds the player's counters and timestamps, which are in EB.Time.Now seconds, and derives level,
 * progress, offer state and sale time from them together with Tuning. Some mutators save at once
 * (energy, tutorials, soft-currency spending, unlocks, mutes), while AddXP, AddSoftCurrency, the
 * daily collection count and the revenge counters change only memory until the next Save. Match
 * rewards build up in the session fields and reach the profile only through FinalizeSessionData.
 * Load fills missing keys with defaults, several taken from Tuning, and marks a post-load save as
 * required when the data has no "xp".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

// The player's record: level and XP, rivets, energy, tutorial flags, offers, part upgrades and the
// data of the game in progress. Lives on the start-up object; saved through the SaveLoadManager.
public class Profile : MonoBehaviour, ISaveLoadInterface
{
	// The beginner sale runs this long from the end of the multiplayer tutorial.
	const int BeginnerSaleSecs = 48 * 60 * 60;

	/// <summary>
	/// Set in Awake, so the last Profile to wake is the one returned.
	/// </summary>
	public static Profile Instance { get; private set; }

	int _xp;
	int _soft;
	int _energy;
	int _energyMax;
	int _nextEnergyAt;
	int _dailyCollected;
	int _dailyNextTime;
	/// <summary>
	/// int.MinValue means never seen; it compares below any due time or reset time.
	/// </summary>
	int _dailySeenAt = int.MinValue;
	/// <summary>
	/// -1 means the beginner sale has not started.
	/// </summary>
	int _saleStart = -1;
	bool _saleExpired;
	int _gamesSinceRevenge;
	int _revengeThisGame;
	List<string> _tutorials = new List<string>();
	/// <summary>
	/// Upgrade progress per part hash; a missing part reads as 0.
	/// </summary>
	Dictionary<int, float> _upgrades = new Dictionary<int, float>();
	/// <summary>
	/// One unlock frontier per inventory category, indexed by the category's value.
	/// </summary>
	int[] _maxUnlock = new int[(int)InventoryItem.Category.Count];
	List<long> _muted = new List<long>();
	int _sessionXP;
	int _sessionSoft;
	List<int> _sessionTokens = new List<int>();
	/// <summary>
	/// Set by Load when the saved data had no "xp" key.
	/// </summary>
	bool _saveRequired;

	public bool HasRefilledEnergyBefore { get; set; }
	public bool BeginnerSalePopupSeen { get; set; }
	public bool GachaSpinCollectionSeen { get; set; }
	public bool RevengeSaleAlwaysShows { get; set; }
	public int HoFPoints { get; set; }
	public int ConsecutiveChampionshipLosses { get; set; }
	public bool SessionHighScoreAchieved { get; set; }
	public bool recentRename;

	void Awake()
	{
		Instance = this;
		Hub.Instance.SaveLoadManager.Register(this);
	}

	public void Save()
	{
		Hub.Instance.SaveLoadManager.Save(this);
	}

	#region Level
	public int XP
	{
		get { return _xp; }
	}

	public int Level
	{
		get
		{
			Tuning.LevelInfo[] levels = Tuning.Instance.Levels;
			int level = 1;
			// Entry i holds the XP needed for level i + 1, so the result runs from 1 to
			// Levels.Length. Example: thresholds [0, 100, 250] with 120 XP: 120 >= 100 gives level
			// 2, then 120 < 250 stops, returning 2.
			while (level < levels.Length && _xp >= levels[level].XP)
			{
				++level;
			}
			return level;
		}
	}

	public Tuning.LevelInfo NextLevelInfo
	{
		get { return Tuning.Instance.GetLevelInfo(Level + 1); }
	}

	public float LevelProgress
	{
		get
		{
			int from = Tuning.Instance.GetLevelInfo(Level).XP;
			int to = NextLevelInfo.XP;
			// Example: from 100 and to 250 with 175 XP gives 75 / 150 = 0.5. When the next
			// threshold is not above the current one, the result is 1.
			return to > from ? Mathf.Clamp01((float)(_xp - from) / (to - from)) : 1f;
		}
	}

	public void AddXP(int xp)
	{
		// Neither saves nor checks for a level-up; Level is recomputed from _xp whenever it is
		// read.
		_xp += xp;
	}
	#endregion

	#region Currency
	public int SoftCurrency
	{
		get { return _soft; }
	}

	public int HardCurrency
	{
		// Hard currency lives only in the wallet, so Profile neither stores nor saves it.
		get { return Hub.Instance.WalletManager.Balance; }
	}

	public void AddSoftCurrency(int amount)
	{
		_soft += amount;
	}

	public bool RemoveSoftCurrency(int amount)
	{
		// Refuses to spend more than the balance, leaving it unchanged, and saves only on success.
		if (amount > _soft)
		{
			return false;
		}
		_soft -= amount;
		Save();
		return true;
	}

	// Hard currency paid for a vault spin: taken from the wallet.
	public void SpentHardCurrency(int amount)
	{
		if (amount > 0)
		{
			Hub.Instance.WalletManager.Debit(amount, "gacha");
		}
	}
	#endregion

	#region Energy
	public int Energy
	{
		get { return _energy; }
	}

	public int EnergyMax
	{
		get { return _energyMax; }
		set { _energyMax = value; }
	}

	public int NextEnergyAt
	{
		get { return _nextEnergyAt; }
	}

	public void ConsumeEnergy(int amount)
	{
		// The refill timer starts only when energy drops from full; otherwise the existing timer
		// is kept.
		if (_energy >= _energyMax)
		{
			_nextEnergyAt = EB.Time.Now + Tuning.Instance.GrantEnergyInSecs;
		}
		// Clamped at 0, so consuming more than the player holds still succeeds.
		_energy = Mathf.Max(0, _energy - amount);
		Save();
	}

	public void RestoreEnergy(int amount, int nextEnergyAt)
	{
		// Capped at EnergyMax; the caller supplies the next grant time.
		_energy = Mathf.Min(_energyMax, _energy + amount);
		_nextEnergyAt = nextEnergyAt;
		Save();
	}

	public void FullyRestoreEnergy()
	{
		_energy = _energyMax;
		Save();
	}
	#endregion

	#region Tutorials
	public bool IsTutorialDone(string id)
	{
		return _tutorials.Contains(id);
	}

	public void MarkTutorialDone(string id)
	{
		// Duplicates return early, so marking the multiplayer tutorial again cannot restart the
		// sale clock.
		if (IsTutorialDone(id))
		{
			return;
		}
		_tutorials.Add(id);
		if (id == HomeUI.TUTORIAL_MP)
		{
			// Starts the beginner sale clock.
			_saleStart = EB.Time.Now;
		}
		Save();
	}
	#endregion

	#region Offers
	public int DailyOffersCollected
	{
		get { return _dailyCollected; }
	}

	public int DailyOffersNextTime
	{
		get { return _dailyNextTime; }
	}

	// Seen once shown since the offer fell due (or since today's reset); an offer not yet due counts as seen.
	public bool DailyOffersSeen
	{
		get { return _dailyNextTime > EB.Time.Now || _dailySeenAt >= Mathf.Max(_dailyNextTime, LastDailyReset()); }
		set { _dailySeenAt = value ? EB.Time.Now : int.MinValue; }
	}

	public void IncrementDailyOffersCollection()
	{
		++_dailyCollected;
		// The next offer falls due one day after the most recent reset boundary, which is the next
		// boundary.
		_dailyNextTime = LastDailyReset() + 86400;
	}

	int LastDailyReset()
	{
		int reset = Tuning.Instance.DailyRewardsResetTime24HUTC * 3600;
		// Example: a reset hour of 6 gives 21600; at Now = 100000, (100000 - 21600) / 86400 floors
		// to 0, so the result is 21600. Math.Floor moves times before a boundary back one day
		// instead of rounding toward zero.
		return (int)Math.Floor((EB.Time.Now - reset) / 86400.0) * 86400 + reset;
	}

	public bool HasBeginnerSaleStarted()
	{
		return _saleStart >= 0;
	}

	public bool HasBeginnerSaleExpired()
	{
		// Asking can expire the sale as a side effect, because UpdateBeginnerSaleTimeRemaining
		// saves the expiry.
		return HasBeginnerSaleStarted() && UpdateBeginnerSaleTimeRemaining() == 0;
	}

	public int UpdateBeginnerSaleTimeRemaining()
	{
		if (!HasBeginnerSaleStarted() || _saleExpired)
		{
			return 0;
		}
		// Example: a sale started at 1000 ends at 1000 + 172800 = 173800.
		int left = _saleStart + BeginnerSaleSecs - EB.Time.Now;
		if (left <= 0)
		{
			// The persisted flag keeps the remaining time at 0 even if the clock later reads
			// earlier.
			ExpireBeginnerSale();
			return 0;
		}
		return left;
	}

	public void ExpireBeginnerSale()
	{
		_saleExpired = true;
		Save();
	}

	public bool RevengeSaleAvailable
	{
		get
		{
			// After being shown in this game, it stays available up to the per-game maximum;
			// otherwise it needs the configured number of games since it was last shown.
			if (_revengeThisGame > 0)
			{
				return _revengeThisGame < Tuning.Instance.RevengeSaleMaxFrequencyPerGame;
			}
			return _gamesSinceRevenge >= Tuning.Instance.RevengeSaleGapNumberOfGames;
		}
	}

	public void OnRevengeSaleShown()
	{
		++_revengeThisGame;
		// Showing the sale restarts the gap count of games.
		_gamesSinceRevenge = 0;
	}

	public void OnGamePlayed()
	{
		++_gamesSinceRevenge;
		// A new game resets the per-game count; only the gap count is saved.
		_revengeThisGame = 0;
	}

	// Vault spins won in games and not yet handed out are dropped.
	public void ClearSeriesGachaAwards()
	{
		_sessionTokens.Clear();
	}
	#endregion

	#region Robot
	public CharacterDB.Recipe recipe
	{
		get { return CharacterManager.Instance.LocalPlayer.recipe; }
	}

	public float GetPartUpgradeProgress(int partHash)
	{
		float progress;
		_upgrades.TryGetValue(partHash, out progress);
		return progress;
	}

	public void SetPartUpgradeProgress(int partHash, float progress)
	{
		_upgrades[partHash] = progress;
		// Keeps the live recipe's progress in step for every slot that uses this part; nothing is
		// saved here.
		CharacterDB.Recipe r = recipe;
		for (int i = 0; i < r.parts.Length; ++i)
		{
			if (r.parts[i] == partHash)
			{
				r.UpgradeProgress[i] = progress;
			}
		}
	}

	public float GetRobotAttributeValue(RobotAttribute.RobotAttributeType type)
	{
		return PartManager.Instance.GetTotalAttributeValue(recipe, type);
	}

	public int GetMaxItemUnlockLevel(InventoryItem.Category category)
	{
		return _maxUnlock[(int)category];
	}

	// Moves the unlock frontier to the first level from 'level' on that still has a locked item.
	public void SetNextMaxUnlockLevel(InventoryItem.Category category, int level)
	{
		int next = int.MaxValue;
		foreach (InventoryDB.MetaData md in InventoryDB.GetCategoryList(category))
		{
			if (md.levelRequired >= level && md.levelRequired < next && md.IsLocked && !md.IsHidden)
			{
				next = md.levelRequired;
			}
		}
		// If no visible locked item has a required level at or above 'level', the frontier becomes
		// 'level' itself.
		_maxUnlock[(int)category] = next == int.MaxValue ? level : next;
		Save();
	}

	public int HoFLevel()
	{
		return HoFData.Instance.Level(HoFPoints);
	}
	#endregion

	#region Chat
	public bool UserMuted(long userId)
	{
		return _muted.Contains(userId);
	}

	public void MuteUser(Id userId, bool mute)
	{
		// Removing first means muting twice cannot add a duplicate, and unmuting an id that is not
		// muted does nothing.
		_muted.Remove(userId.Value);
		if (mute)
		{
			_muted.Add(userId.Value);
		}
		Save();
	}
	#endregion

	#region Session
	public void AddSessionXP(int xp)
	{
		_sessionXP += xp;
	}

	public void AddSessionSoftCurrency(int amount)
	{
		_sessionSoft += amount;
	}

	public void AddSessionGachaToken(int boxId)
	{
		_sessionTokens.Add(boxId);
	}

	public void RewardSessionGachaSpins()
	{
		foreach (int boxId in _sessionTokens)
		{
			GachaManager.Instance.AddFreeSpin(boxId);
		}
		_sessionTokens.Clear();
	}

	// The game counts: loot picked up and spins won are the player's.
	public void FinalizeSessionData()
	{
		EB.Debug.Log("Profile: session gives " + _sessionXP + " xp, " + _sessionSoft + " rivets, " + _sessionTokens.Count + " spins");
		// Totals are added before ClearSessionData zeroes them; nothing in this path calls Save.
		AddXP(_sessionXP);
		AddSoftCurrency(_sessionSoft);
		RewardSessionGachaSpins();
		ClearSessionData();
	}

	public void ClearSessionData()
	{
		_sessionXP = 0;
		_sessionSoft = 0;
		_sessionTokens.Clear();
		// Also resets the high-score flag, so the next session starts without it.
		SessionHighScoreAchieved = false;
	}
	#endregion

	#region ISaveLoadInterface
	public string Key
	{
		get { return "profile"; }
	}

	public bool PostLoadSaveRequired
	{
		get { return _saveRequired; }
	}

	public IEnumerator Save(Id userId, Hashtable data)
	{
		data["xp"] = _xp;
		data["soft"] = _soft;
		data["energy"] = _energy;
		data["energyMax"] = _energyMax;
		data["energyAt"] = _nextEnergyAt;
		data["refilled"] = HasRefilledEnergyBefore;
		// Copied into new ArrayLists, so the save data does not share the live lists.
		data["tutorials"] = new ArrayList(_tutorials);
		data["dailyCollected"] = _dailyCollected;
		data["dailyAt"] = _dailyNextTime;
		data["dailySeen"] = _dailySeenAt;
		data["saleStart"] = _saleStart;
		data["saleExpired"] = _saleExpired;
		data["salePopup"] = BeginnerSalePopupSeen;
		data["revengeGap"] = _gamesSinceRevenge;
		Hashtable upgrades = new Hashtable();
		foreach (KeyValuePair<int, float> kv in _upgrades)
		{
			// Keys are stored as strings; Load parses them back with int.Parse.
			upgrades[kv.Key.ToString()] = kv.Value;
		}
		data["upgrades"] = upgrades;
		data["maxUnlock"] = new ArrayList(_maxUnlock);
		data["hofp"] = HoFPoints;
		data["champLosses"] = ConsecutiveChampionshipLosses;
		data["muted"] = new ArrayList(_muted);
		// CharacterManager writes the recipe into the same table, and Load reads it back under
		// "recipe".
		CharacterManager.Instance.SerializeRecipe(data);
		yield break;
	}

	public IEnumerator Load(Id userId, Hashtable data)
	{
		// A missing "xp" key marks a new profile, and PostLoadSaveRequired then asks for a save.
		_saveRequired = !data.ContainsKey("xp");
		_xp = EB.Dot.Integer("xp", data, 0);
		_soft = EB.Dot.Integer("soft", data, Tuning.Instance.DefaultRivets);
		_energyMax = EB.Dot.Integer("energyMax", data, Tuning.Instance.EnergyStartMax);
		// Read after _energyMax, because missing energy defaults to full.
		_energy = EB.Dot.Integer("energy", data, _energyMax);
		_nextEnergyAt = EB.Dot.Integer("energyAt", data, 0);
		HasRefilledEnergyBefore = EB.Dot.Bool("refilled", data, false);
		_tutorials.Clear();
		foreach (object id in EB.Dot.Array("tutorials", data, new ArrayList()))
		{
			_tutorials.Add(id.ToString());
		}
		_dailyCollected = EB.Dot.Integer("dailyCollected", data, 0);
		_dailyNextTime = EB.Dot.Integer("dailyAt", data, 0);
		_dailySeenAt = EB.Dot.Integer("dailySeen", data, int.MinValue);
		_saleStart = EB.Dot.Integer("saleStart", data, -1);
		_saleExpired = EB.Dot.Bool("saleExpired", data, false);
		BeginnerSalePopupSeen = EB.Dot.Bool("salePopup", data, false);
		_gamesSinceRevenge = EB.Dot.Integer("revengeGap", data, 0);
		_upgrades.Clear();
		foreach (DictionaryEntry e in EB.Dot.Object("upgrades", data, new Hashtable()))
		{
			_upgrades[int.Parse(e.Key.ToString())] = Convert.ToSingle(e.Value);
		}
		ArrayList maxUnlock = EB.Dot.Array("maxUnlock", data, new ArrayList());
		// Both bounds are checked, so a saved array shorter or longer than the category count does
		// not throw; categories not covered keep their current values.
		for (int i = 0; i < maxUnlock.Count && i < _maxUnlock.Length; ++i)
		{
			_maxUnlock[i] = Convert.ToInt32(maxUnlock[i]);
		}
		HoFPoints = EB.Dot.Integer("hofp", data, 0);
		ConsecutiveChampionshipLosses = EB.Dot.Integer("champLosses", data, 0);
		_muted.Clear();
		foreach (object id in EB.Dot.Array("muted", data, new ArrayList()))
		{
			_muted.Add(Convert.ToInt64(id));
		}
		if (data.ContainsKey("recipe"))
		{
			// The local character is rebuilt only when a recipe was saved.
			CharacterManager.Instance.CreateLocalCharacter(CharacterManager.Instance.DeserializeRecipe(data));
		}
		yield break;
	}

	public IEnumerator PostLoad(Id userId)
	{
		yield break;
	}
	#endregion
}
