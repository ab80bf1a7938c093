using UnityEngine;
using System.Collections;

// The loader of the Title scene: makes the boot calls once, sends the splash away and goes to the map
// (into the level when the platform launched a duel or practice).
public class UITitle : MonoBehaviour
{
	public static bool IsDone = false;
	private static bool booted = false;

	private IEnumerator Start()
	{
		// The splash and its sting start first.
		yield return null;

		// The boot calls run once per run; Restart comes back here and only reloads the data.
		if (!IsDone)
		{
			if (!booted)
			{
				booted = true;
				FlightHelper.Init();
				AdsUtil.Init();
				MessageMgr.Init();
			}
			Torrobex.API.PlatformData.Load();
			PlayerData.Load();
			// The analytics service's in-app messages bring the limited-time offer.
			Torrobex.Game.SwrveHelper.Instance.SetMessageListener(PlayerData.iapOffer.OnRecvMsg);
			// Flight starts anonymous, after the load (a first start's reset logs it out).
			FlightHelper.LoginAnon();
			// The horoscope download: its root from the config, a relative one under the program's folder.
			HoroscopeLoader.Instance.URLRoot = new System.Uri(new System.Uri(System.AppContext.BaseDirectory), HoroscopeConfig.Instance.urlRoot).AbsoluteUri;
			HoroscopeLoader.Instance.Download(false);
			IsDone = true;
		}

		GameObject splash = GameObject.Find("UISplash");
		if (splash != null)
		{
			splash.SendMessage("OnUIClose");
		}

		// The splash shows the loading screen and sets up the background pool before the map comes.
		yield return new WaitForSeconds(0.2f);
		Torrobex.Game.SceneMgr.Instance.Load(NemesisUtil.IsActive() ? "BubbleShoot" : "Map");
	}
}
