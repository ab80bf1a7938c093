using System;
using System.Collections;
using System.Globalization;

namespace Torrobex.Game {
public static class SaveUtil
{
    /// <summary>
    /// The value under key as T, or null when missing or of another type.
    /// </summary>
    public static T Get<T>(IDictionary dict, string key) where T : class
    {
        if (dict == null || !dict.Contains(key))
            return null;
        return dict[key] as T;
    }

    /// <summary>
    /// Leaves target unchanged when the key is missing; numbers are converted, so a saved long or
    /// double fills an int.
    /// </summary>
    public static void Assign<T>(IDictionary dict, string key, ref T target)
    {
        if (dict == null || !dict.Contains(key))
            return;
        object value = dict[key];
        if (value is T)
            target = (T)value;
        else if (value == null)
            target = default(T);
        else
            target = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
}
