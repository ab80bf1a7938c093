/*
 * Holds tuning values as a ScriptableObject asset, read through Instance, which loads the asset on
 * first use and keeps it in a static field. The field initializers only seed a newly created
 * asset; the values saved in the asset replace them.
 */
using UnityEngine;

/// <summary>
/// Game tuning values, loaded from Resources/GlobalConfig.
/// </summary>
[CreateAssetMenu(fileName = "Assets/Resources/GlobalConfig", menuName = "SGX Config/GlobalConfig")]
public class GlobalConfig : ScriptableObject
{
    [Header("Lives")]
    public int initialLife = 5;
    public int maxLife = 5;
    /// <summary>
    /// Given in hours, not seconds: 0.5 is thirty minutes.
    /// </summary>
    public float refillLifeHours = 0.5f;
    public int initialGem = 0;

    [Header("Revive")]
    public int reviveGem = 10;
    public int reviveBubbles = 5;
    public string reviveBstId = string.Empty;
    public int reviveBstCount = 1;

    [Header("Timers (seconds)")]
    public int timedRewardInterval = 14400;
    public int timedRewardLevel = 5;
    public int adsSecondsInterval = 3600;

    [Header("Boosts")]
    public int boostBombLevels = 3;
    public int bubbleBombCLevels = 3;
    public int boostNeutralLevels = 3;
    public int boostMovesBubbleCount = 5;

    [Header("Board")]
    [Tooltip("Percent")]
    public float boxChanceDefault = 5f;
    public int boxTutLevel = 10;
    public float adjustWellYSpeed = 5f;
    public int scoreStreakStart = 3;
    public int scoreStreakInc = 10;

    [Header("Misc")]
    public bool fbEnableShare = true;
    public int freeLoveHoroscopeLevel = 8;
    public int moreGamesMinLevel = 10;
    public float moveMarkerDuration = 1f;
    public int welcomeMessageRewardAmt = 5;

    private static GlobalConfig instance;
    public static GlobalConfig Instance
    {
        get
        {
            // If the asset is missing, instance stays null, so callers get null and every read
            // tries the load again.
            if (instance == null)
                instance = Resources.Load<GlobalConfig>("GlobalConfig");
            return instance;
        }
    }
}
