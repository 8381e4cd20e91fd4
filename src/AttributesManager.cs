/*
 * Holds the player's five attribute modifiers, their upgrade levels and the skill point balance,
 * and keeps them in the save data through the save manager it registers with in Awake.
 * IncrementStat prices an upgrade with GetSkillUpgradeCost, applies the tuning formula to one
 * modifier, moves the cost from held to spent points and saves. ResetAllSkills puts the modifiers
 * back to the tuned bases and refunds the spent points. Load restores everything from a Hashtable,
 * falling back to the tuned bases and level 1, and starts CheckSkillPoints, which grants a
 * starting balance when held points read -1. An OnGUI debug panel drives the same methods.
 */
using EB;
using EB.Sparx;
using System;
using System.Collections;
using UnityEngine;

public class AttributesManager : MonoBehaviour, ISaveLoadInterface
{
    /// <summary>
    /// Read through Tuning on every access, so the next call sees any tuning change.
    /// </summary>
    private AttributesTunable SPData { get { return Tuning.Instance.SkillPointsData; } }

    /// <summary>
    /// Raw stat modifiers; the public getters below scale most of them by 0.001, while Save and
    /// allStats use the raw values.
    /// </summary>
    private SafeFloat _currentAttackMod;
    private SafeFloat _currentHealthMod;
    private SafeFloat _currentArmorMod;
    private SafeFloat _currentJumpHeightMod;
    private SafeFloat _currentSpeedMod;

    private int timesReset = 0;

    /// <summary>
    /// Example: a raw attack modifier of 20 reads as 0.02.
    /// </summary>
    public float _currentAttack { get { return (float)_currentAttackMod * 0.001f; } }
    /// <summary>
    /// Health is not scaled: it is tuned InitialHealth plus the raw modifier, e.g. 100 + 50 = 150.
    /// </summary>
    public float _currentHealth { get { return (float)((SafeFloat)SPData.InitialHealth + _currentHealthMod); } }
    public float _currentArmor { get { return (float)_currentArmorMod * 0.001f; } }
    public float _currentJumpHeight { get { return (float)_currentJumpHeightMod * 0.001f; } }
    public float _currentSpeed { get { return (float)_currentSpeedMod * 0.001f; } }

    /// <summary>
    /// Clamped so it can index ResetSkillPointsCost: with a 10 entry table, 12 resets give 9; an
    /// empty table gives -1.
    /// </summary>
    public int _timesReset
    {
        get
        { //if we reset more times than the table had -> return the last one.
            if (timesReset < Tuning.Instance.SkillPointsData.ResetSkillPointsCost.Length)
                return timesReset;
            else
                return Tuning.Instance.SkillPointsData.ResetSkillPointsCost.Length - 1;
        }
    }

    //heldSkillPoints is -1 if unititialized
    public SafeInt currentSkillPoints;

    /// <summary>
    /// Total points spent since the last reset; ResetAllSkills refunds exactly this amount.
    /// </summary>
    private SafeInt spentSkillpoints;

    /// <summary>
    /// One level per statsNames entry, indexed by (int)stat; Load and ResetAllSkills start levels
    /// at 1.
    /// </summary>
    public SafeInt[] attributeLevels = new SafeInt[Enum.GetValues(typeof(statsNames)).Length];

    /// <summary>
    /// The order must match statsNames (attack, armor, health, jump height, speed) because callers
    /// index it by (int)stat; the values are the unscaled modifiers, and a new array is built on
    /// every read.
    /// </summary>
    public float[] allStats
    {
        get
        {
            return new float[] { _currentAttackMod, _currentArmorMod, _currentHealthMod, _currentJumpHeightMod, _currentSpeedMod };
        }
    }

    /// <summary>
    /// Set in Awake, so it points at the most recently awoken instance.
    /// </summary>
    public static AttributesManager instance;

    private bool _saveRequired = false;

    /// <summary>
    /// Appended to a stat's name to form its level key, e.g. statAttacklvl.
    /// </summary>
    private string lvlSufix = "lvl";

    /// <summary>
    /// Registers this object with the save manager, which the later Save(this) calls also go
    /// through.
    /// </summary>
    void Awake()
    {
        instance = this;

        Hub.Instance.SaveLoadManager.Register(this);
    }

    /// <summary>
    /// Skill point tuning; each field carries an EB.Serializable tag that names it in serialized
    /// tuning data.
    /// </summary>
    [System.Serializable]
    [EB.Serializable(Tag = "SkillPointData")]
    public class AttributesTunable
    {
        [EB.Serializable(Tag = "ih")]
        public float InitialHealth;

        [EB.Serializable(Tag = "isp")]
        public int InitialSkillPoints = 5;

        [EB.Serializable(Tag = "spc")]
        public int SkillPointsLevelOneCost = 3;

        [EB.Serializable(Tag = "ml")]
        public int MaxAttributeLevel = 10;

        [EB.Serializable(Tag = "t")]
        public int[] ResetSkillPointsCost = new int[10];

        /// <summary>
        /// One Added/Multiplied pair per stat, indexed by (int)statsNames and used by IncrementStat
        /// and NextLevelAttributeMod.
        /// </summary>
        [EB.Serializable(Tag = "fv")]
        public IncrementStatFormulaValues[] SkillPointsFormula = new IncrementStatFormulaValues[Enum.GetValues(typeof(statsNames)).Length];


        /// <summary>
        /// Starting raw modifiers, used when a save lacks a stat and by ResetAllSkills.
        /// </summary>
        [EB.Serializable(Tag = "ba")]
        public float baseAttackModifier = 20;
        [EB.Serializable(Tag = "bh")]
        public float baseHealthModifier = 50;
        [EB.Serializable(Tag = "br")]
        public float baseArmorModifier = 10;
        [EB.Serializable(Tag = "bj")]
        public float baseJumpHeightModifier = 10;
        [EB.Serializable(Tag = "bs")]
        public float baseSpeedModifier = 5;
    }

    [System.Serializable]
    [EB.Serializable(Tag = "SPFormulaValues")]
    public class IncrementStatFormulaValues
    {
        [EB.Serializable(Tag = "a")]
        public float AddedValue;
        [EB.Serializable(Tag = "m")]
        public float MultipliedValue;
    }
    /// <summary>
    /// The enum order sets the index into attributeLevels, SkillPointsFormula and allStats.
    /// </summary>
    public enum statsNames
    {
        statAttack,
        statArmor,
        statHealth,
        statJumpHeight,
        statSpeed,
    }

    /// <summary>
    /// Does not check affordability itself; the debug panel checks CanAfford before calling it.
    /// </summary>
    public void IncrementStat(statsNames type)
    {
        bool tmp;
        // Priced at the current level, before the level increment below, so going from level 1 to
        // level 2 costs SkillPointsLevelOneCost.
        int skillpointsToLevelUp = (int)Mathf.Round(GetSkillUpgradeCost(type, out tmp));

        // Each case applies (mod + AddedValue) * MultipliedValue; e.g. 20 with 5 and 1.1 becomes
        // 27.5.
        switch (type)
        {
            case statsNames.statAttack:
                _currentAttackMod = (SafeFloat)((float)(_currentAttackMod + SPData.SkillPointsFormula[(int)type].AddedValue) * SPData.SkillPointsFormula[(int)type].MultipliedValue);
                break;
            case statsNames.statHealth:
                _currentHealthMod = (SafeFloat)((float)(_currentHealthMod + SPData.SkillPointsFormula[(int)type].AddedValue) * SPData.SkillPointsFormula[(int)type].MultipliedValue);
                break;
            case statsNames.statArmor:
                _currentArmorMod = (SafeFloat)((float)(_currentArmorMod + SPData.SkillPointsFormula[(int)type].AddedValue) * SPData.SkillPointsFormula[(int)type].MultipliedValue);
                break;
            case statsNames.statJumpHeight:
                _currentJumpHeightMod = (SafeFloat)((float)(_currentJumpHeightMod + SPData.SkillPointsFormula[(int)type].AddedValue) * SPData.SkillPointsFormula[(int)type].MultipliedValue);
                break;
            case statsNames.statSpeed:
                _currentSpeedMod = (SafeFloat)((float)(_currentSpeedMod + SPData.SkillPointsFormula[(int)type].AddedValue) * SPData.SkillPointsFormula[(int)type].MultipliedValue);
                break;
    }
        attributeLevels[(int)type]++;
        currentSkillPoints -= skillpointsToLevelUp;
        spentSkillpoints += skillpointsToLevelUp;

        Hub.Instance.SaveLoadManager.Save(this);
    }

    /// <summary>
    /// Previews the value IncrementStat would set for this stat, rounded, without changing any
    /// state; e.g. raw 20, add 5, multiply 1.1 gives 28.
    /// </summary>
    public int NextLevelAttributeMod(statsNames stat)
    {
        float result = allStats[(int)stat];
        result = (result + SPData.SkillPointsFormula[(int)stat].AddedValue) * SPData.SkillPointsFormula[(int)stat].MultipliedValue;

        return (int)Mathf.Round(result);
    }

    /// <summary>
    /// Negative amounts subtract, and every change is saved at once.
    /// </summary>
    public void AddSkillPoints(int Amount)
    {
        currentSkillPoints = currentSkillPoints + Amount;
        Hub.Instance.SaveLoadManager.Save(this);
    }

    /// <summary>
    /// The cost starts at SkillPointsLevelOneCost and grows level - 1 times by 0.5% plus 1; with a
    /// base of 3 at level 3 it goes 3 -&gt; 4.015 -&gt; 5.035, which rounds to 5. Levels 0 and 1
    /// cost the base.
    /// </summary>
    public float GetSkillUpgradeCost(statsNames stat, out bool CanAfford)
    {
        int calculatedLevel = attributeLevels[(int)stat];

        float cost = SPData.SkillPointsLevelOneCost;

        for (int i = 0; i < calculatedLevel - 1; i++)
        {
            cost += (cost * 0.005f) + 1;
        }

        // CanAfford compares the rounded cost, matching the rounding that IncrementStat deducts.
        CanAfford = (Mathf.RoundToInt(cost) <= currentSkillPoints) ? true : false;

        return cost;
    }

    /// <summary>
    /// Writes each stat's raw modifier keyed by the stat and its level under its name plus
    /// lvlSufix, then the two point counters and the clamped reset count; it finishes in one step.
    /// </summary>
    public IEnumerator Save(Id userId, Hashtable data)
    {
        UnityEngine.Debug.Log(">>>>>Saving attributes");
        foreach (int i in Enum.GetValues(typeof(statsNames)))
        {
            data[(statsNames)i] = allStats[i];
            data[(statsNames)i + lvlSufix] = attributeLevels[i];
        }

        data["heldSkillPoints"] = currentSkillPoints;
        data["spentSkillPoints"] = spentSkillpoints;

        data["timesReset"] = _timesReset;

        yield break;
    }

    /// <summary>
    /// Missing entries fall back to the tuned base modifiers, level 1, -1 held points, 0 spent
    /// points and 0 resets.
    /// </summary>
    public IEnumerator Load(Id userId, Hashtable data)
    {
        UnityEngine.Debug.Log("Loading attributes<<<<<<<");

        foreach (int i in Enum.GetValues(typeof(statsNames)))
        {
            statsNames stat = (statsNames)i;

            switch (stat)
            {
                case statsNames.statAttack:
                    _currentAttackMod = (SafeFloat)(Dot.Single(stat.ToString(), data, SPData.baseAttackModifier));
                    attributeLevels[i] = Dot.Integer(stat.ToString() + lvlSufix, data, 1);
                    break;
                case statsNames.statHealth:
                    _currentHealthMod = (SafeFloat)(Dot.Single(stat.ToString(), data, SPData.baseHealthModifier));
                    attributeLevels[i] = Dot.Integer(stat.ToString() + lvlSufix, data, 1);
                    break;
                case statsNames.statArmor:
                    _currentArmorMod = (SafeFloat)(Dot.Single(stat.ToString(), data, SPData.baseArmorModifier));
                    attributeLevels[i] = Dot.Integer(stat.ToString() + lvlSufix, data, 1);
                    break;
                case statsNames.statJumpHeight:
                    _currentJumpHeightMod = (SafeFloat)(Dot.Single(stat.ToString(), data, SPData.baseJumpHeightModifier));
                    attributeLevels[i] = Dot.Integer(stat.ToString() + lvlSufix, data, 1);
                    break;
                case statsNames.statSpeed:
                    _currentSpeedMod = (SafeFloat)(Dot.Single(stat.ToString(), data, SPData.baseSpeedModifier));
                    attributeLevels[i] = Dot.Integer(stat.ToString() + lvlSufix, data, 1);
                    break;
    default:
                    UnityEngine.Debug.LogError("unknown stat type");
                    break;
            }
        }

        // -1 marks a save without a skill point balance; CheckSkillPoints replaces it.
        currentSkillPoints = Dot.Integer("heldSkillPoints", data, -1);
        spentSkillpoints = Dot.Integer("spentSkillPoints", data, 0);

        timesReset = Dot.Integer("timesReset", data, 0);

        // Started after currentSkillPoints is set, so its first check sees the loaded value.
        StartCoroutine(CheckSkillPoints());

        yield break;
    }

    public IEnumerator PostLoad(Id userId)
    {
        yield break;
    }

    /// <summary>
    /// Polls once per frame. The first time held points read -1, it waits half a second, sets them
    /// to InitialSkillPoints times the profile level (5 x level 3 = 15) and stops; until then it
    /// keeps polling.
    /// </summary>
    IEnumerator CheckSkillPoints()
    {
        while (true)
        {
            if (currentSkillPoints == -1)
            {
                yield return new WaitForSeconds(0.5f);
                currentSkillPoints = SPData.InitialSkillPoints * Profile.Instance.Level;
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }
    }


    public string Key
    {
        get { return "Attr"; }
    }

    public bool PostLoadSaveRequired
    {
        get { return _saveRequired; }
    }

    public void debugSave()
    {
        Hub.Instance.SaveLoadManager.Save(this);
    }

    /// <summary>
    /// Restores every modifier to its tuned base and every level to 1, then refunds the spent
    /// points.
    /// </summary>
    public void ResetAllSkills()
    {
        foreach (int i in Enum.GetValues(typeof(statsNames)))
        {
            statsNames stat = (statsNames)i;
            switch (stat)
            {
                case statsNames.statAttack:
                    _currentAttackMod = (SafeFloat)SPData.baseAttackModifier;
                    break;
                case statsNames.statHealth:
                    _currentHealthMod = (SafeFloat)SPData.baseHealthModifier;
                    break;
                case statsNames.statArmor:
                    _currentArmorMod = (SafeFloat)SPData.baseArmorModifier;
                    break;
                case statsNames.statJumpHeight:
                    _currentJumpHeightMod = (SafeFloat)SPData.baseJumpHeightModifier;
                    break;
                case statsNames.statSpeed:
                    _currentSpeedMod = (SafeFloat)SPData.baseSpeedModifier;
                    break;
                default:
                    UnityEngine.Debug.LogError("unknown stat type");
                    break;
            }
            attributeLevels[i] = 1;
        }

        // AddSkillPoints saves on its own; the Save at the end records the zeroed spent total and
        // the raised reset count.
        AddSkillPoints((int)spentSkillpoints);
        spentSkillpoints = 0;

        // The raw count keeps rising past the cost table; _timesReset clamps it when read.
        timesReset = timesReset + 1;

        Hub.Instance.SaveLoadManager.Save(this);
    }

    /// <summary>
    /// Runs 98 rounds over all five stats, 490 upgrades in total, each priced and saved by
    /// IncrementStat without an affordability check.
    /// </summary>
    public void DebugMaxAttributes()
    {
        for (int r = 1; r < 99; r++)
            foreach (int i in Enum.GetValues(typeof(statsNames)))
                IncrementStat((statsNames)i);
    }
    //==============
    // Debug Menu

    internal bool DebugOn = false;

    /// <summary>
    /// Debug panel, drawn only while DebugOn is set, showing each stat with its rounded raw value,
    /// its level and its upgrade cost.
    /// </summary>
    void OnGUI()
    {
        if (DebugOn)
        {
            GUILayout.BeginArea(new Rect(300, 100, 450, 500));

            GUILayout.BeginVertical("Box");

            GUILayout.Label("Current SkillPoints = " + currentSkillPoints);

            foreach (int i in Enum.GetValues(typeof(statsNames)))
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(((statsNames)i).ToString() + " = " + Mathf.Round(allStats[i]) + " at lvl: " + attributeLevels[i]);

                bool canAfford = false;
                // Cost and affordability are computed on each draw, and the button upgrades only
                // when CanAfford was true.
                int cost = (int)Mathf.Round(GetSkillUpgradeCost((statsNames)i, out canAfford));
                if (GUILayout.Button("UpgradeSkill = " + cost))
                {
                    if (canAfford)
                    {
                        IncrementStat((statsNames)i);
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("not enough skill points");
                    }
                }
                GUILayout.EndHorizontal();
            }

            if (GUILayout.Button("Reset Skills"))
                ResetAllSkills();

            GUILayout.Label("total Spent SkillPoints: " + spentSkillpoints);

            if (GUILayout.Button("DEBUG MAX ATTR")) DebugMaxAttributes();

            GUILayout.EndVertical();

            GUILayout.EndArea();
        }
    }
}
