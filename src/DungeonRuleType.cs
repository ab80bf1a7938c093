/// <summary>
/// Rule set of a dungeon event.
/// </summary>
public enum DungeonRuleType
{
	ResetOnLose,
	SevenStars,
}
