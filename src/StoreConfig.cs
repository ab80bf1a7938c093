using UnityEngine;

/// <summary>
/// The store's items, loaded from Resources/StoreConfig. A real-money item's cost is its price in
/// cents and its value the gems it grants.
/// </summary>
[CreateAssetMenu(fileName = "Assets/Resources/StoreConfig", menuName = "SGX Config/StoreConfig")]
public class StoreConfig : ScriptableObject
{
    [System.Serializable]
    public class Item
    {
        // Store tabs; boxed in payloads and read back as int.
        public enum Type
        {
            Gems = 0,
            Coins = 1,
            Bubbles = 2,
        }

        public enum CostType
        {
            Coins,
            Gems,
            Real,
        }

        public string id;
        public Type type;
        public int cost;
        public CostType costType;
        public int earlyUnlockCost;
        public CostType earlyUnlockCostType;
        public bool isEarlyUnlockable;
        public bool isEnabled = true;
        public int levelUnlock = 1;
        public Sprite icon;
        public string iconPath;
        public string locName;
        public string locDesc;
        public int value;
    }

    public Item[] items;

    public Item GetItem(string id)
    {
        if (items == null)
            return null;
        foreach (Item item in items)
        {
            if (item != null && item.id == id)
                return item;
        }
        return null;
    }

    private static StoreConfig instance;
    public static StoreConfig Instance
    {
        get
        {
            if (instance == null)
                instance = Resources.Load<StoreConfig>("StoreConfig");
            return instance;
        }
    }
}
