/*
 * A serializable achievement entry: the event it counts, the count that unlocks it, its
 * localization terms and its Play Games ID.
 */
using System;
using UnityEngine;

[Serializable]
public class Achievement
{
    /// <summary>
    /// ReachLevel is set to 11, the clear events to 30 through 41 and ClearDungeon2016Xmas to 100;
    /// ReadHoroscope falls on 7, which leaves 8 to 10 unused.
    /// </summary>
    public enum Event
    {
        Null,
        PopBubble,
        DropBubble,
        ShootBubble,
        EarnStars,
        FreeSun,
        FreeSign,
        ReadHoroscope,
        ReachLevel = 11,
        ClearAries = 30,
        ClearTaurus = 31,
        ClearGemini = 32,
        ClearCancer = 33,
        ClearLeo = 34,
        ClearVirgo = 35,
        ClearLibra = 36,
        ClearScorpio = 37,
        ClearSagittarius = 38,
        ClearCapricorn = 39,
        ClearAquarius = 40,
        ClearPisces = 41,
        ClearDungeon2016Xmas = 100
    }

    [I2Term]
    public string locDesc;

    [I2Term]
    [Header("Loc Labels")]
    public string locName;

    public Event eventType;

    public string gPlayGamesID;

    [Tooltip("How many times this achievement must be done")]
    public int intValue;

    public override string ToString()
    {
        // For example: PopBubble(100).
        return eventType + "(" + intValue + ")";
    }
}
