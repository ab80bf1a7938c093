using UnityEngine;
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using Torrobex.Game;

public enum QuestEvent
{
    Win,
    Win3Stars,
    FMatch,
    FMatchShare,
    HoroscopeShare,
}

/// <summary>
/// A quest: count evtTarget events of one kind to earn the reward.
/// </summary>
[Serializable]
public class Quest
{
    public enum RewardType
    {
        Horoscope,
    }

    public string id;
    public QuestEvent evt;
    public int evtTarget = 1;
    public RewardType reward;
    /// <summary>
    /// Horoscope kind the reward opens: "daily", "love", "money" or "numbers".
    /// </summary>
    public string rewardType;
    public Sprite icon;

    [NonSerialized]
    public int evtCount;
    [NonSerialized]
    bool seen;

    public bool IsComplete()
    {
        return evtCount >= evtTarget;
    }

    /// <summary>
    /// A horoscope reward is taken once it has been shown.
    /// </summary>
    public bool IsClaimed()
    {
        return IsComplete() && seen;
    }

    public bool IsActive()
    {
        return !IsClaimed();
    }

    public Sprite GetIcon()
    {
        return icon;
    }

    /// <summary>
    /// The reward's name, e.g. "Love" for rewardType "love".
    /// </summary>
    public string GetLocReward()
    {
        return I2LocUtil.Get("Horoscopes/" + CultureInfo.InvariantCulture.TextInfo.ToTitleCase(rewardType));
    }

    public bool IsSeen()
    {
        return seen;
    }

    public void SetIsSeen(bool isSeen)
    {
        seen = isSeen;
    }

    public Quest Clone()
    {
        return (Quest)MemberwiseClone();
    }

    public IDictionary ToDictionary()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        d["id"] = id;
        d["evtCount"] = evtCount;
        d["seen"] = seen;
        return d;
    }

    public void LoadDictionary(IDictionary dict)
    {
        SaveUtil.Assign(dict, "evtCount", ref evtCount);
        SaveUtil.Assign(dict, "seen", ref seen);
    }
}

/// <summary>
/// The quest definitions, loaded from Resources/QuestConfig.
/// </summary>
public class QuestConfig : ScriptableObject
{
    public List<Quest> quests = new List<Quest>();

    private static QuestConfig instance;
    public static QuestConfig Instance
    {
        get
        {
            if (instance == null)
                instance = Resources.Load<QuestConfig>("QuestConfig");
            return instance;
        }
    }
}
