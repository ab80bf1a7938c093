using UnityEngine;

namespace Torrobex.Game {
/// <summary>
/// Hands out clones of the prefabs under Resources; callers keep and parent them.
/// </summary>
public static class PrefabPool
{
    public static GameObject Get(string prefabName, bool activate = false)
    {
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            return null;
        }
        GameObject go = Object.Instantiate(prefab);
        go.SetActive(activate);
        return go;
    }
}
}
