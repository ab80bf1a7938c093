/*
 * Supplies the level layout asset, which is loaded from Resources/LevelsConfig on first access and
 * then cached; the static helpers treat a missing asset or an out-of-range level as no layout and
 * zero levels.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The ordered level layouts; level numbers are zero-based indices into layouts.
/// </summary>
public class LevelsConfig : ScriptableObject
{
	public List<LayoutConfig> layouts = new List<LayoutConfig>();

	private static LevelsConfig instance;
	public static LevelsConfig Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load<LevelsConfig>("LevelsConfig");
			}
			return instance;
		}
	}

	public static LayoutConfig GetLayout(int level)
	{
		// With five layouts, levels 0 to 4 are valid and level 5 gives null.
		if (Instance == null || level < 0 || level >= Instance.layouts.Count)
		{
			return null;
		}
		return Instance.layouts[level];
	}

	public static int GetLevelCount()
	{
		return Instance != null ? Instance.layouts.Count : 0;
	}
}
