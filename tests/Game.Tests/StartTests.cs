/*
 * Loads the Title scene and steps frames to check the start sequence: the splash plays its sting,
 * the loading screen appears only after the splash closes, and the boot opens an anonymous
 * session.
 */
using System.Collections.Generic;
using System.Linq;
using Flight;
using UnityEngine;
using Xunit;

public class StartTests : World
{
	[Fact]
	public void TitleRunsTheSplashAndShowsTheLoadingScreenOnClose()
	{
		StandIn.LoadScene("Title");
		StandIn.Step();
		UISplash splash = Object.FindObjectOfType<UISplash>();
		Assert.Contains(AudioMgrSGX.Instance.GetComponents<AudioSource>(), s => s.clip == splash.sting);

		// The loading screen is made hidden, and shows once the loader sends the splash away (OnUIClose).
		StandIn.Step(2);
		Assert.Null(GameObject.Find("UILoading(Clone)"));
		// Two more frames let the loader close the splash, which sets UITitle.IsDone.
		StandIn.Step(2);
		Assert.True(UITitle.IsDone);
		Assert.NotNull(GameObject.Find("UILoading(Clone)"));
	}

	[Fact]
	public void TheBootLogsFlightInAnonymouslyAndStartsASession()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(4);
		List<object> sessions = null;
		FlightSDK.Event.Query("SESSION_START", false, true, "", (fr, list) => sessions = list);
		// A fresh boot records exactly one session start event.
		Assert.Single(sessions);
		Assert.True(FlightSDK.User.IsAnonymous);
	}
}
