using UnityEngine;

/// <summary>
/// Sign art, the share card of each horoscope type, and where the horoscope download is.
/// </summary>
public class HoroscopeConfig : ScriptableObject
{
    /// <summary>
    /// Aries to Pisces.
    /// </summary>
    public Sprite[] signSprites;

    /// <summary>
    /// Daily, Love, Money, Numbers.
    /// </summary>
    public GameObject[] sharePrefabs;

    /// <summary>
    /// Root URL of the horoscope download (HoroscopeLoader.URLRoot); a relative one is taken from
    /// the program's folder.
    /// </summary>
    public string urlRoot;

    private static HoroscopeConfig instance;
    public static HoroscopeConfig Instance
    {
        get
        {
            if (instance == null)
                instance = Resources.Load<HoroscopeConfig>("HoroscopeConfig");
            return instance;
        }
    }

    public Sprite GetSprite(Horoscope.Sign sign)
    {
        // No sign, no sprite.
        return sign == Horoscope.Sign.Null ? null : signSprites[(int)sign - 1];
    }

    public GameObject GetSharePrefab(Horoscope.Type type)
    {
        return sharePrefabs[(int)type - 1];
    }
}
