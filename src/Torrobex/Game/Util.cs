using UnityEngine;
using System;

namespace Torrobex.Game {
public static class Util
{
    /// <summary>
    /// 0 when equal; caseSensitive false ignores case.
    /// </summary>
    public static int StringCompare(string a, string b, bool caseSensitive = true)
    {
        return string.Compare(a, b, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Depth-first search under root (root included) for an object of that name; null if none.
    /// </summary>
    public static GameObject Find(GameObject root, string name)
    {
        if (root == null)
            return null;
        if (root.name == name)
            return root;
        Transform t = root.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject found = Find(t.GetChild(i).gameObject, name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj != null)
            UnityEngine.Object.Destroy(obj);
    }

    /// <summary>
    /// Folder name of this platform's downloads.
    /// </summary>
    public static string GetPlatformName()
    {
#if UNITY_IOS
        return "iOS";
#else
        return "Android";
#endif
    }

    public static int GetEnumCount<T>()
    {
        return Enum.GetValues(typeof(T)).Length;
    }
}
}
