/*
 * Configures a timed dungeon event: its levels, prizes, prize tiers and a rules object chosen from
 * ruleType. Instance and Reload load the asset and then build the rules object in InitRules. Wins
 * and losses go to the rules first. A win then checks whether every level has a star, and if so,
 * OnComplete records completion in PlayerData once and reports an achievement. IsActive combines a
 * minimum reached level with a start and end time window. Each DungeonPrizeTier derives its
 * progress from dungeonProgress stars and keeps its claimed flag as one bit of
 * PlayerData.dungeonClaimed.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using Torrobex.Game;

[CreateAssetMenu(fileName = @"Assets/Resources/Data/DungeonConfig", menuName = "SGX Config/DungeonConfig")]
public class DungeonConfig : ScriptableObject 
{
    public string id = "2016xmas";
    public string startTime = string.Empty;
    public string endTime = string.Empty;
    public DungeonRuleType ruleType;

    public int minLevelReq = 15;
    [Range(0, 4)]
    public int diffSetting = 4;
    [I2Term]
    public string         dailyNotif = string.Empty;
    public List<Prize>    prizes = new List<Prize>();
    public Achievement.Event achievementOnComplete;

	public List<DungeonPrizeTier> prizeTier;

    public GameObject[]   mapChunkPrefabs;
    public LayoutConfig[] levels;

    public Sprite popupImage;
    [I2Term]
	public string popupTitle;
    [I2Term]
	public string popupDesc;

    /// <summary>
    /// InitRules builds this object; it is not loaded with the asset. It is null for a ruleType
    /// with no case, and then OnWin and OnLose do nothing, including the completion check.
    /// </summary>
    DungeonRules rules;

    private static DungeonConfig instance;
    public int LevelCount
    {
        get
        {
            if (this.levels != null)
            {
                return this.levels.Length;
            }
            return 0;
        }
    }

    public static DungeonConfig Instance
    {
        get
        {
            if (instance == null)
            {
                instance = AssetBundleMgr.Load<DungeonConfig>("DungeonConfig");
                instance.InitRules();
            }
            return instance;
        }
    }

    public static void Reload()
    {
        // Replaces the cached asset even if one is already loaded, and rebuilds its rules.
        instance = AssetBundleMgr.Load<DungeonConfig>("DungeonConfig");
        instance.InitRules();
    }

    void InitRules()
	{
        switch (ruleType)
        {
            case DungeonRuleType.ResetOnLose:
                rules = new DungeonResetOnLose();
                break;
            case DungeonRuleType.SevenStars:
                rules = new DungeonSevenStars();
                break;
            default:
                rules = null;
                break;
        }
	}

    public void SwrveUpdate()
    {
        SwrveHelper swrve = SwrveHelper.Instance;
        List<Prize> newPrizes = new List<Prize>();
        if (swrve == null)
        {
            return;
        }

        string attrGroup = "DungeonPrizes";
        // Reads Prize0Type/Prize0Count, Prize1Type/Prize1Count and so on, stopping at the first
        // empty type or at a count of zero or less. For example, Prize0 "gem" with count 50 and no
        // Prize1Type yields one Gem prize of 50.
        for (int i = 0; ; i++)
        {
            string typeAttr = "Prize" + i + "Type";
            string countAttr = "Prize" + i + "Count";

            string attrValueType = swrve.GetResourceAttribute(attrGroup, typeAttr, string.Empty);
            int    attrValueCount = swrve.GetResourceAttribute(attrGroup, countAttr, 0);
            if (string.IsNullOrEmpty(attrValueType))
            {
                break;
            }
            if (attrValueCount <= 0)
            {
                break;
            }
            Prize prize = new Prize();
            prize.Type = this.ConvertToPrize(attrValueType);
            prize.Count = attrValueCount;
            newPrizes.Add(prize);
        }
        // Prizes are replaced only when at least one was read, so an empty remote group keeps the
        // asset's list.
        if (newPrizes.Count > 0)
        {
            this.prizes = newPrizes;
        }
    }

    PrizeType ConvertToPrize(string str)
    {
        // Matching is case-insensitive, and any unrecognised name falls back to Gem.
        str = str.ToLower();
        if (str == "gem")
        {
            return PrizeType.Gem;
        }
        else if (str == "life")
        {
            return PrizeType.Life;
        }
        else if (str == "comet")
        {
            return PrizeType.BubbleComet;
        }
        else if (str == "bomb")
        {
            return PrizeType.BubbleBomb;
        }
        else if (str == "rainbow")
        {
            return PrizeType.BubbleRainbow;
        }
        return PrizeType.Gem;
    }

    public LayoutConfig GetLevel(int levelNumber)
    {
        // Level numbers are zero-based indices into levels; outside that range the result is null.
        if (levelNumber < 0 || levelNumber >= levels.Length)
        {
            return null;
        }
        return levels[levelNumber];
    }

    public void OnWin(int level)
    {
        if (this.rules == null)
        {
            return;
        }
        this.rules.OnWin(level);

        bool clear = true;
        // Every level needs a nonzero star count for the dungeon to count as cleared. With no
        // levels the loop is empty and the win completes the dungeon.
        for (int i=0; i<this.LevelCount; i++)
        {
            if (PlayerData.dungeonProgress.GetStar(i) == 0)
            {
                clear = false;
                break;
            }
        }
        if (clear)
        {
            OnComplete();
        }
    }

    public void OnLose(int level)
    {
        if (this.rules == null)
        {
            return;
        }
        this.rules.OnLose(level);
    }

    public void OnComplete()
    {
        // This guard keeps later wins from running the rules hook or reporting the achievement
        // again.
        if (PlayerData.dungeonCompleted)
        {
            return;
        }
        if (this.rules != null)
        {
            this.rules.OnComplete();
        }
        PlayerData.dungeonCompleted = true;
        // Resets all tier claim bits, so every DungeonPrizeTier becomes claimable again.
        PlayerData.dungeonClaimed = 0;
        PlayerData.dungeonShowPopup = false;

        AchievementsMgr.Report(this.achievementOnComplete, 1);
    }

    public bool IsActive()
    {
        if (PlayerData.levelProgress.Reached < minLevelReq)
        {
            return false;
        }
        return IsActiveTime();
    }

    public bool IsActiveTime()
    {
        DateTime time = new DateTime();

        // A failed parse leaves time at DateTime.MinValue, so an empty or unreadable startTime
        // passes this check.
        DateTime.TryParse(startTime, out time);
        if (TimeMgr.Now.CompareTo(time) < 0)
        {
            return false;
        }

        // Here a failed parse makes the end MinValue, so an empty or unreadable endTime makes the
        // event inactive.
        DateTime.TryParse(endTime, out time);
        if (TimeMgr.Now.CompareTo(time) > 0)
        {
            return false;
        }

        return true;
    }

    public TimeSpan GetTimeLeft()
    {
        DateTime end = new DateTime();
        // An unparsable endTime gives MinValue and a hugely negative span; the span is also
        // negative once the end has passed.
        DateTime.TryParse(endTime, out end);

        return (end - TimeMgr.Now);
    }

	public void RefreshPrizeTier()
    {
        for (int i=0, max = this.prizeTier.Count; i<max; i++)
        {
            if (prizeTier[i] == null)
            {
                continue;
            }
            // Sets each tier's bit position from its list position. IsClaimed and SetClaimed
            // depend on it, and index is not serialized, so this must run before they do. Null
            // entries are skipped but keep their position.
            prizeTier[i].index = i;
            prizeTier[i].Refresh();
        }
    }
}

[Serializable]
public class DungeonPrizeTier
{
    [Tooltip("Can by anything, just to name the element")]
    public string comment;

    [I2Term]
    public string locDesc;

    [Range(0, 3)]
    [Tooltip("Set to number of stars required for each level. Set to 0 if no requirement")]
    public int reqStars;
    [Tooltip("Set to number of levels to be cleared")]
    public int reqLevelsCleared;
    public List<Prize> prizes;

    int progCurr;
    [NonSerialized]
    [HideInInspector]
    public int index;

    public string GetProgressString()
    {
        return (string.Format("{0}/{1}", this.progCurr, this.reqLevelsCleared));
    }

	public bool IsComplete()
	{
        return this.progCurr >= this.reqLevelsCleared;
	}

    public bool IsClaimed()
    {
        // Each tier owns one bit of dungeonClaimed; for example, index 3 uses mask 8.
        int mask = 1 << this.index;
        return (PlayerData.dungeonClaimed & mask) != 0;
    }

    public void SetClaimed()
	{
        int mask = 1 << this.index;
        PlayerData.dungeonClaimed |= mask;
	}

    public string GetDesc()
    {
        return I2LocUtil.Get(this.locDesc);
    }

    public void Refresh()
    {
        progCurr = 0;
        // Counts levels below Reached whose star count is nonzero and at least reqStars, then caps
        // the count at reqLevelsCleared. With reqStars 2 and stars 3, 1, 2, 0, levels 0 and 2
        // count, giving 2, or 1 if reqLevelsCleared is 1.
        for (int i=0, max=PlayerData.dungeonProgress.Reached; i< max; i++)
        {
            int star = PlayerData.dungeonProgress.GetStar(i);
            if (star == 0)
            {
                continue;
            }
            if (star >= this.reqStars)
            {
                progCurr++;
            }
        }
        if (progCurr > this.reqLevelsCleared)
        {
            progCurr = this.reqLevelsCleared;
        }
    }
}

public abstract class DungeonRules
{
    public abstract void OnWin(int level);
    public abstract void OnLose(int level);
    public abstract void OnComplete();
}

public class DungeonResetOnLose : DungeonRules
{
    public override void OnWin(int level)
    {
    }

    public override void OnLose(int level)
    {
        if (PlayerData.dungeonCompleted)
        {
            return;
        }

        LevelProgress progress = PlayerData.dungeonProgress;
        if (progress == null)
        {
            return;
        }
        // A loss before completion clears the dungeon's level progress.
        progress.Clear();
    }

    public override void OnComplete()
    {
    }
}

/// <summary>
/// Every hook is empty, so choosing this rule type only makes OnWin run its completion check, which
/// is skipped when rules is null.
/// </summary>
public class DungeonSevenStars : DungeonRules
{
    public override void OnWin(int level)
    {
    }

    public override void OnLose(int level)
    {
    }

    public override void OnComplete()
    {
    }
}
