/*
 * Holds the configured achievement list as a ScriptableObject and filters it by event and
 * progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementsConfig : ScriptableObject
{
    private static AchievementsConfig instance;

    public List<Achievement> achievements;

    public static AchievementsConfig Instance
    {
        get
        {
            // The config is loaded from the asset bundle on first access and cached, so later
            // reads return the same instance.
            if (instance == null)
            {
                instance = AssetBundleMgr.Load<AchievementsConfig>("AchievementsConfig", false);
            }
            return instance;
        }
    }

    /// <summary>
    /// Returns every non-null entry for the event whose threshold is at most value; with thresholds
    /// 10, 50 and 100 and a value of 60, it returns 10 and 50. With exactValue set, only entries
    /// equal to value are kept.
    /// </summary>
    public List<Achievement> GetAchievements(Achievement.Event ae, int value, bool exactValue = false)
    {
        List<Achievement> list = new List<Achievement>();
        foreach (Achievement current in achievements)
        {
            if (current == null)
            {
                continue;
            }
            if (current.eventType != ae)
            {
                continue;
            }
            if (exactValue && current.intValue != value)
            {
                continue;
            }
            if (current.intValue > value)
            {
                continue;
            }
            list.Add(current);
        }
        return list;
    }
}
