/*
 * Tests of the horoscope feature, driven frame by frame through StandIn on a World. They cover
 * picking a sign and the signUpdate event it sends, the birth-date screen and its date-to-sign
 * ranges, and the downloaded texts shown by sign, type and day. They also cover a retry after a
 * failed download, sharing a horoscope card, and reading a horoscope quest from the map's quest
 * list. A test that needs the game runs Boot, which writes a JSON bundle keyed
 * "yyyy-MM-dd/Sign/Type" before the Title scene starts its download. Sign, quest and screen are
 * then chosen through OpenHoroscope.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Flight;
using Newtonsoft.Json;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class HoroscopeTests : World
{
	/// <summary>
	/// Formats with the invariant culture so that the keys built from it look the same on any
	/// machine; Day(-1) is yesterday's date and Day(0) is today's.
	/// </summary>
	static string Day(int offset)
	{
		return DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The file lies under the download root that Boot sets, in the folder named by
	/// Util.GetPlatformName and under the name Horoscope.GetABFile returns.
	/// </summary>
	string BundleFile { get { return Path.Combine(dataDir, "horoscope", Util.GetPlatformName(), Horoscope.GetABFile()); } }

	/// <summary>
	/// The folder is created first because File.WriteAllText throws when it is missing; a bundle
	/// already there is overwritten.
	/// </summary>
	void WriteBundle(Dictionary<string, string> texts)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(BundleFile));
		File.WriteAllText(BundleFile, JsonConvert.SerializeObject(texts));
	}

	// The config's download root points at the test's folder (texts null: nothing there yet); the Title boot
	// loads the player and downloads the horoscope, then the map comes.
	void Boot(Dictionary<string, string> texts)
	{
		// With null no bundle is written, so the boot's download finds nothing and HoroscopeLoader
		// records an Error; the retry test relies on this.
		if (texts != null)
			WriteBundle(texts);
		HoroscopeConfig.Instance.urlRoot = Path.Combine(dataDir, "horoscope") + "/";
		UITitle.IsDone = false;
		FlightSDK.Init(false);
		StandIn.LoadScene("Title");
		StandIn.Step(12);
	}

	// The screen a horoscope quest reward opens (as GSBubbleShoot does), for the player's sign.
	UIHoroscope OpenHoroscope(string sign, string rewardType)
	{
		// The screen reads the player's sign, so it is set before opening. The quest is the first
		// one with that rewardType, and its screen name joins UIHoroscope with GetType's result:
		// "money" opens UIHoroscopeMoney, as the last test closes it.
		PlayerData.SetSign(sign);
		Quest quest = QuestMgr.list.Find(q => q.rewardType == rewardType);
		UIMgr.Open("UIHoroscope" + UIHoroscope.GetType(rewardType), new Dictionary<string, object> { { "quest", quest } });
		StandIn.Step(2);
		return Object.FindObjectOfType<UIHoroscope>();
	}

	static Text Child(Component ui, string name)
	{
		// Finds a direct child by its name; a missing child makes this throw before any assertion
		// runs.
		return ui.transform.Find(name).GetComponent<Text>();
	}

	[Fact]
	public void AfterTheSettingsResetAPickedSignReachesTheBackend()
	{
		Boot(null);
		Object.FindObjectOfType<UIMap>().GetComponent<UIHelper>().OpenUI("UISettings");
		Object.FindObjectOfType<UISettings>().OnResetData();
		// Confirming the reset and stepping 12 frames boots again from the Title, so the sign
		// chooser opens on fresh player data.
		Object.FindObjectOfType<UIMsgBoxYesNo>().OnButtonYes();
		StandIn.Step(12);
		UIMgr.Open("UISignChooser");
		StandIn.Step(2);
		Object.FindObjectOfType<UISignChooser>().OnPickSign("Virgo");

		List<object> sent = null;
		FlightSDK.Event.Query("signUpdate", true, true, "", (r, list) => sent = list);
		// Assert.Single requires exactly one signUpdate event; each entry is a dictionary whose
		// "data" dictionary holds the sign under "value".
		Assert.Equal("Virgo", ((IDictionary<string, object>)((IDictionary<string, object>)Assert.Single(sent))["data"])["value"]);
	}

	[Fact]
	public void PickingASignSavesAndSendsIt()
	{
		Boot(null);
		FlightSDK.LoginAnon(null);
		UIMgr.Open("UISignChooser");
		StandIn.Step(2);

		Object.FindObjectOfType<UISignChooser>().OnPickSign("Virgo");
		StandIn.Step();

		Assert.False(UIMgr.IsOpen("UISignChooser"));
		// Reloading from the save makes the next assertion check the stored sign and not only the
		// value in memory.
		PlayerData.Load();
		Assert.Equal(Horoscope.Sign.Virgo, PlayerData.GetSign());
		List<object> sent = null;
		FlightSDK.Event.Query("signUpdate", true, true, "", (r, list) => sent = list);
		Assert.Equal("Virgo", ((IDictionary<string, object>)((IDictionary<string, object>)sent[0])["data"])["value"]);
	}

	[Fact]
	public void ABirthDateGivesItsSign()
	{
		Boot(null);
		UIMgr.Open("UIDateEntry");
		StandIn.Step(2);
		UIDateEntry ui = Object.FindObjectOfType<UIDateEntry>();

		// From January 1st back to August, then back from the 1st to the month's last day.
		for (int i = 0; i < 5; i++)
			ui.OnMonthDown();
		ui.OnDayDown();
		Assert.Equal("8/31", Child(ui, "textMonth").text + "/" + Child(ui, "textDay").text);
		ui.OnNext();

		// August 31 lies in Virgo's range, August 23 to September 22.
		Assert.Equal(Horoscope.Sign.Virgo, PlayerData.GetSign());
	}

	[Theory]
	[InlineData(1, 1, Horoscope.Sign.Capricorn)]
	[InlineData(1, 19, Horoscope.Sign.Capricorn)]
	[InlineData(1, 20, Horoscope.Sign.Aquarius)]
	[InlineData(2, 18, Horoscope.Sign.Aquarius)]
	[InlineData(2, 19, Horoscope.Sign.Pisces)]
	[InlineData(3, 20, Horoscope.Sign.Pisces)]
	[InlineData(3, 21, Horoscope.Sign.Aries)]
	[InlineData(4, 19, Horoscope.Sign.Aries)]
	[InlineData(4, 20, Horoscope.Sign.Taurus)]
	[InlineData(5, 20, Horoscope.Sign.Taurus)]
	[InlineData(5, 21, Horoscope.Sign.Gemini)]
	[InlineData(6, 20, Horoscope.Sign.Gemini)]
	[InlineData(6, 21, Horoscope.Sign.Cancer)]
	[InlineData(7, 22, Horoscope.Sign.Cancer)]
	[InlineData(7, 23, Horoscope.Sign.Leo)]
	[InlineData(8, 22, Horoscope.Sign.Leo)]
	[InlineData(8, 23, Horoscope.Sign.Virgo)]
	[InlineData(9, 22, Horoscope.Sign.Virgo)]
	[InlineData(9, 23, Horoscope.Sign.Libra)]
	[InlineData(10, 22, Horoscope.Sign.Libra)]
	[InlineData(10, 23, Horoscope.Sign.Scorpio)]
	[InlineData(11, 21, Horoscope.Sign.Scorpio)]
	[InlineData(11, 22, Horoscope.Sign.Sagittarius)]
	[InlineData(12, 21, Horoscope.Sign.Sagittarius)]
	[InlineData(12, 22, Horoscope.Sign.Capricorn)]
	[InlineData(12, 31, Horoscope.Sign.Capricorn)]
	public void EveryDateGivesTheSignOfItsRange(int month, int day, Horoscope.Sign sign)
	{
		// Each sign is checked at the first and last day of its range; Capricorn spans the new
		// year, from December 22 to January 19.
		Assert.Equal(sign, Horoscope.GetSign(month, day));
	}

	[Fact]
	public void AnImpossibleDayIsClampedToTheMonth()
	{
		Boot(null);
		UIMgr.Open("UIDateEntry");
		StandIn.Step(2);
		UIDateEntry ui = Object.FindObjectOfType<UIDateEntry>();

		// One day down from January 1 gives January 31; moving to February clamps the day to 29.
		ui.OnDayDown();
		ui.OnMonthUp();
		Assert.Equal("2/29", Child(ui, "textMonth").text + "/" + Child(ui, "textDay").text);
		// February 29 lies in Pisces' range, February 19 to March 20.
		Assert.Equal("Pisces", Child(ui, "textSign").text);
		ui.OnMonthUp();
		ui.OnMonthUp();
		// The clamped 29 is kept through March into April; two day-ups from 4/29 then give 30, and
		// after that the day wraps to 1.
		Assert.Equal("4/29", Child(ui, "textMonth").text + "/" + Child(ui, "textDay").text);
		ui.OnDayUp();
		ui.OnDayUp();
		Assert.Equal("1", Child(ui, "textDay").text);
	}

	[Theory]
	[InlineData("daily", "Daily")]
	[InlineData("love", "Love")]
	[InlineData("money", "Money")]
	[InlineData("numbers", "Numbers")]
	public void AnUnlockedHoroscopeShowsTodaysText(string rewardType, string type)
	{
		// The Aries entry shares the date and type, so showing "7,14,21" proves the text was
		// picked by the player's sign.
		Boot(new Dictionary<string, string> {
			{ Day(0) + "/Leo/" + type, "7,14,21" },
			{ Day(0) + "/Aries/" + type, "Not Leo's." },
		});

		UIHoroscope ui = OpenHoroscope("Leo", rewardType);

		Assert.Equal("7,14,21", Child(ui, "textHoroscope").text);
		Assert.False(ui.transform.Find("notAvailable").gameObject.activeSelf);
	}

	[Fact]
	public void ADayTheDownloadLacksIsNotAvailable()
	{
		// Today is missing while the days around it are present. This is no download Error, yet
		// the text is hidden and notAvailable is shown.
		Boot(new Dictionary<string, string> {
			{ Day(-1) + "/Leo/Daily", "Yesterday's text." },
			{ Day(1) + "/Leo/Daily", "Tomorrow's text." },
		});

		UIHoroscope ui = OpenHoroscope("Leo", "daily");

		Assert.Null(HoroscopeLoader.Instance.Error);
		Assert.False(Child(ui, "textHoroscope").gameObject.activeSelf);
		Assert.True(ui.transform.Find("notAvailable").gameObject.activeSelf);
	}

	[Fact]
	public void RetryAfterAFailedDownloadDownloadsOnceAgain()
	{
		Boot(null);
		UIHoroscope ui = OpenHoroscope("Leo", "daily");
		// With no bundle at boot the download failed, and the version read next is the one before
		// the retry.
		Assert.NotNull(HoroscopeLoader.Instance.Error);
		int version = Horoscope.GetABVersion();

		WriteBundle(new Dictionary<string, string> { { Day(0) + "/Leo/Daily", "Back online." } });
		// Two presses, but the version must rise by exactly one, so the second press must not
		// start a further download.
		ui.OnButtonRetry();
		ui.OnButtonRetry();
		StandIn.Step(5);

		Assert.Equal("Back online.", Child(ui, "textHoroscope").text);
		Assert.Equal(version + 1, Horoscope.GetABVersion());
		Assert.Null(HoroscopeLoader.Instance.Error);
	}

	[Fact]
	public void SharingHandsTheCardToTheShareSheet()
	{
		Boot(new Dictionary<string, string> { { Day(0) + "/Leo/Numbers", "3,8,15" } });
		OpenHoroscope("Leo", "numbers").OnButtonShare();
		StandIn.Step(2);
		UIHoroscopePreview preview = Object.FindObjectOfType<UIHoroscopePreview>();
		// Console output is captured to read the share calls' log lines; the finally restores it
		// even when a call throws, so later tests still write to stdout.
		StringWriter log = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(log);
		try {
			preview.OnButtonShare(false);
			FBHelper.Login();
			preview.OnButtonFacebook();
		} finally {
			Console.SetOut(stdout);
		}

		// Beyond the log lines, the quest whose event is HoroscopeShare must be complete after
		// sharing.
		Assert.Contains("Share (native) subject 'Generic/ShareSubject' message 'Generic/ShareMessage' image 1024x1024: done", log.ToString());
		Assert.Contains("Share (Facebook)", log.ToString());
		Assert.True(QuestMgr.list.Find(q => q.evt == QuestEvent.HoroscopeShare).IsComplete());
	}

	// The map's quest badge counts unseen quests; a Money horoscope earned by a friend match on the map is read
	// from the quest list, and then no longer counted.
	[Fact]
	public void AHoroscopeEarnedOnTheMapIsReadFromTheQuestList()
	{
		Boot(new Dictionary<string, string> { { Day(0) + "/Leo/Money", "Save a little today." } });
		Object.FindObjectOfType<UIMsgBoxOK>().OnButtonOK();   // the map's tutorial dialogue
		UIHelper map = GameObject.Find("UIMap").GetComponent<UIHelper>();
		Text badge = GameObject.Find("UIMap").transform.Find("newQuestGroup/textCount").GetComponent<Text>();
		FlightSDK.LoginWithFB("100003", null, null);
		// The player is logged in with Facebook as a friend whose sign is Aries; the dialogue
		// after the login is dismissed, then the player's own sign is set to Leo for the match.
		FlightHelper.SendSign("Aries", true);
		FBHelper.Login();
		StandIn.Step();
		Object.FindObjectOfType<UIMsgBoxOK>().OnButtonOK();
		PlayerData.SetSign("Leo");
		Object.FindObjectOfType<UIMap>().OnFriendMatchBtn();
		StandIn.Step(2);
		UIFriendMatch match = Object.FindObjectOfType<UIFriendMatch>();
		match.OnButtonSelectFriend();
		StandIn.Step(2);
		Object.FindObjectOfType<UIFriendItem>().OnSelect();
		StandIn.Step(2);
		match.OnButtonMatch();
		StandIn.Step(2);
		GameObject.Find("UIFriendMatchResult").GetComponent<UIHelper>().OnButtonClose();
		match.GetComponent<UIHelper>().OnButtonClose();
		StandIn.Step(2);
		// The badge counts four unseen quests once the match screens are closed.
		Assert.Equal("4", badge.text);

		map.OpenUI("UIQuestList");
		StandIn.Step(2);
		UIQuestItem[] items = GameObject.Find("UIQuestList").GetComponentsInChildren<UIQuestItem>();
		// Progress texts follow the quest list's order; the third, at 1/1, is the Money horoscope
		// earned by the match.
		Assert.Equal(new[] { "0/3", "0/2", "1/1", "0/1" }, Array.ConvertAll(items, i => Child(i, "textProgress").text));
		items[2].OnSelect();
		StandIn.Step(2);
		Assert.Equal("Save a little today.", Child(Object.FindObjectOfType<UIHoroscope>(), "textHoroscope").text);

		GameObject.Find("UIHoroscopeMoney").GetComponent<UIHelper>().OnButtonClose();
		StandIn.Step(2);
		// Once read and closed, that quest leaves the list, and the badge drops from 4 to 3.
		Assert.Equal(3, GameObject.Find("UIQuestList").GetComponentsInChildren<UIQuestItem>().Length);
		GameObject.Find("UIQuestList").GetComponent<UIHelper>().OnButtonClose();
		StandIn.Step();
		Assert.Equal("3", badge.text);
	}
}
