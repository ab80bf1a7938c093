using System;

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
}
