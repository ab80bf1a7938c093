using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using Game = Torrobex.Game;

/// <summary>
/// Game-wide helpers.
/// </summary>
public static partial class GameUtilSGX
{
    /// <summary>
    /// Set when a new day's horoscope is due, so friend photos are fetched again.
    /// </summary>
    public static bool IsRefreshPhotos;

    #region Restart and analytics progress

    /// <summary>
    /// Restarts the game: screens close and the Title scene loads again, whose loader makes the
    /// boot calls again unless UITitle.IsDone is still set.
    /// </summary>
    public static void Restart()
    {
        Game.UIMgr.CloseAll(null);
        Game.SceneMgr.Instance.Load("Title");
    }

    /// <summary>Adds the player's map progress to an analytics payload.</summary>
    public static void AddPayloadProgress(ref Dictionary<string, string> payload)
    {
        payload["levelReached"] = PlayerData.levelProgress.Reached.ToString();
        payload["levelStars"] = PlayerData.CountStars(0, PlayerData.levelProgress.Reached).ToString();
    }

    /// <summary>Adds the event run's progress to an analytics payload.</summary>
    public static void AddPayloadProgressDungeon(ref Dictionary<string, string> payload)
    {
        payload["dungeonReached"] = PlayerData.dungeonProgress.Reached.ToString();
        payload["dungeonClaimed"] = PlayerData.dungeonClaimed.ToString();
    }

    public static void NamedEventWithProgress(string eventName)
    {
        Dictionary<string, string> payload = new Dictionary<string, string>();
        AddPayloadProgress(ref payload);
        Game.SwrveHelper.Instance.NamedEvent(eventName, payload);
    }

    #endregion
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

        GameObject bg = Object.Instantiate(bgPrefab);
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
    #region Boosts

    static readonly BubbleType[] boostBubbleTypes = { BubbleType.BstFire, BubbleType.BstRainbow, BubbleType.BstBomb, BubbleType.BstNeutral };

    public static BubbleType[] GetBoostBubbleTypes()
    {
        return boostBubbleTypes;
    }

    public static bool IsBoostBubbleType(BubbleType type)
    {
        return System.Array.IndexOf(boostBubbleTypes, type) >= 0;
    }

    /// <summary>
    /// The inventory id of a boost bubble; empty for other types.
    /// </summary>
    public static string BoostBubbleTypeToID(BubbleType type)
    {
        switch (type)
        {
            case BubbleType.BstFire: return "BST_FIRE";
            case BubbleType.BstRainbow: return "BST_RAINBOW";
            case BubbleType.BstBomb: return "BST_BOMB";
            case BubbleType.BstNeutral: return "BST_NEUTRAL";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// True while the running tutorial is the one named after the boost id.
    /// </summary>
    public static bool IsBoostTutorial(string id)
    {
        Tutorial tut = TutorialMgr.Instance.CurrentTutorial;
        return tut != null && tut.name == id;
    }

    /// <summary>
    /// Analytics of a store item bought with gems or coins: Swrve purchase (unless the caller sent it) and
    /// "Store.Purchase.id".
    /// </summary>
    public static void BuyItemEvent(string id, string source, int quantity = 1, bool purchase = true)
    {
        StoreConfig.Item item = StoreConfig.Instance.GetItem(id);
        if (item == null)
            return;
        string currency = item.costType == StoreConfig.Item.CostType.Coins ? "COIN" : "GEM";
        int cost = item.cost * quantity;
        if (purchase)
            Torrobex.Game.SwrveHelper.Instance.Purchase(id, currency, cost, quantity);

        Dictionary<string, string> payload = new Dictionary<string, string>();
        payload.Add("cost", cost + currency);
        payload.Add("quantity", quantity.ToString());
        payload.Add("source", source);
        AddPayloadProgress(ref payload);
        AddPayloadProgressDungeon(ref payload);
        Torrobex.Game.SwrveHelper.Instance.NamedEvent("Store.Purchase." + id, payload);
    }

    #endregion

    #region Analytics payloads

    // Progress and the gem balance.
    public static void AddPayloadProgress2(ref Dictionary<string, string> payload)
    {
        AddPayloadProgress(ref payload);
        payload["gems"] = PlayerData.inventory.Get("GEM").ToString();
    }

    #endregion

    #region Language

    /// <summary>
    /// The culture of the current language: day and date names are written in it.
    /// </summary>
    public static System.Globalization.CultureInfo Culture = new System.Globalization.CultureInfo("en-US");

    /// <summary>
    /// Switches the texts to the language (an I2 language name such as "Spanish") and the dates to
    /// its culture; a name with no culture keeps the current one.
    /// </summary>
    public static void InitLanguage(string language)
    {
        LocalizationManager.CurrentLanguage = language;
        foreach (System.Globalization.CultureInfo c in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.NeutralCultures))
        {
            if (c.EnglishName == language)
                Culture = c;
        }
    }

    public static bool IsChinese()
    {
        return LocalizationManager.CurrentLanguage.StartsWith("Chinese");
    }

    /// <summary>
    /// In Chinese, every text under root fits itself to its box, up to size.
    /// </summary>
    public static void FixTextsIfChinese(this GameObject root, int size)
    {
        if (!IsChinese())
            return;
        foreach (UnityEngine.UI.Text text in root.GetComponentsInChildren<UnityEngine.UI.Text>(true))
        {
            text.resizeTextForBestFit = true;
            text.fontSize = size;
        }
    }

    public static string FormatDateLong(System.DateTime date)
    {
        return date.ToString("D", Culture);
    }

    #endregion
}
