/// <summary>
/// Session counters.
/// </summary>
public static class Stats
{
	// Counts down on every level start.
	public static int resultsWinAdCounter;
}
