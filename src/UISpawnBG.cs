/*
 * Borrows a shared background object. OnGainFocus parents an unused background under this UI,
 * places it first, then sets scale, position and sprite sorting order to match the Canvas.
 * OnDestroy detaches and hides it only if it is still owned.
 */
using UnityEngine;
using Altitude;
using Torrobex.Game;

public class UISpawnBG : MonoBehaviour
{
	private GameObject bg;

	[SerializeField]
	private Vector3 localScale = new Vector3(150f, 150f, 3f);
	[SerializeField]
	private Vector3 localPosition = new Vector3(0f, 0f, 23.7f);

	private void Awake()
	{
		UIHelper uh = GetComponent<UIHelper>();
		if (uh != null)
		{
			uh.isFullScreen = true;
		}
	}

	private void OnGainFocus()
	{
		// Nothing is done while this UI still owns its background.
		if (bg != null && bg.transform.parent == transform)
		{
			return;
		}

		bg = GameUtilSGX.GetUnusedBG();
		if (bg == null)
		{
			Log.Warning("Cannot find BG");
			return;
		}

		bg.transform.SetParent(transform);
		bg.transform.SetSiblingIndex(0);
		bg.transform.localScale = localScale;
		bg.transform.localPosition = localPosition;
		bg.SetActive(true);

		// With no Canvas, the sprites get sorting order 0.
		int so = 0;
		Canvas c = GetComponent<Canvas>();
		if (c != null)
		{
			so = c.sortingOrder;
		}

		SpriteRenderer[] srs = bg.GetComponentsInChildren<SpriteRenderer>(true);
		foreach (SpriteRenderer sr in srs)
		{
			sr.sortingOrder = so;
		}

		Animator a = bg.GetComponent<Animator>();
		if (a != null)
		{
			a.enabled = true;
		}
	}

	private void OnDestroy()
	{
		if (bg == null)
		{
			return;
		}

		// Another UI may have taken the background, so it is left alone.
		if (bg.transform.parent != transform)
		{
			return;
		}

		bg.transform.SetParent(null);
		bg.SetActive(false);
	}
}
