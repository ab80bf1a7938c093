using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// A star that flies from a level button to the zone counter, then reports and goes away.
/// </summary>
public class MapStarFly : MonoBehaviour
{
	[SerializeField] private float duration = 0.5f;

	public event Action OnDone;

	public void Fly(Vector3 from, Vector3 to)
	{
		gameObject.SetActive(true);
		transform.position = from;
		StartCoroutine(FlyCR(from, to));
	}

	private IEnumerator FlyCR(Vector3 from, Vector3 to)
	{
		float t = 0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			transform.position = Vector3.Lerp(from, to, t / duration);
			yield return null;
		}
		if (OnDone != null)
			OnDone();
		Destroy(gameObject);
	}
}
