using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;
using Xunit;

public class MapTests : World
{
	// The start as the program makes it: Title, the loader, then the map and its start sequence.
	void StartToMap()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
	}

	// The map's first visit shows the tutorial dialogue; its OK lets the start sequence go on.
	static void DismissTutorial()
	{
		Object.FindObjectOfType<UIMsgBoxOK>().OnButtonOK();
		StandIn.Step(60);
	}

	static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
	}

	// A map button with no handler in UIMap: the map screen's UIHelper opens the screen it names.
	static T OpenFromMap<T>(string uiName) where T : Component
	{
		Object.FindObjectOfType<UIMap>().GetComponent<UIHelper>().OpenUI(uiName);
		return GameObject.Find(uiName).GetComponent<T>();
	}

	[Fact]
	public void StartReachesTheMapAndALevelClickOpensLevelSelect()
	{
		StartToMap();
		DismissTutorial();
		Assert.True(UIMgr.IsTopLayerUI("UIIAPOffer"));   // the offer the analytics service sent
		Object.FindObjectOfType<UIIAPOffer>().OnButtonClose();
		StandIn.Step();
		Assert.True(UIMgr.IsTopLayerUI("UIMap"));
		List<MapChunk> chunks = GSMap.Instance.GetChunks();
		Assert.Equal(new[] { "Zone1", "Zone2", "MapEnd" }, chunks.Select(c => c.name));
		Assert.Equal(LevelsConfig.GetLevelCount(), chunks.Sum(c => c.NodeCount));
		Assert.Same(chunks[0], GSMap.Instance.GetChunkCurrent());

		MapButton button = chunks[0].GetNode(0).GetComponentInChildren<MapButton>();
		Assert.Equal("1", button.GetComponentInChildren<Text>().text);
		SwrveHelper.Instance.events.Clear();
		button.OnClick();
		Assert.True(UIMgr.IsOpen("UILevelSelect"));
		Assert.Contains(SwrveHelper.Instance.events, e => e.name == "Tutorial.Loadout.1");
	}

	// Screens of the map's buttons (README), each left by the close button of its UIHelper.
	[Theory]
	[InlineData("UISettings")]
	[InlineData("UIInbox")]
	[InlineData("UIBuyLives")]
	[InlineData("UICheat")]
	public void AMapButtonOpensItsScreenAndItsCloseButtonLeavesIt(string uiName)
	{
		StartToMap();
		DismissTutorial();
		UIHelper screen = OpenFromMap<UIHelper>(uiName);
		Assert.True(UIMgr.IsTopLayerUI(uiName));
		StandIn.Step();
		screen.OnButtonClose();
		Assert.False(UIMgr.IsOpen(uiName));
	}

	// The chest comes with the level the config names: the map's reward button opens it.
	[Fact]
	public void TimedChestGivesOnePrizeForAnAdThenShowsTheTimeLeft()
	{
		PlayerData.Load();
		for (int i = 0; i < GlobalConfig.Instance.timedRewardLevel; i++) PlayerData.SetLevelStar(i, 1);
		PlayerData.Save();
		StartToMap();
		DismissTutorial();
		UIMap map = Object.FindObjectOfType<UIMap>();
		Assert.True(Field<Button>(map, "rewardButton").gameObject.activeSelf);
		map.OnRewardBtn();
		StandIn.Step();
		UITimedReward chest = Object.FindObjectOfType<UITimedReward>();
		GameObject ad = Field<GameObject>(chest, "buttonAd");
		Assert.True(ad.activeSelf);
		Assert.Equal("", Field<Text>(chest, "textTimeLeft").text);

		chest.OnButtonAd();
		StandIn.Step(2);
		UIMysteryBoxFound box = Object.FindObjectOfType<UIMysteryBoxFound>();
		Assert.Single(Field<List<BoxPrizeResult>>(box, "prizes"));
		Assert.Equal(0, PlayerData.boxesLifetime.Get());   // only a fallen box counts
		box.OnButtonOK();
		StandIn.Step(30);
		Assert.False(ad.activeSelf);
		Assert.NotEqual("", Field<Text>(chest, "textTimeLeft").text);
		chest.OnButtonAd();
		StandIn.Step(2);
		Assert.False(UIMgr.IsOpen("UIMysteryBoxFound"));
	}

	[Theory]
	[InlineData(2, false)]
	[InlineData(4, true)]
	public void ZoneGateOpensOnlyWithTheStarsItAsks(int stars, bool opens)
	{
		StartToMap();
		PlayerData.SetLevelStar(0, stars / 2);
		PlayerData.SetLevelStar(1, stars / 2);
		MapChunk zone = GSMap.Instance.GetChunks()[0];
		GSMap.Instance.RefreshLevels(false);
		int gems = PlayerData.inventory.Get("GEM");

		UIMapZoneGate gate = UIMgr.Open("UIMapZoneGate", new Dictionary<string, object> { { "chunk", zone }, { "chunkNext", null } }).GetComponent<UIMapZoneGate>();
		Assert.Equal(opens, Field<Button>(gate, "buttonAccept").gameObject.activeSelf);
		if (opens)
		{
			gate.OnButtonAccept();
			Assert.Equal(gems + 10, PlayerData.inventory.Get("GEM"));
			Assert.True(PlayerData.inventory.Get("Zone1") > 0);
			Assert.True(((UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser).achievements.ContainsKey("ach_clear_aries"));
		}
		else
		{
			gate.GetComponent<UIHelper>().OnButtonClose();
		}
		Assert.False(UIMgr.IsOpen("UIMapZoneGate"));
	}

	// Level 2, the last of Zone1, won from the map: its stars fly to the zone counter and the gate opens by
	// itself, short of stars with Close only; with enough, Accept unlocks the fog and the marker walks into
	// Zone2, the map taking input again.
	[Theory]
	[InlineData(0, false)]
	[InlineData(3, true)]
	public void WinningAZonesLastLevelOpensItsGateAndAcceptWalksIntoTheNextZone(int starsBefore, bool unlocks)
	{
		StartToMap();
		DismissTutorial();
		PlayerData.SetLevelStar(0, starsBefore);
		PlayerData.levelProgress.Current = 1;
		UIMgr.Open("UILevelSelect").GetComponent<UILevelSelect>().OnPlay();
		StandIn.Step(90);
		GSBubbleShoot.Instance.CheatWin();
		for (int i = 0; i < 300 && !UIMgr.IsOpen("UIResultsWin"); i++) StandIn.Step();
		Object.FindObjectOfType<UIResultsWin>().OnContinue();
		StandIn.Step(150);
		Assert.Equal(0, PlayerData.levelNewStars);
		UIMapZoneGate gate = Object.FindObjectOfType<UIMapZoneGate>();
		Assert.Equal(unlocks, Field<Button>(gate, "buttonAccept").gameObject.activeSelf);
		if (!unlocks)
			return;

		gate.OnButtonAccept();
		StandIn.Step(300);
		Assert.Equal(2, PlayerData.levelProgress.Current);
		Assert.Same(GSMap.Instance.GetChunks()[1].transform, Field<RectTransform>(GSMap.Instance, "mapMarker").parent);
		Assert.True(Object.FindObjectOfType<UIMap>().GetComponent<CanvasGroup>().interactable);
		Assert.True(Field<CanvasGroup>(GSMap.Instance, "mapCanvasGroup").blocksRaycasts);
		Assert.True(UIMgr.IsOpen("UILevelSelect"));
	}

	[Fact]
	public void SettingsKeepAudioAndResetAsksFirst()
	{
		StartToMap();
		UISettings settings = OpenFromMap<UISettings>("UISettings");
		settings.OnMusicChanged(false);
		settings.OnSFXChanged(true);
		Assert.True(Field<AudioSource>(AudioMgrSGX.Instance, "bgmSource").mute);
		Assert.Equal(0, PlayerPrefs.GetInt("BGM", 1));
		Assert.Equal(1, PlayerPrefs.GetInt("SFX", 0));

		PlayerData.SetLevelStar(0, 3);
		settings.OnResetData();
		Assert.Equal(3, PlayerData.GetLevelStar(0));
		Object.FindObjectOfType<UIMsgBoxYesNo>().OnButtonYes();
		Assert.Equal(0, PlayerData.GetLevelStar(0));
		StandIn.Step();
		Assert.NotNull(Object.FindObjectOfType<UITitle>());
		Assert.False(Field<AudioSource>(AudioMgrSGX.Instance, "bgmSource").mute);
	}

	[Fact]
	public void SettingsQuitAsksFirstThenSavesAndQuits()
	{
		StartToMap();
		string file = Path.Combine(Application.persistentDataPath, "player.sav");
		File.Delete(file);
		OpenFromMap<UISettings>("UISettings").OnButtonQuit();
		Assert.False(StandIn.QuitRequested);
		Object.FindObjectOfType<UIMsgBoxYesNo>().OnButtonYes();
		Assert.True(File.Exists(file));
		Assert.True(StandIn.QuitRequested);
	}

	[Fact]
	public void SettingsContactAndRateOpenTheLinksOfLinksSwrve()
	{
		UISettings settings = UIMgr.Open("UISettings").GetComponent<UISettings>();
		StandIn.Step();
		StringWriter log = new StringWriter();
		TextWriter stdout = System.Console.Out;
		System.Console.SetOut(log);
		try {
			settings.OnButtonContactUs();
			settings.OnButtonRateUs();
		} finally {
			System.Console.SetOut(stdout);
		}
		Assert.Contains("Application.OpenURL mailto:contact@support.example", log.ToString());
		Assert.Contains("Application.OpenURL market://details?id=YOUR_PACKAGE_ID", log.ToString());
	}

	[Fact]
	public void SettingsLoginButtonsSwitchTheirLabels()
	{
		StartToMap();
		FBHelper.Logout();
		Assert.True(Social.localUser.authenticated);   // the map logs in on its own
		UISettings settings = OpenFromMap<UISettings>("UISettings");
		StandIn.Step();
		Text fb = Field<Text>(settings, "textFB");
		Text social = Field<Text>(settings, "textSocial");
		Assert.Equal("Log in", fb.text);
		Assert.Equal("Log out", social.text);

		settings.OnButtonFB();
		Assert.Equal("Log out", fb.text);
		Assert.True(UIMgr.IsOpen("UIMsgBoxOK"));
		settings.OnButtonSocial();
		Assert.False(Social.localUser.authenticated);
		Assert.Equal("Log in", social.text);
		settings.OnButtonTrophies();   // signed out: trophies sign in first
		Assert.True(Social.localUser.authenticated);
	}

	[Fact]
	public void HowToPlayStaysWithinItsPages()
	{
		UIHowToPlay howTo = UIMgr.Open("UIHowToPlay").GetComponent<UIHowToPlay>();
		StandIn.Step();
		howTo.OnBtnPrev();
		Assert.Equal(0, Field<int>(howTo, "index"));
		howTo.OnBtnNext();
		howTo.OnBtnNext();
		howTo.OnBtnNext();
		Assert.Equal(2, Field<int>(howTo, "index"));
	}

	// The handlers on the game's static events that the map's objects hook.
	static List<System.Delegate> StaticHandlers()
	{
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static;
		return new[] { PlayerData.onChanged, EventMgr.OnEvent, (System.Delegate)typeof(MessageMgr).GetField("onMessagesUpdate", flags).GetValue(null),
			(System.Delegate)typeof(FlightHelper).GetField("onLevelReachedUpdate", flags).GetValue(null) }
			.Where(d => d != null).SelectMany(d => d.GetInvocationList()).ToList();
	}

	// A level's Play, its return to the map: the old map's objects keep no handler on the game's static events
	// (those left by earlier tests' worlds aside).
	[Fact]
	public void BackOnTheMapNoHandlerOfTheOldMapIsLeft()
	{
		var earlier = StaticHandlers();
		StartToMap();
		DismissTutorial();
		GSMap.Instance.GetChunks()[0].GetNode(0).GetComponentInChildren<MapButton>().OnClick();
		Object.FindObjectOfType<UILevelSelect>().OnPlay();
		StandIn.Step(60);
		GSBubbleShoot.Instance.ReturnToMap();
		StandIn.Step(60);
		Assert.Equal("Map", StandIn.ActiveScene);

		Assert.All(StaticHandlers().Except(earlier), h => Assert.False(h.Target is Object o && o == null));
	}
}
