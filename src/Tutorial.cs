using UnityEngine;

/// <summary>
/// One tutorial: started by TutorialMgr when its trigger fires with a matching parameter.
/// </summary>
public class Tutorial : ScriptableObject
{
	public enum Trigger
	{
		LevelEnter,
		LevelExit,
		LevelExitWithStars,
		LevelExitNoFB,
		FTUEMap,
		UILevelSelectOpen,
	}

	public Trigger trigger;
	// Empty matches any parameter.
	public string param;
	// Shown in a message box while it runs; its OK ends the tutorial.
	[I2Term]
	public string text;
}
