using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Game-wide helpers.
/// </summary>
public static partial class GameUtilSGX
{
    #region Background pool

    static GameObject bgPrefab;
    static List<GameObject> bgPool = new List<GameObject>();

    public static void InitBGPrefab(GameObject prefab)
    {
        bgPrefab = prefab;
    }

    /// <summary>
    /// An inactive background from the pool, or a new inactive clone of the prefab; null before
    /// InitBGPrefab. Users hand it back by unparenting and deactivating it.
    /// </summary>
    public static GameObject GetUnusedBG()
    {
        bgPool.RemoveAll(delegate(GameObject g) { return g == null; });
        foreach (GameObject g in bgPool)
        {
            if (!g.activeSelf && g.transform.parent == null)
                return g;
        }
        if (bgPrefab == null)
            return null;

        GameObject bg = Object.Instantiate(bgPrefab) as GameObject;
        bg.SetActive(false);
        Object.DontDestroyOnLoad(bg);
        bgPool.Add(bg);
        return bg;
    }

    #endregion

    public static void SetGroupActive(GameObject[] group, bool active)
    {
        if (group == null)
            return;
        foreach (GameObject go in group)
        {
            if (go != null)
                go.SetActive(active);
        }
    }
}
