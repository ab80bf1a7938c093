using UnityEngine;

/// <summary>
/// Shows 0 to 3 stars: star i is on when the count is above i.
/// </summary>
public class ThreeStars : MonoBehaviour
{
	[SerializeField] private GameObject[] stars = new GameObject[0];

	public void Set(int count)
	{
		for (int i = 0; i < stars.Length; i++)
		{
			if (stars[i] != null)
			{
				stars[i].SetActive(i < count);
			}
		}
	}
}
