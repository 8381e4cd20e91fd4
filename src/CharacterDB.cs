/*
 * Keeps the robot part catalogue read from the "characterdb" text asset: each part sits under its
 * name hash in a lookup table, a list for its category and a content table for its art. A Recipe
 * names one part a category by hash. Instantiate and Update take a robot from the pool or the
 * prefab and put each part's atlases on it through PartSwapper. With tracking on, they raise each
 * part's reference count, which DecRefCount lowers, unloading a part's prefab at zero. The other
 * calls rely on the tables LoadMetaData fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SmoothMoves;

public static class CharacterDB
{
	public enum Category
	{
		kHead,
		kTorso,
		kLegs,
	}

	/// <summary>
	/// Recipe arrays and _categories are indexed by category number, so this must match the three
	/// Category values and the three lists in _categories.
	/// </summary>
	const int kNumParts = 3;
	const string kRobotPrefab = "cac/robot";

	[EB.Serializable(Tag = "cac")]
	public class MetaData
	{
		[EB.Serializable(Tag = "c")]
		public int category;
		[EB.Serializable(Tag = "n")]
		public string name;
		[EB.Serializable(Tag = "p")]
		public string assetPrefabPath;
		[EB.Serializable(Tag = "uip")]
		public string cacTexturePath;
		[EB.Serializable(Tag = "ap")]
		public string attributesPath;
		[EB.Serializable(Tag = "r")]
		public int coins;
		[EB.Serializable(Tag = "g")]
		public int bucks;
		[EB.Serializable(Tag = "x")]
		public int xp;
		[EB.Serializable(Tag = "t")]
		public int Tier = 1;
		[EB.Serializable(Tag = "nt")]
		public string nextTierName;
		[EB.Serializable(Tag = "is")]
		public bool isDefault;
		[EB.Serializable(Tag = "ih")]
		public bool isHidden;
		[EB.Serializable(Tag = "cb")]
		public bool isChampionshipBoss;
		[EB.Serializable(Tag = "ep")]
		public bool isEpic;
		[EB.Serializable(Tag = "os")]
		public bool onSale;

		[EB.NoSerialize]
		public MetaData previousTierItem;
		[EB.NoSerialize]
		public MetaData nextTierItem;

		/// <summary>
		/// Worked out from the name each time; it is the key of _lookup, _content and recipe
		/// entries, so a renamed part is no longer found by old recipes, which then fall back to
		/// the default part.
		/// </summary>
		public int hash { get { return EB.Hash.StringHash(name); } }
		/// <summary>
		/// friendlyName and description are localization keys built from the name, not display
		/// text.
		/// </summary>
		string LocPrefix { get { return "ID_CAC_" + EB.StringUtil.SafeKey(name).ToUpper(); } }
		public string friendlyName { get { return LocPrefix + "_NAME"; } }
		public string description { get { return LocPrefix + "_DESC"; } }
		public bool IsFree { get { return coins == 0 && bucks == 0; } }
		public bool IsHidden { get { return isHidden; } }

		public bool IsOwned
		{
			get { return isDefault || IsFree || EB.Sparx.Hub.Instance.InventoryManager.GetCount(name) > 0; }
		}

		// A part above tier 1 opens once its previous tier (or, without one, any part of the tier below) is fully upgraded.
		public bool IsLocked
		{
			get
			{
				// Owned parts and tier 1 parts are never locked.
				if (IsOwned || Tier <= 1)
				{
					return false;
				}
				if (previousTierItem != null)
				{
					return !IsFullyUpgraded(previousTierItem);
				}
				// Find gives null when no part of the tier below is fully upgraded; for example, a
				// tier 3 head with no previous link opens once any tier 2 head reaches
				// maxUpgradeProgress.
				return GetAllPartsByTier(category, Tier - 1).Find(IsFullyUpgraded) == null;
			}
		}

		static bool IsFullyUpgraded(MetaData md)
		{
			return Profile.Instance.GetPartUpgradeProgress(md.hash) >= PartManager.maxUpgradeProgress;
		}

		/// <summary>
		/// Orders by tier, then bucks, then coins, then name, so it can be passed to List.Sort.
		/// </summary>
		public static int Compare(MetaData a, MetaData b)
		{
			if (a.Tier != b.Tier)
			{
				return a.Tier.CompareTo(b.Tier);
			}
			if (a.bucks != b.bucks)
			{
				return a.bucks.CompareTo(b.bucks);
			}
			if (a.coins != b.coins)
			{
				return a.coins.CompareTo(b.coins);
			}
			return string.Compare(a.name, b.name);
		}

		// Links each part to the parts of the tier above and below it.
		public static void CalculateUnlockStructure()
		{
			// Back-links are cleared first because the second loop sets them only on parts that
			// some part names as its next tier; when two parts name the same next part, the last
			// one visited becomes its previousTierItem.
			foreach (MetaData md in _lookup.Values)
			{
				md.previousTierItem = null;
			}
			foreach (MetaData md in _lookup.Values)
			{
				// A nextTierName that matches no part gives null from GetMetaData, leaving that
				// chain unlinked.
				md.nextTierItem = string.IsNullOrEmpty(md.nextTierName) ? null : GetMetaData(EB.Hash.StringHash(md.nextTierName));
				if (md.nextTierItem != null)
				{
					md.nextTierItem.previousTierItem = md;
				}
			}
		}
	}

	// The parts a robot is made of, one a category, with their upgrade progress.
	public class Recipe
	{
		public int[] parts = new int[kNumParts];
		public float[] UpgradeProgress = new float[kNumParts];

		public Recipe()
		{
			for (int i = 0; i < kNumParts; ++i)
			{
				// Needs the catalogue loaded, since GetDefaultPart gives null for an empty
				// category; upgrade progress stays zero.
				parts[i] = GetDefaultPart(i).hash;
			}
		}

		public Recipe(object data)
		{
			// Reads the "p" and "u" lists as ToHashtable writes them; each must hold at least
			// kNumParts entries.
			IList p = (IList)((IDictionary)data)["p"];
			IList u = (IList)((IDictionary)data)["u"];
			for (int i = 0; i < kNumParts; ++i)
			{
				parts[i] = Convert.ToInt32(p[i]);
				UpgradeProgress[i] = Convert.ToSingle(u[i]);
			}
		}

		public Hashtable ToHashtable()
		{
			Hashtable data = new Hashtable();
			data["p"] = new ArrayList(parts);
			data["u"] = new ArrayList(UpgradeProgress);
			return data;
		}

		public Recipe Clone()
		{
			// Going through a hashtable gives the copy arrays of its own.
			return new Recipe(ToHashtable());
		}

		public int GetPart(Category category)
		{
			return parts[(int)category];
		}

		public void SetPart(MetaData part, float upgradeProgress)
		{
			parts[part.category] = part.hash;
			UpgradeProgress[part.category] = upgradeProgress;
		}

		public float GetAverageTier()
		{
			float sum = 0;
			for (int i = 0; i < kNumParts; ++i)
			{
				// Unknown hashes count with the default part's tier; parts of tiers 1, 2 and 3
				// give 2.0.
				sum += GetMetaDataOrDefault(parts[i], (Category)i).Tier;
			}
			return sum / kNumParts;
		}

		public override bool Equals(object obj)
		{
			Recipe r = obj as Recipe;
			if (r == null)
			{
				return false;
			}
			for (int i = 0; i < kNumParts; ++i)
			{
				if (parts[i] != r.parts[i] || UpgradeProgress[i] != r.UpgradeProgress[i])
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			// Uses the parts only, so recipes that Equals calls equal always share a hash.
			return parts[0] ^ parts[1] ^ parts[2];
		}
	}

	// The art of one part: its prefab (loaded while robots use it) and how to put it on a robot.
	public class ContentInfo
	{
		public MetaData metaData;
		public GameObject prefab;
		public int refCount;

		public string AssetName { get { return metaData.name; } }

		public CharacterData Data
		{
			get
			{
				if (prefab == null)
				{
					// The prefab is loaded on first use and kept until DecRefCount unloads it.
					prefab = EB.Assets.Load(metaData.assetPrefabPath) as GameObject;
				}
				return prefab != null ? prefab.GetComponent<CharacterData>() : null;
			}
		}

		public void Apply(GameObject player)
		{
			CharacterData data = Data;
			CharacterData defaults = GetContent(GetDefaultPart(metaData.category).hash).Data;
			PartSwapper swapper = player.GetComponent<PartSwapper>();
			Category cat = (Category)metaData.category;
			// The default part, or missing art, means the base texture; otherwise the default
			// atlas is swapped for the part's, and heads also swap the face atlas.
			if (data == null || defaults == null || data == defaults)
			{
				swapper.ResetTexture(cat);
				return;
			}
			swapper.SetTexture(cat, defaults.PartAtlas, data.PartAtlas);
			if (cat == Category.kHead)
			{
				swapper.SwapFaceTexture(defaults.FaceAtlas, data.FaceAtlas);
			}
		}
	}

	static Dictionary<int, MetaData> _lookup = new Dictionary<int, MetaData>();
	static List<MetaData>[] _categories = { new List<MetaData>(), new List<MetaData>(), new List<MetaData>() };
	static Dictionary<int, ContentInfo> _content = new Dictionary<int, ContentInfo>();
	/// <summary>
	/// Robots given back by ReturnToPool, inactive and without a parent, for Instantiate to reuse.
	/// </summary>
	static List<GameObject> _pool = new List<GameObject>();

	/// <summary>
	/// Loads the robot parts from the "characterdb" text asset; PartManager must exist.
	/// </summary>
	public static void LoadMetaData()
	{
		List<MetaData> list = null;
		TextAsset asset = EB.Assets.Load<TextAsset>("characterdb");
		if (EB.Serialization.Deserialize<List<MetaData>>(EB.JSON.Parse(asset.text), ref list))
		{
			foreach (MetaData md in list)
			{
				// A part is registered under its hash in every table and its attributes path is
				// handed to PartManager.
				_lookup[md.hash] = md;
				_categories[md.category].Add(md);
				_content[md.hash] = new ContentInfo { metaData = md };
				PartManager.Instance.AddPartMapping(md.hash, md.attributesPath);
			}
		}
		EB.Assets.Unload(asset);
		// Links are made only after every part is in _lookup, as a nextTierName may name a part
		// listed later.
		MetaData.CalculateUnlockStructure();
		EB.Debug.Log("Loaded " + _lookup.Count + " robot parts");
	}

	public static MetaData GetMetaData(int hash)
	{
		MetaData md = null;
		_lookup.TryGetValue(hash, out md);
		return md;
	}

	public static MetaData GetMetaDataOrDefault(int hash, Category category)
	{
		return GetMetaData(hash) ?? GetDefaultPart((int)category);
	}

	public static List<MetaData> GetCategory(Category category)
	{
		// A copy, so callers can sort or filter it without changing the catalogue.
		return new List<MetaData>(_categories[(int)category]);
	}

	public static MetaData GetDefaultPart(int category)
	{
		return _categories[category].Find(md => md.isDefault);
	}

	public static List<MetaData> GetAllPartsByTier(int category, int tier)
	{
		return _categories[category].FindAll(md => md.Tier == tier);
	}

	public static ContentInfo GetContent(int hash)
	{
		ContentInfo content = null;
		_content.TryGetValue(hash, out content);
		return content;
	}

	public static int GetRandomPart(Category category)
	{
		List<MetaData> list = _categories[(int)category];
		// Random.Range excludes its upper bound, so any index can be picked; the category must not
		// be empty.
		return list[UnityEngine.Random.Range(0, list.Count)].hash;
	}

	public static Recipe GetRandomRecipe()
	{
		Recipe recipe = new Recipe();
		for (int i = 0; i < kNumParts; ++i)
		{
			recipe.parts[i] = GetRandomPart((Category)i);
		}
		return recipe;
	}

	/// <summary>
	/// Builds a robot wearing the recipe (from the pool when one is free) and hands it to the callback once its
	/// parts' art has loaded, at the next frame. With track set, the robot holds its parts' art until it is
	/// destroyed (through a RecipeInstance).
	/// </summary>
	public static void Instantiate(Recipe recipe, bool track, EB.Action<GameObject> callback)
	{
		GameObject robot;
		if (_pool.Count > 0)
		{
			// Taking the last robot keeps the removal cheap.
			robot = _pool[_pool.Count - 1];
			_pool.RemoveAt(_pool.Count - 1);
		}
		else
		{
			// Fresh robots get BoneAnimation and PartSwapper when the prefab lacks them; Apply
			// needs the PartSwapper.
			robot = (GameObject)UnityEngine.Object.Instantiate(EB.Assets.Load(kRobotPrefab));
			if (robot.GetComponent<BoneAnimation>() == null)
			{
				robot.AddComponent<BoneAnimation>();
			}
			if (robot.GetComponent<PartSwapper>() == null)
			{
				robot.AddComponent<PartSwapper>();
			}
		}
		Update(robot, recipe, track, callback);
	}

	public static void Update(GameObject instance, Recipe recipe, bool track, EB.Action<GameObject> callback)
	{
		// With no robot, Instantiate makes or pools one and calls back into this method with it.
		if (instance == null)
		{
			Instantiate(recipe, track, callback);
			return;
		}
		for (int i = 0; i < kNumParts; ++i)
		{
			GetPartContent(recipe, i).Apply(instance);
		}
		if (track)
		{
			// Each tracked call raises the counts once, so each needs a matching DecRefCount to
			// let the art unload.
			IncRefCount(recipe);
			RecipeInstance ri = instance.GetComponent<RecipeInstance>();
			if (ri == null)
			{
				ri = instance.AddComponent<RecipeInstance>();
			}
			ri.Recipe = recipe;
		}
		// The callback always comes a frame later, even though the parts were applied just now.
		EB.Coroutines.NextFrame(delegate { callback(instance); });
	}

	public static void ReturnToPool(GameObject robot)
	{
		robot.SetActive(false);
		robot.transform.parent = null;
		_pool.Add(robot);
	}

	static ContentInfo GetPartContent(Recipe recipe, int i)
	{
		// A hash not in the catalogue resolves to the category's default part.
		return GetContent(GetMetaDataOrDefault(recipe.parts[i], (Category)i).hash);
	}

	static void IncRefCount(Recipe recipe)
	{
		for (int i = 0; i < kNumParts; ++i)
		{
			GetPartContent(recipe, i).refCount++;
		}
	}

	// Releases the recipe's hold on its parts' art; art no robot holds any more is unloaded.
	public static void DecRefCount(Recipe recipe)
	{
		for (int i = 0; i < kNumParts; ++i)
		{
			ContentInfo content = GetPartContent(recipe, i);
			// The prefab is unloaded only when the count reaches zero and it was loaded; Data
			// loads it again when next needed.
			if (--content.refCount == 0 && content.prefab != null)
			{
				EB.Assets.Unload(content.prefab);
				content.prefab = null;
			}
		}
	}
}
