/*
 * Clones each decal prefab once under this object and reuses that clone on later calls; each call
 * shows that clone, hides every other one, and sets the clone Animator's "Unlocked" flag.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The map background's decal: one clone per zone decal prefab, only the visible zone's shown.
/// </summary>
public class BGDecalSpawner : MonoBehaviour
{
	[SerializeField] private Animator animator;

	/// <summary>
	/// Keyed by prefab, so a prefab passed again finds its clone instead of making another.
	/// </summary>
	private Dictionary<GameObject, GameObject> spawned = new Dictionary<GameObject, GameObject>();

	public void AnimatorSetTrigger(string trigger)
	{
		if (animator != null)
			animator.SetTrigger(trigger);
	}

	public void SetActiveDecal(GameObject decal, bool zoneUnlocked, bool active)
	{
		if (decal == null)
			return;

		GameObject clone;
		if (!spawned.TryGetValue(decal, out clone))
		{
			clone = Instantiate(decal);
			clone.transform.SetParent(transform);
			clone.transform.ResetLocal();
			spawned.Add(decal, clone);
		}

		// With active false every clone is hidden, this one too, yet a first call still creates
		// it.
		foreach (GameObject go in spawned.Values)
			go.SetActive(active && go == clone);

		Animator anim = clone.GetComponent<Animator>();
		if (anim != null)
			anim.SetBool("Unlocked", zoneUnlocked);
	}
}
