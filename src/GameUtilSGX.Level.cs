/// <summary>
/// Game-wide helpers for the level.
/// </summary>
public static partial class GameUtilSGX
{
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
}
