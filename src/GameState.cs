using UnityEngine;

/// <summary>
/// Base of the scene states (map, level, dungeon). The last one to wake is the instance.
/// </summary>
public abstract class GameState : MonoBehaviour
{
	public static GameState Instance { get; private set; }

	public virtual void Awake()
	{
		Instance = this;
	}

	protected virtual void Update()
	{
		PlayerData.Update();
	}

	// Progress is kept, locally and online, when the app goes to the background.
	public void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			PlayerData.Save(true);
		}
	}
}
