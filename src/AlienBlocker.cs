using UnityEngine;

/// <summary>
/// Pachinko blocker; shows score popups from the level's shared pool.
/// </summary>
public class AlienBlocker : MonoBehaviour
{
	private ObjectPool scoreFXPool;

	public void SetScoreFXPool(ObjectPool pool)
	{
		scoreFXPool = pool;
	}
}
