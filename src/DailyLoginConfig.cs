/*
 * Holds the daily-login reward list as an asset that is loaded on first access to Instance, with
 * one sprite per reward type taken from IconConfig. Init fills an icon table indexed by the
 * RewardType value, then logs every configured reward.
 */
using UnityEngine;
using Altitude;

[CreateAssetMenu(fileName = "Assets/Data/DailyLogin", menuName = "SGX Config/DailyLogin")]
public class DailyLoginConfig : ScriptableObject
{
    public enum RewardType
    {
        Life,
        Gem,
        BoostFire,
        BoostRainbow,
        BoostBomb,
    }

    [System.Serializable]
    public class Reward
    {
        public RewardType type;
        public int count;

        /// <summary>
        /// Maps the reward type to its string ID; an enum value outside the listed cases yields an
        /// empty string.
        /// </summary>
        public string GetTypeID()
        {
            switch (type)
            {
                case RewardType.Life:
                    return "LIFE";
                case RewardType.Gem:
                    return "GEM";
                case RewardType.BoostFire:
                    return "BST_FIRE";
                case RewardType.BoostRainbow:
                    return "BST_RAINBOW";
                case RewardType.BoostBomb:
                    return "BST_BOMB";
                default:
                    return string.Empty;
            }
        }
    }

    public Reward[] rewards;

	/// <summary>
	/// Not serialized, so icons exist only after Init has run through Instance.
	/// </summary>
	[System.NonSerialized]
	public Sprite[] icons;

    #region SINGLETON PATTERN

    private static DailyLoginConfig instance = null;
    public static DailyLoginConfig Instance
    {
        get
        {
            if (instance == null)
            {
                instance = AssetBundleMgr.Load<DailyLoginConfig>("DailyLogin", false);
                instance.Init();
            }
            return instance;
        }
    }

    private void Init()
    {
        IconConfig ic = IconConfig.Instance;
        // Without an IconConfig, icons stays null and the reward log is skipped.
        if (ic == null) return;

        // Sized from the enum's name count, so a new RewardType grows the table, but its slot
        // stays null until it is assigned below.
        int count = System.Enum.GetNames(typeof(RewardType)).Length;
        icons = new Sprite[count];
        icons[(int)RewardType.Life] = ic.iconLife;
        icons[(int)RewardType.Gem] = ic.iconGem;
        icons[(int)RewardType.BoostFire] = ic.iconBoostFire;
        icons[(int)RewardType.BoostRainbow] = ic.iconBoostRainbow;
        icons[(int)RewardType.BoostBomb] = ic.iconBoostBomb;

        for (int i = 0; i < rewards.Length; i++)
        {
            Log.Debug("Reward {0}: {1}x{2}", i, rewards[i].type, rewards[i].count);
        }
    }

    #endregion
}
