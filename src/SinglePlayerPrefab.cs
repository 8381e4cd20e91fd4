/*
 * Holds the inspector setup for one single-player mission and turns it into a running local game
 * when Play is called. Play fills game attributes and aux flags, adds AI opponents, creates the
 * game through the Sparx GameManager, installs an overriding inventory loadout and finally starts
 * the game. In campaign plus, outside the tutorial, opponents come from CampaignPlusTable
 * according to the player's level and the loadout is a weighted random draw of weapons. Otherwise
 * the listed Players with their AiSpawnPoints and the fixed Inventory are used. Localisation keys
 * for the mission's text are derived from the game object's name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

public class SinglePlayerPrefab : MonoBehaviour {

	public string Level  = string.Empty;

	public string LevelTexture  = string.Empty;

	public CharacterPrefab[] Players = new CharacterPrefab[0];

	/// <summary>
	/// One entry of the fixed loadout: the item name used as an inventory key and the count given
	/// for it.
	/// </summary>
	[EB.SerializableAttribute(Tag="ld")]
	[System.Serializable]
	public class Loadout
	{
		[EB.SerializableAttribute(Tag="c")]
		public int count;
		
		[EB.SerializableAttribute(Tag="n")]
		public string name = string.Empty;
	};
	public Loadout[] Inventory 			 = new Loadout[0];

	[System.Serializable]
	public class Reward
	{
		public string assetName = string.Empty;
		public string friendlyName = string.Empty;
	};

	/// <summary>
	/// Opponent pool for campaign plus. Entries must be sorted by ascending minLevel, because Play
	/// stops scanning at the first entry above the player's level.
	/// </summary>
	[System.Serializable]
	public class CampaignPlusData
	{
		public int minLevel;
		public CharacterPrefab[] RandomPlayers;
	}
	public CampaignPlusData[] CampaignPlusTable = new CampaignPlusData[0];

	public Reward[] Rewards  = new Reward[0];

	public GameAttributes.GameModeType GameMode;

	public bool ReloadableLevel  = false;

	public bool EnableBlastVisualization  = false;

	public bool InfiniteAmmo  = false;
	
	public string[] AiSpawnPoints 	= new string[0];

	public string playerSpawnPointName =  string.Empty;

	/// <summary>
	/// Built from the game object's name after SafeKey and upper-casing, so renaming the object
	/// changes every localisation key below.
	/// </summary>
	public string locPrefix
	{
		get { return "ID_SP_" + EB.StringUtil.SafeKey(this.name).ToUpper(); }
	}

	public string missionName
	{
		get { return locPrefix + "_NAME"; }
	}

	public string missionSubtitle
	{
		get { return locPrefix + "_SUBTITLE"; }
	}

	public string missionDialogDesc
	{
		get { return locPrefix + "_DESC"; }
	}

	public void Play()
	{
		FacebookPortraitManager.FlushAll();

		EB.Sparx.GameManager gameMgr = EB.Sparx.Hub.Instance.GameManager;
				
		GameManager.LocalCreateGameParams p = new GameManager.LocalCreateGameParams();

		p.Attributes = GameAttributes.CreateDefault(GameAttributes.ModeType.SP);
		GameHUD._settings._eVisFlags = GameHUD.Settings.Visibility.None;
		GameAttributes.SetAttribute(GameAttributes.AttributeType.GameMode, GameMode, p.Attributes);
		GameAttributes.SetAttribute(GameAttributes.AttributeType.Level, Level, p.Attributes);
		GameAttributes.AuxFlagsType auxFlags = GameAttributes.AuxFlagsType.None;
		if (ReloadableLevel)
			auxFlags |= GameAttributes.AuxFlagsType.ReloadableLevel;
		if (EnableBlastVisualization)
			auxFlags |= GameAttributes.AuxFlagsType.BlastVisualization;
		if (InfiniteAmmo)
			auxFlags |= GameAttributes.AuxFlagsType.InfiniteAmmo;
		GameAttributes.SetAttribute(GameAttributes.AttributeType.AuxFlags, auxFlags, p.Attributes);

		p.PlayerAttributes = Misc.CreatePlayerAttributes();
		p.CampaignAttributes = CreateCampaignAttributes();

		// Campaign plus needs a non-empty table and a non-tutorial mode; otherwise the fixed
		// Players list is used.
		if (CampaignData.Instance.IsCampaignPlus() && CampaignPlusTable.Length > 0 && GameMode != GameAttributes.GameModeType.Tutorial)
		{
			// tableIdx ends as the index of the last entry whose minLevel is at or below the
			// profile level. With minLevels 1, 5 and 10 and level 7, it counts to 1 and breaks at
			// 10. It stays -1 when the first entry is already above the level.
			int tableIdx = -1;
			for (int i = 0;i < CampaignPlusTable.Length;i++)
			{
				var d = CampaignPlusTable[i];
				if (d.minLevel <= Profile.Instance.Level)
				{
					tableIdx++;
				}
				else
				{
					break;
				}
			}
			if (tableIdx >= 0)
			{
				CharacterPrefab[] robots = CampaignPlusTable[tableIdx].RandomPlayers;
				// Three opponents are always picked, each drawn independently, so the same
				// character can appear more than once.
				for (int playerIdx = 0;playerIdx < 3;playerIdx++)
				{
					CharacterPrefab cp = robots[Random.Range(0, robots.Length)];
					p.AddAIPlayer(cp.CreatePlayerAttributes(string.Empty));
				}
			}
			else
			{
				Debug.LogError("Invalid campaign plus data!");
			}
		}
		else
		{
			for (int i = 0; i < Players.Length; ++i) 
			{
				CharacterPrefab playerData = Players[i];

				string	aiSpawnPoint = string.Empty;
				// Spawn points pair with players by index; players beyond the end of AiSpawnPoints
				// get an empty spawn point name.
				if (i < AiSpawnPoints.Length)
				{
					aiSpawnPoint = AiSpawnPoints[i];
				}
				
				p.AddAIPlayer(playerData.CreatePlayerAttributes(aiSpawnPoint));
			}
		}

		EB.Sparx.Game game = gameMgr.CreateLocalGame(p);

		// Override keys are cleared before the loadout is built, so only the keys added below are
		// overridden for this game.
		EB.Sparx.Hub.Instance.InventoryManager.ClearOverrideKeys();

		Hashtable loadout = new Hashtable();

		
		if (CampaignData.Instance.IsCampaignPlus() && GameMode != GameAttributes.GameModeType.Tutorial)
		{
			loadout["Rocket"] = 10;
			EB.Sparx.Hub.Instance.InventoryManager.AddOverrideKey("Rocket");
			loadout["Teleport Grenade"] = 30;
			EB.Sparx.Hub.Instance.InventoryManager.AddOverrideKey("Teleport Grenade");

			// Only weapons with a positive campaignPlusWeight enter the draw pool; Rocket and
			// Teleport Grenade are always granted on top.
			var metaDataList = new List<InventoryDB.MetaData>();
			var items = InventoryDB.GetCategoryList(InventoryItem.Category.Weapon);
			foreach (var item in items)
			{
				var itemData = item as InventoryDB.MetaData;
				if (itemData.campaignPlusWeight > 0)
				{
					metaDataList.Add(itemData);
				}
			}

			// Four weapons are drawn without replacement. Each draw recomputes the total weight,
			// picks r in [0,total) and walks the list until the running sum exceeds r. With
			// weights 5, 3 and 2 and r = 6, the sums run 5 and 8, so the second weapon is chosen
			// and removed. With an empty pool the total is 0, nothing matches and the draw adds
			// nothing.
			for (int i = 0;i < 4;i++)
			{
				int totalWeight = GetTotalCampaignPlusWeight(metaDataList);

				int r = Random.Range(0,totalWeight);
				int weight = 0;
				foreach (var md in metaDataList)
				{
					weight += md.campaignPlusWeight;
					if (weight > r)
					{
						Debug.LogWarning("adding to campaign+ loadout: " + md.name + ":" + md.campaignPlusCount);
						loadout[md.name] = md.campaignPlusCount;
						EB.Sparx.Hub.Instance.InventoryManager.AddOverrideKey(md.name);
						// The list is modified inside the foreach, but the break right after means
						// the enumerator is never advanced past the change.
						metaDataList.Remove(md);
						break;
					}
				}
			}
		}
		else
		{
			foreach (var item in Inventory)
			{
				loadout[item.name] = item.count;
				EB.Sparx.Hub.Instance.InventoryManager.AddOverrideKey(item.name);
			}
		}
		// The hashtable maps item name to count; it is installed, forced and used counts are
		// cleared before game.Start runs.
		EB.Sparx.Hub.Instance.InventoryManager.Override(loadout);
		EB.Sparx.Hub.Instance.InventoryManager.ForceOverride = true;
		EB.Sparx.Hub.Instance.InventoryManager.SinglePlayerClearUsedInventory();

		game.Start();
	}

	/// <summary>
	/// Stores the mission prefab's name and the player's spawn point name as campaign attributes
	/// for the created game.
	/// </summary>
	private Hashtable CreateCampaignAttributes()
	{
		Hashtable attrs = new Hashtable();
		attrs["sp_prefab"] = this.name;
		attrs["sp_spawnpoint"] = playerSpawnPointName;
		return attrs;
	}

	private int GetTotalCampaignPlusWeight(List<InventoryDB.MetaData> mdList)
	{
		int sum = 0;
		foreach (var md in mdList)
		{
			sum += md.campaignPlusWeight;
		}
		return sum;
	}
};
