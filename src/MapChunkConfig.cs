/*
 * A config asset is loaded lazily as a singleton; the first read of Instance loads it from the
 * asset bundle and then runs Init. Init loads the blocker prefab from its Resources path, which
 * fills the non-serialized blockerPrefab field.
 */
using UnityEngine;

[HelpURL("https://wiki.example/sgx/tech/updating-map")]
public class MapChunkConfig : ScriptableObject
{
	[Tooltip("Do NOT add prefabs with the same names")] public GameObject[] mapChunkPrefabs;
	[System.NonSerialized]public GameObject blockerPrefab;

	[ResourcePath(typeof(GameObject))]public string blockerPath;

	private static MapChunkConfig instance;

	public static MapChunkConfig Instance
	{
		get
		{
			if(instance == null)
			{
				instance = AssetBundleMgr.Load<MapChunkConfig>("MapChunkConfig", false);
				instance.Init();
			}
			return instance;
		}
	}

	private void Init()
	{
		blockerPrefab = Resources.Load<GameObject>(blockerPath);
	}	
}
