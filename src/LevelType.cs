/// <summary>
/// A level's goal.
/// </summary>
public enum LevelType
{
    PopAll,
    PopTopCount,
    DropBubbleType,
    SaveGhost,
}
