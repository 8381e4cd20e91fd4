/*
 * Keeps a per-scene singleton that stands between the game and the Sparx gacha service. Initialize
 * must run after Awake: it builds a reward lookup from static item and character databases, then
 * copies each configured gacha set into per-group GroupInfo records. Box lookups, free-spin counts
 * and picks read that copied state, while token changes, picks and timestamp checks go to the
 * hub's gacha manager through asynchronous callbacks. A successful pick is then applied locally to
 * currency, skill points and hard-currency spend, and the caller also gets a padded list of
 * pre-spin prizes for display.
 */
using System.Collections.Generic;
using EB;

using EB.Sparx;

/// <summary>
/// Other code reaches this component through the static Instance, which Awake sets, so Instance is
/// null until the component has awoken.
/// </summary>
public class GachaManager : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Names the gacha groups and the default box; the public static fields can be reassigned at
    /// runtime, which changes every lookup that reads them.
    /// </summary>
    public class GachaConfig : EB.Sparx.GachaConfig
    {
        public override string[] Groups
        {
            // A new array is built on each call, with the base group first and the tutorial group
            // second; GetTables walks this order, so a tutorial set overwrites the stored
            // timestamp.
            get { return new string[] { DefaultGroupName, DefaultTutorialGroupName}; }
        }

        public static string DefaultGroupName = "base";
        public static string DefaultTutorialGroupName = "tutorial";
        public static string DefaultTutorialBoxName = "token_tutorial";
        /// <summary>
        /// Box index 0 of the base group is the only box that gets the extra spin from the vault
        /// free bundle in GetFreeSpins and UseFreeSpin.
        /// </summary>
        public static int DefaultBoxID = 0;
    }

    /// <summary>
    /// Adds a free spin 
    /// </summary>
    /// <param name="boxId"></param>
    public void AddFreeSpin(int boxId)
    {
        // Always looks in the base group, whatever the tutorial state, so boxIds that exist only
        // in the tutorial group are rejected here.
        EB.Sparx.GachaBox box  = GetBox(GachaConfig.DefaultGroupName,  boxId);
        if(box == null)
        {
            EB.Debug.LogError("Can not find box " + boxId + " for " + GachaConfig.DefaultGroupName);
            return;
        }

        // The success path does nothing with the returned count; only an error is logged and shown
        // to the player.
        Hub.Instance.GachaManager.AddTokenForBox(GachaConfig.DefaultGroupName, box.Name, delegate(string error, int count){

            if( !string.IsNullOrEmpty(error) ){
                EB.Debug.LogError("Can not add free token for boxId: " + boxId + " -> " + error);
                ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", null);
            }
        });
    }

    public int GetFreeSpins(string groupName, int boxId)
    {
        EB.Sparx.GachaBox box  = GetBox(groupName,  boxId);
        if(box == null)
        {
            EB.Debug.LogError("Can not find group: " + groupName + ", box: " + boxId);
            return 0;
        }

        // The count is the player's token total for the box's token, plus one for the pending
        // vault free bundle on the default box. Example: 2 tokens with the bundle available gives
        // 3.
        int numFreeSpins =  EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(box.Token);
        if(boxId == GachaConfig.DefaultBoxID && groupName == GachaConfig.DefaultGroupName && VaultTimer.Instance.FreeBundleAvailable)
        {
            numFreeSpins++;
        }
        return numFreeSpins;
    }

    public int GetTotalFreeSpins()
    {
        // Counts spins in the base group once the vault tutorial is done, otherwise in the
        // tutorial group, which never gets the free-bundle bonus.
        string group = Profile.Instance.IsTutorialDone("vault") ? GachaConfig.DefaultGroupName : GachaConfig.DefaultTutorialGroupName;
        int numBoxes = GetNumBoxes(group);
        int total = 0;
        // Sums every box index of the group. Example: base-group tokens 2, 0 and 1 with the free
        // bundle available give 3 + 0 + 1 = 4.
        for(int ii = 0; ii < numBoxes;ii++)
        {
            total += GetFreeSpins(group,ii);
        }
        return total;
    }

    public void UseFreeSpin(string groupName, int boxId, EB.Action<string, int> onComplete)
    {
        
        EB.Sparx.GachaBox box = Instance.GetBox(groupName,boxId);

        EB.Debug.Log("GachaManager > UseFreeSpin > Initializing: "+EB.Sparx.Hub.Instance.GachaManager.ToString());

        // Same test as in GetFreeSpins. When it holds, the extra spin shown to the player is
        // turned into a real server token before use.
        if(boxId == GachaConfig.DefaultBoxID && groupName == GachaConfig.DefaultGroupName && VaultTimer.Instance.FreeBundleAvailable)
        {
            // The vault timer is reset only after the server confirms the token, so a failed call
            // leaves the free bundle available and reports -1.
            EB.Sparx.Hub.Instance.GachaManager.AddTokenForBox(groupName, box.Name, delegate(string error, int updatedCount) {

                if( !string.IsNullOrEmpty(error) )
                {
                    EB.Debug.LogError("Can not add free token for vault: " + groupName + " [" + box.Name + "]");
                    onComplete(error, -1);
                } else
                {
                    VaultTimer.Instance.ResetVaultTimer();
                    EB.Debug.Log("GachaManager > UseFreeSpin > Pre-OnCompleted (after free token): "+EB.Sparx.Hub.Instance.GachaManager.ToString());

                    onComplete(null, updatedCount);
                }
                
            });
        
        } else
        {
            EB.Debug.Log("GachaManager > UseFreeSpin > Pre-OnCompleted (no free token): "+GetFreeSpins(groupName,boxId)+" = "+EB.Sparx.Hub.Instance.GachaManager.ToString());
            // Here GetFreeSpins adds no bonus, because the bonus case took the branch above, so
            // the value is tokens minus cost. Example: 3 tokens, cost 1, gives 2.
            onComplete(null, GetFreeSpins(groupName,boxId) - box.Tokens.Cost);
        }
    }

    void Awake()
    {
        _this = this;
    }

    private const string InvGachaSpinsPrefix    = "gacha_spins_";
    private const int GetTablesRetryTime = 5000;

    // Add each boost or weapon to the possible prizes
    private class PossiblePrizes
    {
        /// <summary>
        /// Keyed by box Name; each entry holds that box's non-empty prize Data strings.
        /// </summary>
        private Dictionary<string, List<string>>  BoxPossiblePrizes = new Dictionary<string, List<string>>();

        /// <summary>
        /// A null set yields an empty set-level list and no box entries.
        /// </summary>
        public PossiblePrizes(GachaSet set, List<string> prizes)
        {
            SetPossiblePrizes = new List<string>();
            if(set != null)
            {
                SetPossiblePrizes = ConvertPossiblePrizes(set.PossiblePrizes, prizes);
                foreach(GachaBox box in set.Boxes)
                {
                    List<string> boxPrizes = ConvertPossiblePrizes(box.PossiblePrizes, null);
                    BoxPossiblePrizes[box.Name] = boxPrizes;
                }
            }
        }

        private List<string> ConvertPossiblePrizes(List<GachaPossiblePrize> prizes, List<string> cars)
        {
            List<string> convertedPrizes = new List<string>();
            foreach(GachaPossiblePrize prize in prizes)
            {
                // Prizes with empty or null Data are dropped, so the list can be shorter than the
                // source list.
                if(!string.IsNullOrEmpty(prize.Data))
                {
                    convertedPrizes.Add(prize.Data);
                }
            }
            return convertedPrizes;
        }

        public List<string> GetBoxPossiblePrizes(string box)
        {
            List<string> prizes = null;
            // An unknown box name gives a new empty list, so callers never get null.
            if(!BoxPossiblePrizes.TryGetValue(box, out prizes))
            {
                prizes = new List<string>();
            }
            return prizes;
        }

        public List<string> SetPossiblePrizes
        {
            get; private set;
        }
    }

    private class GroupInfo
    {
        public GroupInfo(GachaSet set)
        {
            RewardCars = new List<string>();
            this.PossiblePrizes = new PossiblePrizes(set, RewardCars);
            _set = set;
            if(set != null)
            {
                AttractImages = set.AttractImages;
                Set = set.Name;
         

            } else
            {
                AttractImages = new List<string>();
                Set = "Unknown";
            }
        }

        /// <summary>
        /// Returns how many boxes the gacha set contains
        /// </summary>
        public int GetNumBoxes()
        {
            int numBoxes = 0;
            if(_set != null)
            {
                numBoxes = _set.Boxes.Count;
            }
            return numBoxes;
        }

        /// <summary>
        /// Gets the box by index
        /// </summary>
        /// <param name="index">Index.</param>
        public GachaBox GetBoxByIndex(int index)
        {
            GachaBox box = null;
            // An index at or past the box count, or a null set, gives null instead of throwing.
            if(_set != null && index < _set.Boxes.Count)
            {
                box = _set.Boxes[index];
            }
            return box;
        }

        public int GetIndexFromBox(string boxName)
        {
            int index = -1;
            if(_set != null)
            {
                foreach(GachaBox box in _set.Boxes)
                {
                    if(box.Name == boxName)
                    {
                        // Returns the box's own Index field, not its position in the list; the
                        // first box whose name matches wins, and -1 means no match or no set.
                        index = box.Index;
                        break;
                    }
                }
            }
            return index;
        }



        /// <summary>
        /// Holds the set's name, or "Unknown" when no set was given; DoGachaPick sends it to the
        /// server as the set identifier.
        /// </summary>
        public string           Set { get; private set; }
        public PossiblePrizes   PossiblePrizes { get; private set; }
        public List<string>     RewardCars { get; private set; }
        public List<string>     AttractImages { get; private set; }
        private GachaSet        _set;
    }

    public class GachaRewardInfo
    {
        public GachaRewardInfo(string name, string path, GachaResult.RewardCategory category) 
        { 
            texturePath = path;
            friendlyName = name;
            this.category = category;
        }

        public string texturePath { get; private set; }
        public string friendlyName { get; private set; }
        public GachaResult.RewardCategory category{ get; private set; }
    }

    public class GachaResult
    {
        public enum RewardCategory
        {
            Unknown = 0,
            Weapon,
            Boost,
            Cac,
            SoftCurrency,
            SkillPoints,
            GachaSpin
        }

        public RewardCategory rewardCategory { get; private set; }
        public string rewardType { get; private set; }
        public int    rewardCount { get; private set; }
        public int    paymentBalance { get; private set; }
        public string rewardName { get; private set; }
        public string rewardNameWithQuantity { get; private set; }
        public string rewardTexturePath { get; private set; }

        // for debugging purposes
        public override string ToString() 
        {
            return string.Format("rewardCategory:{0} rewardType:{1} rewardCount:{2} rewardName:{3}", rewardCategory.ToString(), rewardType, rewardCount, rewardName);
        }

        /// <summary>
        /// Maps the server pick so that RewardData becomes the name and RewardType becomes the type
        /// used for the reward lookup.
        /// </summary>
        public GachaResult(GachaPickResult result) : this(result.RewardData, result.RewardType, result.RewardCount, result.PaymentBalance) {}

        public GachaResult(string name, string type = "", int quatity = 0, int balance = 0) 
        {
            rewardType = type;
            rewardName = name;
            rewardCount = quatity;
            paymentBalance = balance;
            rewardTexturePath = null;

            // With an empty type the constructor stops here, so the texture path, category and
            // quantity text keep their defaults (null, Unknown, null).
            if(rewardType.Length < 1) 
            {
                Debug.LogError("GachaResult > parameter contained no rewardType or rewardName data! ['{0}', '{1}', '{2}']", name, type, quatity);
                return;
            }

            // The lookup prefers the name and falls back to the type. Example: name "" and type
            // "sc" look up the soft-currency entry.
            string key = string.IsNullOrEmpty(rewardName) ? rewardType : rewardName;

            GachaRewardInfo rewardInfo = GachaManager.Instance.GetRewardInfo(key);

            if (rewardInfo != null)
            {
                rewardTexturePath = rewardInfo.texturePath;
                // On a hit the raw name is replaced by the friendly name from the lookup, which
                // the quantity text below then uses; on a miss the raw name is kept and the
                // category stays Unknown.
                rewardName = rewardInfo.friendlyName;
                rewardCategory = rewardInfo.category;
                Debug.Log("GachaResult > {0}",ToString());
            }
            // Quantities above 1 use the multi format with name and count. Example: count 5 uses
            // the multi format with 5; counts 1 and 0 use the single format.
            if(rewardCount > 1)
            {
                rewardNameWithQuantity =  EB.Localizer.Format("ID_UI_GACHA_REWARD_FORMAT_MULTI", rewardName, rewardCount);
            } else
            {
                rewardNameWithQuantity =  EB.Localizer.Format("ID_UI_GACHA_REWARD_FORMAT_SINGLE", rewardName);
            }
        }
    }
		
    /// <summary>
    /// Maps reward keys to display data; it stays null until BuildRewardsData runs, and lookups
    /// before Initialize will fail.
    /// </summary>
    private Dictionary<string, GachaRewardInfo> rewardInfos;

    private const string RewardType_SoftCurrency = "sc";
    private const string RewardType_SkillPoints = "skillpoint";

    /// <summary>
    /// Set in Initialize from Setup.Locale.
    /// </summary>
    public string LanguageCode { get; private set;}
    /// <summary>
    /// Version string of the last gacha set loaded by GetTables; IsReady treats empty as not ready,
    /// and CheckGachaTimestamp compares it with the server.
    /// </summary>
    private string gachaTimestamp = string.Empty;
    private Dictionary<string, GroupInfo> _groups = new Dictionary<string, GroupInfo>();
    private EB.Sparx.Hub hub;

    /// <summary>
    /// The hub must be cached before GetTables, which reads hub.GachaManager. BuildRewardsData runs
    /// first, so reward lookups exist once groups are published.
    /// </summary>
    public void Initialize()
    {
        hub = EB.Sparx.Hub.Instance;
        LanguageCode = EB.Localizer.GetOldLanguageCode(Setup.Locale);
        BuildRewardsData();
        GetTables();
    }

    public static GachaManager Instance    { get { return _this; } }
    private static GachaManager _this;

    /// <summary>
    /// Asks the server to rebuild the gacha sets and reports only success or failure; cb may be
    /// null.
    /// </summary>
    public void Restock(EB.Action<bool> cb)
    {
        // Get latest info
        EB.Sparx.Hub.Instance.GachaManager.RebuildSets(delegate(string error)
        {
            if(cb != null)
            {
                cb(string.IsNullOrEmpty(error));
            }
        });
    }

    /// <summary>
    /// Ready means every loaded group has attract images and a timestamp was recorded; with no
    /// groups loaded the timestamp is still empty, so the result is false.
    /// </summary>
    public bool IsReady()
    {
        bool ready = true;
        if(_groups != null)
        {
            foreach(GroupInfo info in _groups.Values)
            {
                ready &= (info.AttractImages != null);
            }
            return ready && !string.IsNullOrEmpty(gachaTimestamp);
        }
        return false;
    }

    /// <summary>
    /// An unknown group gives a new empty list; a known group gives its GroupInfo's list itself.
    /// </summary>
    public List<string> GetAttractItems(string group)
    {
        List<string> attract = null;
        GroupInfo result = null;
        if(_groups.TryGetValue(group, out result))
        {
            attract = result.AttractImages;
        } else
        {
            attract = new List<string>();
        }
        return attract;
    }

    /// <summary>
    /// Returns null for an unknown group or an out-of-range index, and callers such as GetFreeSpins
    /// check for this.
    /// </summary>
    public EB.Sparx.GachaBox GetBox(string group, int index)
    {
        GachaBox box = null;
        GroupInfo info = null;
        if(_groups.TryGetValue(group, out info))
        {
            box = info.GetBoxByIndex(index);
        }
        return box;
    }

    public int GetNumBoxes(string group)
    {
        int numBoxes = 0;
        GroupInfo info = null;
        if(_groups.TryGetValue(group, out info))
        {
            numBoxes = info.GetNumBoxes();
        }
        return numBoxes;
    }

    private void GetTables()
    {
        Debug.Log("GachaManager > GetTables > Do request ...");
        GachaConfig config = new GachaConfig();
        // A group whose set is not yet cached by the hub is skipped, and any earlier entry for it
        // stays in _groups.
        foreach(string group in config.Groups)
        {
            GachaSet set = hub.GachaManager.GetGachaSet(group);
            if(set != null)
            {
                GroupInfo info = new GroupInfo(set);
                _groups[group] = info;
                // Each loaded set overwrites the timestamp, so the last non-null set in Groups
                // order decides it.
                gachaTimestamp = set.Version;
            }
        }
    }

    /// <summary>
    /// Checks the gacha timestamp.  
    /// </summary>
    /// <param name="resultCb">If set to <c>true</c> [true is valid] Or false if out of date</param>
    public void CheckGachaTimestamp(EB.Action<bool> resultCb)
    {
        hub.GachaManager.GetServerTimestamp(EB.SafeAction.Wrap<string, string>(this, 
            delegate(string error, string timestamp)
        {
            if( string.IsNullOrEmpty(error) )
            {
                // Valid only on an exact match between the stored and server timestamps; any error
                // counts as out of date.
                resultCb(gachaTimestamp == timestamp);
            } else
            {
                resultCb(false);
            }
        }));
    }


    public GachaRewardInfo GetRewardInfo(string name) 
    {
        // Needs BuildRewardsData to have run. A missing key is logged and gives null, which
        // GachaResult handles by keeping the raw name.
        if (rewardInfos.ContainsKey(name)) 
        {
            return rewardInfos[name];
        }
        else
        {
            Debug.LogError("GachaManager > GetRewardInfo > GachaRewardInfo could not be provided for a reward called '{0}'", name);
        }
        return null;
    }

    /// <summary>
    /// Sends the pick to the server, applies a successful result locally, then builds the pre-spin
    /// prize list and calls resultCallback with the result, XP and that list. The list is built
    /// even when the pick failed, so the callback can get a null result with prizes.
    /// </summary>
    public void DoGachaPick(string group, string boxName, int hardPaid, int softPaid, string payment, Action<GachaResult, int, List<GachaPossiblePrize>> resultCallback) 
    {
        List<GachaPossiblePrize> randomPicks = null;
        EB.Action<GachaResult, int> randomPickCallback = EB.SafeAction.Wrap<GachaResult,int>(this, 
            delegate(GachaResult gachaResult, int xpAwarded) 
        {
            // Get the random pick
            EB.Sparx.GachaSet gachaSet = hub.GachaManager.GetGachaSet(GachaConfig.DefaultGroupName);
            if(gachaSet != null)
            {
                // The list always comes from the base group's set, not the group passed in; once
                // the vault tutorial is done, the named box's own list is used when that box
                // exists.
                List<GachaPossiblePrize> possibePrizes = gachaSet.PossiblePrizes;
                // Get the box instead
                if(Profile.Instance.IsTutorialDone("vault"))
                {
                    GachaBox box = gachaSet.GetBox(boxName);
                    if(box != null)
                    {
                        possibePrizes = box.PossiblePrizes;
                    }
                }
                
                if(possibePrizes != null)
                {
                    List.Shuffle(possibePrizes);
                    // The first pass takes up to the configured pre-spin count from the shuffled
                    // list.
                    randomPicks = possibePrizes.GetRange(0,UnityEngine.Mathf.Min(Tuning.Instance.Gacha_Spin_PrespinCount, possibePrizes.Count));
                    // Repeats the start of the shuffled list until the count is met. Example:
                    // count 5, prizes [a,b] give [a,b], then [a,b,a,b], then [a,b,a,b,a]. An empty
                    // list stays empty, and the Count > 0 test stops the loop.
                    while(randomPicks.Count < Tuning.Instance.Gacha_Spin_PrespinCount && possibePrizes.Count > 0)
                    {
                        randomPicks.AddRange(possibePrizes.GetRange(0, UnityEngine.Mathf.Min(Tuning.Instance.Gacha_Spin_PrespinCount - randomPicks.Count, possibePrizes.Count)));
                    }
                }
            }

            resultCallback(gachaResult, xpAwarded, randomPicks);
        });

        GroupInfo info = null;
        // An unknown group skips the server call and the pre-spin list, and reports null, 0 XP and
        // a null list.
        if(_groups.TryGetValue(group, out info))
        {
            hub.GachaManager.PickFromBox(group, info.Set, boxName, payment, delegate(string error, GachaPickResult pickResult)
            {
                GachaResult result = null;
                int finalXP = 0;
                // On any error or missing pick result, no currency, inventory or XP changes are
                // made, and result stays null.
                if(string.IsNullOrEmpty(error) && pickResult != null)
                {
                    result = new GachaResult(pickResult);
                    Debug.Log("GachaManager > DoGachaPick > Awarded item was: "+result.rewardType+" x"+result.rewardCount+" ["+result.rewardCategory+"]");

                    // Only the text before the first dot decides the category. Example: "sc.bonus"
                    // credits rewardCount soft currency, and "skillpoint" adds skill points.
                    string[] parts = result.rewardType.Split('.');
                    string unprefixedItem = parts[0];
                    if (unprefixedItem == RewardType_SoftCurrency) 
                    {
                        Profile.Instance.AddSoftCurrency(result.rewardCount);
                    }
                    else if (unprefixedItem == RewardType_SkillPoints) 
                    {
                        AttributesManager.instance.AddSkillPoints(result.rewardCount);
                    }

                    // Sync the inventory
                    Hub.Instance.InventoryManager.Sync();

                    // Process the currency needed for this gacha opening
                    Profile.Instance.SpentHardCurrency(hardPaid);

                    // The server only tells us about the current balance.
                    int refund = softPaid - pickResult.SoftCurrentToPay;
                    // softPaid is what the caller already deducted and SoftCurrentToPay is what
                    // the server charged. Example: 100 paid and 80 charged refunds 20; 100 paid
                    // and 120 charged gives -20, deducting the difference.
                    if(refund != 0)
                    {
                        Profile.Instance.AddSoftCurrency(refund);
                    }

                    // XP is passed on only for a successful pick.
                    finalXP = pickResult.XpToGive;
                }
                // Get the random pick
                randomPickCallback(result, finalXP);
            });
        } else
        {
            Debug.LogError("Can not get set: " + group);
            resultCallback(null, 0, null);
        }
    }

    void BuildRewardsData() 
    {
        // Builds the table only once; later calls keep the first table even if the tutorial state
        // has changed.
        if (rewardInfos != null) 
        {
            return;
        }

        rewardInfos = new Dictionary<string, GachaRewardInfo>();

        // The currency and skill-point keys match the prefixes DoGachaPick checks, so these
        // results get their textures and names.
        rewardInfos[RewardType_SoftCurrency] = new GachaRewardInfo("ID_UI_CURRENCY_STORE_SOFT_DESCRIPTION", "currency_ui/gacha_rivets.jpg", GachaResult.RewardCategory.SoftCurrency);
        rewardInfos[RewardType_SkillPoints]  = new GachaRewardInfo("ID_UI_SKILLPOINTS", "currency_ui/gacha_skillpoints_token.png", GachaResult.RewardCategory.SkillPoints);

        // Spin-token entries come only from the group chosen by the tutorial state at build time.
        string group = Profile.Instance.IsTutorialDone("vault") ? GachaConfig.DefaultGroupName : GachaConfig.DefaultTutorialGroupName;

        GachaSet gachaSet = EB.Sparx.Hub.Instance.GachaManager.GetGachaSet(group);

        if(gachaSet != null)
        {
            foreach(GachaBox box in gachaSet.Boxes)
            {
                // The texture path is derived from the token. Example: token "t1" maps to
                // "currency_ui/gacha_t1.png", shown as the box's localized name.
                string path =  "currency_ui/gacha_" + box.Token + ".png";
                rewardInfos[box.Token] = new GachaRewardInfo(box.LocalizedDisplayName(Setup.Locale), path, GachaResult.RewardCategory.GachaSpin);
            }
        }

        // Load the weapons infos
        List<InventoryDB.MetaData> categories = InventoryDB.GetCategoryList (InventoryItem.Category.Weapon);
        
        // Entries are written with the indexer, so a later category whose safe key matches an
        // earlier one replaces it.
        foreach (InventoryDB.MetaData item in categories) 
        {
            // Keys pass through EB.StringUtil.SafeKey, so server reward names must match this form
            // to be found.
            string itemKey =  EB.StringUtil.SafeKey(item.name);
            string itemName = item.friendlyName;
            string itemPath = item.uiTexturePath;
            rewardInfos[itemKey] = new GachaRewardInfo(itemName, itemPath, GachaResult.RewardCategory.Weapon);
        }
        
        //Load the boosts infos
        categories = InventoryDB.GetCategoryList (InventoryItem.Category.Boost);
        
        foreach (InventoryDB.MetaData item in categories) 
        {
            string itemKey =  EB.StringUtil.SafeKey(item.name);
            string itemName = item.friendlyName;
            string itemPath = item.uiTexturePath;
            rewardInfos[itemKey] = new GachaRewardInfo(itemName, itemPath, GachaResult.RewardCategory.Boost);
        }

        //Load the Head CAC infos
        List<CharacterDB.MetaData> CACcategories = CharacterDB.GetCategory(CharacterDB.Category.kHead);
        
        foreach (CharacterDB.MetaData item in CACcategories) 
        {
            string itemKey =  EB.StringUtil.SafeKey(item.name);
            string itemName = item.friendlyName;
            // Character parts use the cac texture path under the cac_ui_parts folder, unlike
            // weapons and boosts, which use their ui texture path directly.
            string itemPath = "cac_ui_parts/" + item.cacTexturePath;
            rewardInfos[itemKey] = new GachaRewardInfo(itemName, itemPath, GachaResult.RewardCategory.Cac);
        }

        //Load the Torso CAC infos
        CACcategories = CharacterDB.GetCategory(CharacterDB.Category.kTorso);
        
        foreach (CharacterDB.MetaData item in CACcategories) 
        {
            string itemKey =  EB.StringUtil.SafeKey(item.name);
            string itemName = item.friendlyName;
            string itemPath = "cac_ui_parts/" + item.cacTexturePath;
            rewardInfos[itemKey] = new GachaRewardInfo(itemName, itemPath, GachaResult.RewardCategory.Cac);
        }

        //Load the Legs CAC infos
        CACcategories = CharacterDB.GetCategory(CharacterDB.Category.kLegs);
        
        foreach (CharacterDB.MetaData item in CACcategories) 
        {
            string itemKey =  EB.StringUtil.SafeKey(item.name);
            string itemName = item.friendlyName;
            string itemPath = "cac_ui_parts/" + item.cacTexturePath;
            rewardInfos[itemKey] = new GachaRewardInfo(itemName, itemPath, GachaResult.RewardCategory.Cac);
        }
    }
}
