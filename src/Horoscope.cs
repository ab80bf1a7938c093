using System;
using System.Globalization;
using UnityEngine;
using Torrobex.Game;

public static class Horoscope
{
    /// <summary>
    /// Names are saved and used as term keys. Count follows the twelve signs and stands for "not
    /// a sign".
    /// </summary>
    public enum Sign
    {
        Null,
        Aries,
        Taurus,
        Gemini,
        Cancer,
        Leo,
        Virgo,
        Libra,
        Scorpio,
        Sagittarius,
        Capricorn,
        Aquarius,
        Pisces,
        Count
    }

    public enum Type
    {
        Null,
        Daily,
        Love,
        Money,
        Numbers
    }

    /// <summary>
    /// The sign of that name (case ignored); Count for a name that is no sign.
    /// </summary>
    public static Sign GetSign(string name)
    {
        foreach (Sign s in Enum.GetValues(typeof(Sign)))
        {
            if (string.Equals(s.ToString(), name, StringComparison.OrdinalIgnoreCase))
                return s;
        }
        return Sign.Count;
    }

    // First day of each sign, Aries to Pisces.
    static readonly int[,] signStart = {
        { 3, 21 }, { 4, 20 }, { 5, 21 }, { 6, 21 }, { 7, 23 }, { 8, 23 },
        { 9, 23 }, { 10, 23 }, { 11, 22 }, { 12, 22 }, { 1, 20 }, { 2, 19 }
    };

    /// <summary>
    /// Sign of a birthday, month 1-12.
    /// </summary>
    public static Sign GetSign(int month, int day)
    {
        // The last sign whose start is on or before the date; before Aquarius' start it is still
        // Capricorn.
        Sign result = Sign.Capricorn;
        int best = -1;
        int date = month * 100 + day;
        for (int i = 0; i < 12; i++)
        {
            int start = signStart[i, 0] * 100 + signStart[i, 1];
            if (start <= date && start > best)
            {
                best = start;
                result = Sign.Aries + i;
            }
        }
        return result;
    }

    public static string GetLoc(Sign sign)
    {
        return I2LocUtil.Get(sign.ToString());
    }

    // Today's texts by sign and type, copied out of the downloaded bundle; null where it had none.
    static string[,] texts = new string[(int)Sign.Count, Enum.GetValues(typeof(Type)).Length];

    public static string GetDaily(Sign sign) { return texts[(int)sign, (int)Type.Daily]; }
    public static string GetLove(Sign sign) { return texts[(int)sign, (int)Type.Love]; }
    public static string GetMoney(Sign sign) { return texts[(int)sign, (int)Type.Money]; }

    /// <summary>
    /// Comma-separated lucky numbers.
    /// </summary>
    public static string GetNumbers(Sign sign) { return texts[(int)sign, (int)Type.Numbers]; }

    const string PREF_AB_VERSION = "HoroscopeABVersion";

    /// <summary>
    /// Cache version of the last bundle downloaded.
    /// </summary>
    public static int GetABVersion()
    {
        return PlayerPrefs.GetInt(PREF_AB_VERSION, 0);
    }

    public static void IncABVersion()
    {
        PlayerPrefs.SetInt(PREF_AB_VERSION, GetABVersion() + 1);
    }

    public static string GetABFile()
    {
        return "horoscope.json";
    }

    /// <summary>
    /// Copies today's texts out of the bundle (the caller unloads it): one asset per
    /// "yyyy-MM-dd/Sign/Type". A day the bundle lacks leaves every text null.
    /// </summary>
    public static void LoadToday(AssetBundle bundle)
    {
        string day = TimeMgr.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        for (Sign s = Sign.Aries; s < Sign.Count; s++)
        {
            for (Type t = Type.Daily; t <= Type.Numbers; t++)
            {
                string name = day + "/" + s + "/" + t;
                texts[(int)s, (int)t] = bundle.Contains(name) ? bundle.LoadAsset<TextAsset>(name).text : null;
            }
        }
    }
}
