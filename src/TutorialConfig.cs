using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The list of tutorials, loaded from Resources; none when the asset is absent.
/// </summary>
public class TutorialConfig : ScriptableObject
{
	public List<Tutorial> tutorials = new List<Tutorial>();

	private static TutorialConfig instance;
	public static TutorialConfig Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load<TutorialConfig>("TutorialConfig");
			}
			return instance;
		}
	}
}
