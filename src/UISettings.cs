/*
 * Settings panel. Start builds the link provider, restores the music and sound toggles from
 * PlayerPrefs, then calls Refresh to label the Facebook and platform-social buttons from their
 * login states. The toggle handlers forward to the audio manager and save prefs. Reset and quit
 * each go through a yes/no box whose onYes delegate does the work. Facebook login is asynchronous:
 * OnButtonFB subscribes OnUserLogin before logging in, and OnUserLogin unsubscribes itself,
 * refreshes the labels and reports success. Refresh also runs from OnGainFocus.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Altitude;
using Torrobex.Game;
using Torrobex.API;

public class UISettings : MonoBehaviour
{
	[SerializeField]
	private Toggle toggleMusic = null;
	[SerializeField]
	private Toggle toggleSFX = null;
	[SerializeField]
	private Text textFB = null;
	[SerializeField, Tooltip("For GooglePlay/GameCenter")]
	private Text textSocial = null;
	[SerializeField, Tooltip("Disable button if not logged in")]
	private Button trophiesBtn = null;

	/// <summary>
	/// Created in Start, so the contact and rate handlers depend on Start having run.
	/// </summary>
	private ILinks links;

	private void Start()
	{
		links = new LinksSwrve();

		if (toggleMusic != null)
		{
			// A missing key reads as 1, so both toggles default to on.
			toggleMusic.isOn = PlayerPrefs.GetInt("BGM", 1) != 0;
		}
		if (toggleSFX != null)
		{
			toggleSFX.isOn = PlayerPrefs.GetInt("SFX", 1) != 0;
		}

		Refresh();
	}

	public void OnMusicChanged(bool isOn)
	{
		AudioMgrSGX.Instance.SetBGMusicActive(isOn);
		// PlayerPrefs.Save writes changed prefs to disk right away instead of waiting for a normal
		// exit.
		PlayerPrefs.Save();
	}

	public void OnSFXChanged(bool isOn)
	{
		AudioMgrSGX.Instance.SetSFXActive(isOn);
		PlayerPrefs.Save();
	}

	private void OnGainFocus()
	{
		this.Refresh();
	}

	public void OnResetData()
	{
		UIMsgBoxYesNo.Param arg = new UIMsgBoxYesNo.Param();
		if (LocConfig.Instance != null)
		{
			arg.message = LocConfig.Instance.resetDataConfirm;
		}
		// On yes, player data is wiped and cloud sync is marked dirty only when subState is set.
		// The title flag is then cleared and the game restarts.
		arg.onYes = delegate
		{
			PlayerData.Reset();
			if (PlatformData.subState)
			{
				APIMgr.SyncSetDirty(true);
			}
			UITitle.IsDone = false;
			GameUtilSGX.Restart();
		};
		UIMgr.MsgBoxYesNo(arg);
	}

	public void OnButtonHowToPlay()
	{
		UIMgr.Open("UIHowToPlay");
	}

	public void OnButtonQuit()
	{
		UIMsgBoxYesNo.Param arg = new UIMsgBoxYesNo.Param();
		if (LocConfig.Instance != null)
		{
			arg.message = LocConfig.Instance.quitConfirm;
		}
		arg.onYes = delegate
		{
			GameUtilSGX.NamedEventWithProgress("Settings.Quit");

			// Player data is saved before Application.Quit ends the process.
			PlayerData.Save();
			Application.Quit();
		};
		UIMgr.MsgBoxYesNo(arg);
	}

	public void OnButtonFB()
	{
		if (FBHelper.IsLoggedIn)
		{
			// logout
			GameUtilSGX.NamedEventWithProgress("FB.Logout.Settings");
			FBHelper.Logout();
			Refresh();

			UIMgr.MsgBoxOK(new UIMsgBoxOK.Param() { message = LocConfig.Instance.facebookLogoutSuccess });
		}
		else
		{
			GameUtilSGX.NamedEventWithProgress("FB.Login.Settings");
			// The handler is attached before Login is called. OnUserLogin detaches it again, so
			// each attempt adds one subscription.
			FBHelper.OnUserLogin += OnUserLogin;
			FBHelper.Login();
		}
	}

	public void OnButtonTrophies()
	{
		if (Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
			GameUtilSGX.NamedEventWithProgress("Achievements.Visit");
		}
		else
		{
			// When not signed in, the trophies button starts platform sign-in with no callback, so
			// the labels are not refreshed afterwards.
			AchievementsMgr.Login(null);
		}
	}

	public void OnButtonSocial()
	{
		ToggleGPlayGames();
	}

	public void OnButtonContactUs()
	{
		Application.OpenURL(links.GetContactUrl());
	}

	public void OnButtonRateUs()
	{
		string url = links.GetStoreUrl();
		Log.Debug("Rate Us: Opening URL " + url);
		Application.OpenURL(url);
	}

	private void ToggleGPlayGames()
	{
		if (!Social.localUser.authenticated)
		{
			// The callback ignores the success flag and only refreshes the labels.
			Action<bool> onFinish = delegate(bool success)
			{
				Refresh();
			};
			AchievementsMgr.Login(onFinish);
		}
		else
		{
			AchievementsMgr.Logout();
			// Passing false forces textSocial to the login label even if authenticated still reads
			// true right after logout.
			Refresh(false);
		}
	}

	/// <summary>
	/// Both buttons reuse the Facebook login and logout strings. When LocConfig is missing, "Login"
	/// and "Logout" are passed to I2LocUtil as keys.
	/// </summary>
	private void Refresh(bool useSocialBool = true)
	{
		string strFBLogin = "Login";
		string strFBLogout = "Logout";
		if (LocConfig.Instance != null)
		{
			strFBLogin = LocConfig.Instance.facebookLogin;
			strFBLogout = LocConfig.Instance.facebookLogout;
		}

		strFBLogin = I2LocUtil.Get(strFBLogin);
		strFBLogout = I2LocUtil.Get(strFBLogout);

		if (textFB != null)
		{
			textFB.text = FBHelper.IsLoggedIn ? strFBLogout : strFBLogin;
		}

		if (textSocial != null)
		{
			// textSocial shows the logout label only when the user is authenticated and
			// useSocialBool is true.
			textSocial.text = Social.localUser.authenticated && useSocialBool ? strFBLogout : strFBLogin;
		}

	}

	private void OnUserLogin(bool isSuccess)
	{
		GameUtilSGX.NamedEventWithProgress("FB.Login.Settings.OK");

		// The handler detaches first, so a later login started elsewhere won't run it.
		FBHelper.OnUserLogin -= OnUserLogin;
		this.Refresh();
		if (isSuccess)
		{
			UIMgr.MsgBoxOK(new UIMsgBoxOK.Param() { message = LocConfig.Instance.facebookLoginSuccess });
		}
	}
}
