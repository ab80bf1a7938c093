using UnityEngine;

/// <summary>
/// One level background: its prefab, its music and the animals shown in the bubbles.
/// </summary>
public class BGConfig : ScriptableObject
{
	public GameObject bgPrefab;
	public BGMParts bgMusic;
	public GameObject[] animalVariants;

	public static BGConfig GetConfig(string name)
	{
		return Resources.Load<BGConfig>(name);
	}
}
