using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The store catalogue, as far as the level and its screens read it. Null when the asset is absent.
/// </summary>
public class StoreConfig : ScriptableObject
{
	[System.Serializable]
	public class Item
	{
		public enum Type
		{
			Gems,
			Coins,
			Bubbles,
		}

		public string id;
		public Type type;
		public int cost;
		// One-based level at which the item unlocks.
		public int levelUnlock;
	}

	public List<Item> items = new List<Item>();

	private static StoreConfig instance;
	public static StoreConfig Instance
	{
		get
		{
			if (instance == null)
			{
				instance = AssetBundleMgr.Load<StoreConfig>("StoreConfig");
			}
			return instance;
		}
	}

	public Item GetItem(string id)
	{
		return items.Find(delegate(Item item) { return item.id == id; });
	}
}
