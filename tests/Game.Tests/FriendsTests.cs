/*
 * Runs the Facebook and Flight features end to end: saving progress online and loading it on a new
 * device, bragging on passing a friend, friends' high scores and map markers, the horoscope friend
 * match with its result, share and gift idea, and the messages shown when logged out or without
 * Flight. Friends' data goes to the Flight server through As, which logs Flight in under a
 * Facebook id before sending. Boot starts Flight and runs Title for 10 frames with Facebook logged
 * out; Dispose logs out again and clears the boot flag.
 */
using System.IO;
using System.Linq;
using Flight;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FriendsTests : World, System.IDisposable
{
	// Later tests' boots load their data again.
	void System.IDisposable.Dispose()
	{
		UITitle.IsDone = false;
		if (FBHelper.IsLoggedIn) FBHelper.Logout();
		Dispose();
	}

	// The Title boot to the map, Flight kept in this test's folder, nobody logged in to Facebook.
	void Boot()
	{
		if (FBHelper.IsLoggedIn) FBHelper.Logout();
		FlightSDK.Init(false);
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(10);
	}

	/// <summary>
	/// Gives null when no object has that name, so asking for a closed screen is not an error.
	/// </summary>
	static T Find<T>(string name) where T : Component
	{
		GameObject go = GameObject.Find(name);
		return go == null ? null : go.GetComponent<T>();
	}

	static void PressOK()
	{
		Find<UIMsgBoxOK>("UIMsgBoxOK").OnButtonOK();
		StandIn.Step();
	}

	/// <summary>
	/// Includes inactive Text children and keeps those whose object has the given name, in
	/// hierarchy order; the screen must exist, as a null from GameObject.Find throws here.
	/// </summary>
	static string[] Texts(string screen, string name)
	{
		return GameObject.Find(screen).GetComponentsInChildren<Text>(true).Where(t => t.name == name).Select(t => t.text).ToArray();
	}

	// Logs an event to Flight as the user with that Facebook id.
	static void As(string fbId, System.Action send)
	{
		// Flight stays logged in as this id afterwards until something logs it out.
		FlightSDK.Logout();
		FlightSDK.LoginWithFB(fbId, null, null);
		send();
	}

	// A Facebook login on the map, then level 1 played from Level Select and won, back on the map.
	static void LogInAndWinTheFirstLevel()
	{
		FBHelper.Login();
		StandIn.Step();
		// The OK dismisses the message the login shows; up to 600 frames then wait for the win
		// screen, and 150 after Continue bring the game back to the map.
		PressOK();
		UIMgr.Open("UILevelSelect").GetComponent<UILevelSelect>().OnPlay();
		StandIn.Step(200);
		GSBubbleShoot.Instance.CheatWin();
		for (int i = 0; i < 600 && !UIMgr.IsOpen("UIResultsWin"); i++) StandIn.Step();
		Find<UIResultsWin>("UIResultsWin").OnContinue();
		StandIn.Step(150);
	}

	[Fact]
	public void APauseAfterAWinSavesOnlineAndAFreshDataFolderLoadsItBackOnLogin()
	{
		Boot();
		PlayerData.SetSign("Aries");
		LogInAndWinTheFirstLevel();
		StandIn.SetPaused(true);
		// The sign picked before the login reaches friends under the user's Facebook id.
		FlightSDK.Event.Query("signUpdate", true, true, "fbuserid," + FBHelper.CurrentUser.userId,
			(r, list) => Assert.Equal("Aries", ((System.Collections.IDictionary)((System.Collections.IDictionary)Assert.Single(list))["data"])["value"]));

		// A new device: only the Flight server's folder stays.
		StandIn.Reset();
		foreach (string file in Directory.GetFiles(dataDir)) File.Delete(file);
		Program.RegisterScenes();
		Boot();
		// Before any login the new device has level 0 and no sign.
		Assert.Equal((0, Horoscope.Sign.Null), (PlayerData.levelProgress.Current, PlayerData.GetSign()));

		FBHelper.Login();
		StandIn.Step();
		// Logging in on the new device asks a yes/no question; Yes and the following OK bring back
		// current level 1, the Aries sign and a starred level 0.
		Find<UIMsgBoxYesNo>("UIMsgBoxYesNo").OnButtonYes();
		StandIn.Step();
		PressOK();
		StandIn.Step(10);
		Assert.Equal((1, Horoscope.Sign.Aries), (PlayerData.levelProgress.Current, PlayerData.GetSign()));
		Assert.True(PlayerData.GetLevelStar(0) > 0);
	}

	[Fact]
	public void PassingAFriendOnTheMapBragsOnceThenLevelSelectOpens()
	{
		Boot();
		// Friend 100002 reached level 0, shown as Level 1; after winning level 1 the player stands
		// at Level 2 and is listed first.
		As("100002", () => FlightHelper.SendLevelReached(0));
		LogInAndWinTheFirstLevel();
		Assert.True(UIMgr.IsOpen("UIBragLevel"));
		Assert.Equal(new[] { "Alex", "Sam" }, Texts("UIBragLevel", "TextName"));
		Assert.Equal(new[] { "Level 2", "Level 1" }, Texts("UIBragLevel", "TextLevel"));

		StringWriter log = new StringWriter();
		TextWriter stdout = System.Console.Out;
		// Console output is captured to check the share line, and the finally restores stdout even
		// if the brag throws.
		System.Console.SetOut(log);
		try {
			Find<UIBragLevel>("UIBragLevel").OnButtonBrag();
		} finally {
			System.Console.SetOut(stdout);
		}
		Assert.Contains("Share (Facebook) subject 'Generic/ShareSubject' message 'Generic/ShareMessage' image none: done", log.ToString());
		StandIn.Step(3);
		Assert.False(UIMgr.IsOpen("UIBragLevel"));
		Assert.True(UIMgr.IsOpen("UILevelSelect"));
	}

	[Fact]
	public void LevelSelectListsFriendsHighScoresAndTheMapShowsWhereFriendsAre()
	{
		Boot();
		// Level 3 scores are 500 from 100002, 900 from 100003, 300 from 100004 and 700 from
		// 100001; the list expects 900, 700, 500, so the 300 is not shown, and 100002's level 2
		// appears on the map.
		As("100002", () => { FlightHelper.SendHighScore(3, 500); FlightHelper.SendLevelReached(2); });
		As("100003", () => FlightHelper.SendHighScore(3, 900));
		As("100004", () => FlightHelper.SendHighScore(3, 300));
		As("100001", () => FlightHelper.SendHighScore(3, 700));
		FlightSDK.Logout();
		PlayerData.levelProgress.Current = 3;

		UIMgr.Open("UILevelSelect").GetComponent<UILevelSelect>().OnButtonFacebook();
		StandIn.Step(3);
		Assert.Equal(new[] { "Jo", "Alex", "Sam" }, Texts("UILevelSelect", "textName"));
		Assert.Equal(new[] { "900", "700", "500" }, Texts("UILevelSelect", "textScore"));
		Assert.Contains(FlightHelper.levelReached, r => r.fbId == "100002" && r.level == 2);
		Assert.True(Object.FindObjectOfType<GSMap>().FriendMarkersUpdated);
		Assert.NotNull(GameObject.Find("FriendMarker"));
	}

	[Fact]
	public void FriendMatchPicksAFriendThenShowsTheMatchAndAGiftIdea()
	{
		Boot();
		PressOK();   // the map's tutorial dialogue
		// Friend 100003 shares the Leo sign; before any friend is picked, matching shows the
		// NoFriend message.
		As("100003", () => FlightHelper.SendSign("Leo", true));
		FBHelper.Login();
		StandIn.Step();
		PressOK();
		PlayerData.SetSign("Aries");
		UIFriendMatch match = UIMgr.Open("UIFriendMatch").GetComponent<UIFriendMatch>();
		StandIn.Step(2);

		match.OnButtonMatch();
		StandIn.Step();
		Assert.Equal(I2LocUtil.Get("FriendMatch/NoFriend"), Texts("UIMsgBoxOK", "textMessage")[0]);
		PressOK();

		// The select screen lists one friend; picking it closes the select and shows both names
		// with Aries and Leo.
		match.OnButtonSelectFriend();
		StandIn.Step(2);
		UIFriendItem[] items = GameObject.Find("UIFriendSelect").GetComponentsInChildren<UIFriendItem>();
		Assert.Single(items);
		items[0].OnSelect();
		StandIn.Step(2);
		Assert.False(UIMgr.IsOpen("UIFriendSelect"));
		Assert.Equal(new[] { "Alex", "Jo" }, Texts("UIFriendMatch", "TextName"));
		Assert.Equal(new[] { "Aries", "Leo" }, Texts("UIFriendMatch", "TextSign"));

		match.OnButtonMatch();
		StandIn.Step(2);
		// Only the first two sign texts of the result screen are compared.
		Assert.Equal(new[] { "Aries", "Leo" }, Texts("UIFriendMatchResult", "TextSign").Take(2));
		Assert.StartsWith("Aries and Leo", Texts("UIFriendMatchResult", "TextResult")[0]);
		Find<UIFriendMatchResult>("UIFriendMatchResult").OnButtonShare(true);
		UIMgr.Close("UIFriendMatchResult");
		StandIn.Step(2);

		match.OnButtonGiftIdea();
		StandIn.Step(2);
		Assert.Equal(I2LocUtil.Get("Event/GiftIdeaLeo"), Texts("UIGiftIdea", "TextResult")[0]);
		match.OnButtonInvite();
	}

	[Fact]
	public void HighScoresKeepEachPlayersBestHighestFirstTiesInArrivalOrder()
	{
		// hs-a's later 200 is below its 300 and is dropped; hs-b and hs-c tie at 500 and keep the
		// order they were added.
		FlightHelper.AddToHighScores("hs-a", 300, 40);
		FlightHelper.AddToHighScores("hs-b", 500, 40);
		FlightHelper.AddToHighScores("hs-a", 200, 40);
		FlightHelper.AddToHighScores("hs-c", 500, 40);
		FlightHelper.AddToHighScores("hs-d", 900, 39);
		// Only hs- ids are kept, so other level-40 scores in the shared list don't change the
		// order checked.
		var scores = FlightHelper.GetHighScores(40).Where(h => h.fbId.StartsWith("hs-")).ToList();
		// hs-d has no score for level 40 and is left out.
		Assert.Equal(new[] { "hs-b", "hs-c", "hs-a" }, scores.Select(h => h.fbId));
		Assert.Equal(new[] { 500, 500, 300 }, scores.Select(h => h.score));
	}

	[Theory]
	[InlineData("Aries", "Leo", "Aries and Leo are both fire signs")]
	[InlineData("Leo", "Aries", "Aries and Leo are both fire signs")]
	[InlineData("Pisces", "Pisces", "Two of a kind")]
	[InlineData("Cancer", "Libra", "Cancer and Libra see the world differently")]
	public void MatchResultIsTheTermOfThePairInEitherOrder(string userSign, string friendSign, string result)
	{
		Boot();
		PlayerData.SetSign(userSign);
		// The friend is set directly on the static FriendUser, its sign in customData, before the
		// result screen opens.
		UIFriendMatch.FriendUser = new FBHelper.User { userId = "100002", name = "Sam Carter", firstName = "Sam" };
		UIFriendMatch.FriendUser.customData["sign"] = friendSign;
		UIMgr.Open("UIFriendMatchResult");
		StandIn.Step(2);
		Assert.StartsWith(result, Texts("UIFriendMatchResult", "TextResult")[0]);
	}

	[Fact]
	public void APlayerWithoutASignOpensTheFriendMatchFromTheMap()
	{
		Boot();
		PressOK();   // the map's tutorial dialogue
		Object.FindObjectOfType<UIMap>().OnFriendMatchBtn();
		StandIn.Step(2);
		Assert.Equal(new[] { "", "" }, Texts("UIFriendMatch", "TextSign"));
		Assert.False(GameObject.Find("UIFriendMatch").transform.Find("Friend/ImagePhoto").gameObject.activeSelf);   // the end of its Start
	}

	[Fact]
	public void LoggedOutTheMatchAsksToLogInAndWithoutFlightItSaysSo()
	{
		Boot();
		UIFriendMatch match = UIMgr.Open("UIFriendMatch").GetComponent<UIFriendMatch>();
		StandIn.Step(2);
		// Logged out, selecting a friend asks to log in instead of opening the select; Yes logs in
		// to Facebook and makes Flight ready, and the loop presses OK until no message box is
		// left.
		match.OnButtonSelectFriend();
		StandIn.Step();
		Assert.False(UIMgr.IsOpen("UIFriendSelect"));
		Assert.Equal(I2LocUtil.Get("FriendMatch/NotLoggedIn"), Texts("UIMsgBoxYesNo", "textMessage")[0]);
		Find<UIMsgBoxYesNo>("UIMsgBoxYesNo").OnButtonYes();
		StandIn.Step();
		Assert.True(FBHelper.IsLoggedIn);
		Assert.True(FlightSDK.IsReady);
		while (GameObject.Find("UIMsgBoxOK") != null) PressOK();

		// With Flight logged out and the first Facebook friend picked, the gift idea shows the
		// NoFlight message and UIGiftIdea stays closed.
		FlightSDK.Logout();
		UIFriendMatch.FriendUser = FBHelper.friends[0];
		match.OnButtonGiftIdea();
		StandIn.Step();
		Assert.False(UIMgr.IsOpen("UIGiftIdea"));
		Assert.Equal(I2LocUtil.Get("FriendMatch/NoFlight"), Texts("UIMsgBoxOK", "textMessage")[0]);
	}
}
