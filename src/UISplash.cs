/*
 * Splash screen: plays the sting, then over several frames loads the loading UI, kept hidden, and
 * the background prefab. It then polls each frame until OnUIClose sets wantClose, and only then
 * shows the loading UI.
 */
using UnityEngine;
using System.Collections;

public class UISplash : MonoBehaviour
{
	[ResourcePathAttribute(typeof(GameObject))]
	public string uiLoadingPath;
	[ResourcePathAttribute(typeof(GameObject))]
	public string uiBGPrefabPath;
	private GameObject uiLoading;

	public AudioClip sting;
	
	private bool wantClose = false;

	private void Awake()
	{
		if (this.uiLoading != null)
		{
			this.uiLoading.SetActive(false);
		}
	}

	private IEnumerator Start()
	{
		if (AudioMgrSGX.Instance != null)
		{
			AudioMgrSGX.Instance.PlaySting(sting);
		}

		yield return null;
		yield return null;

		GameObject prefab = Resources.Load<GameObject>(uiLoadingPath);
		if (prefab != null)
		{
			uiLoading = GameObject.Instantiate(prefab);
			if (uiLoading != null)
			{
				uiLoading.SetActive(false);
			}
		}

		yield return null;

		prefab = Resources.Load<GameObject>(uiBGPrefabPath);
		if (prefab != null)
		{
			GameUtilSGX.InitBGPrefab(prefab);
		}

		// The coroutine ends only after OnUIClose has run.
		while (!wantClose)
		{
			yield return null;
		}

		if (uiLoading != null)
		{
			uiLoading.SetActive(true);
		}

	}

	private void OnUIClose()
	{
		this.wantClose = true;
	}
}
