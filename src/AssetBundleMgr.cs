using UnityEngine;

/// <summary>
/// Config assets. No bundles are downloaded here: inResourcesData assets are read from
/// Resources/Data, bundle-only ones (false) from the Resources root. Null when missing.
/// </summary>
public static class AssetBundleMgr
{
    public static T Load<T>(string name, bool inResourcesData = true) where T : Object
    {
        return Resources.Load<T>(inResourcesData ? "Data/" + name : name);
    }
}
