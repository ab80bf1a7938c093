using System.Collections.Generic;

/// <summary>
/// Game-wide helpers for the level: boost bubbles, the current layout, analytics payloads.
/// </summary>
public static partial class GameUtilSGX
{
    static readonly BubbleType[] boostBubbleTypes = { BubbleType.BstFire, BubbleType.BstRainbow, BubbleType.BstBomb, BubbleType.BstNeutral };

    public static BubbleType[] GetBoostBubbleTypes()
    {
        return boostBubbleTypes;
    }

    public static bool IsBoostBubbleType(BubbleType t)
    {
        return System.Array.IndexOf(boostBubbleTypes, t) >= 0;
    }

    /// <summary>
    /// The inventory id of a boost bubble; null for other types.
    /// </summary>
    public static string BoostBubbleTypeToID(BubbleType t)
    {
        switch (t)
        {
            case BubbleType.BstFire: return "BST_FIRE";
            case BubbleType.BstRainbow: return "BST_RAINBOW";
            case BubbleType.BstBomb: return "BST_BOMB";
            case BubbleType.BstNeutral: return "BST_NEUTRAL";
        }
        return null;
    }

    /// <summary>
    /// A boost's tutorial is the running tutorial named after its item id; purchases are free then.
    /// </summary>
    public static bool IsBoostTutorial(string itemId)
    {
        Tutorial t = TutorialMgr.Instance.CurrentTutorial;
        return t != null && t.name == itemId;
    }

    /// <summary>
    /// The layout of the level being played or about to be: the dungeon's current level, the forced
    /// level, or the current level.
    /// </summary>
    public static LayoutConfig GetLayoutConfig()
    {
        if (PlayerData.IsDungeonActive)
            return DungeonConfig.Instance != null ? DungeonConfig.Instance.GetLevel(PlayerData.dungeonProgress.Current) : null;
        int level = PlayerData.forceCurrentLevel >= 0 ? PlayerData.forceCurrentLevel : PlayerData.levelProgress.Current;
        return LevelsConfig.GetLayout(level);
    }

    public static void AddPayloadProgress(ref Dictionary<string, string> payload)
    {
        payload["level"] = (PlayerData.levelProgress.Current + 1).ToString();
    }

    public static void AddPayloadProgress2(ref Dictionary<string, string> payload)
    {
        AddPayloadProgress(ref payload);
        payload["gems"] = PlayerData.inventory.Get("GEM").ToString();
        payload["lives"] = PlayerData.GetLife().ToString();
    }

    public static void AddPayloadProgressDungeon(ref Dictionary<string, string> payload)
    {
        if (PlayerData.IsDungeonActive)
            payload["dungeonLevel"] = (PlayerData.dungeonProgress.Current + 1).ToString();
    }

    public static void BuyItemEvent(string itemId, string source, int quantity = 1)
    {
        Dictionary<string, string> payload = new Dictionary<string, string>();
        payload.Add("source", source);
        payload.Add("quantity", quantity.ToString());
        AddPayloadProgress(ref payload);
        Torrobex.Game.SwrveHelper.Instance.NamedEvent("Store.Purchase." + itemId, payload);
    }
}
