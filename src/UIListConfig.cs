using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The screens the cheat panel can open, as resource paths; loaded from Resources.
/// </summary>
public class UIListConfig : ScriptableObject
{
	public List<string> paths = new List<string>();

	private static UIListConfig instance;
	public static UIListConfig Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load<UIListConfig>("UIListConfig");
			}
			return instance;
		}
	}
}
