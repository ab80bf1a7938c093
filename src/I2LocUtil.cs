using I2.Loc;

/// <summary>
/// Term lookup. An unknown term comes back unchanged, since some terms are plain sentences.
/// </summary>
public static class I2LocUtil
{
    public static string Get(string term)
    {
        string text;
        if (!string.IsNullOrEmpty(term) && LocalizationManager.TryGetTermTranslation(term, out text, true))
            return text;
        return term;
    }

    /// <summary>
    /// Fills {0}, {1}, ... of the translation with values.
    /// </summary>
    public static string GetParam(string term, params string[] values)
    {
        string text = Get(term);
        if (text == null || values == null || values.Length == 0)
            return text;
        try
        {
            return string.Format(text, values);
        }
        catch (System.FormatException)
        {
            return text;
        }
    }

    public static string GetParam1(string term, string value)
    {
        return GetParam(term, value);
    }
}
