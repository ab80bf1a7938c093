/*
 * Exercises the cheat screen's handlers against PlayerData: adding coins, gems and lives, setting
 * zone stars around a gate, resetting to a fresh player, saving on pause, listing stats with
 * buttons that open screens, and replaying a finished tutorial. OpenCheat loads PlayerData and
 * opens UICheat directly with no scene boot; the other tests boot from Title for 60 frames first.
 */
using Torrobex.Game;
using UnityEngine;
using Xunit;

public class CheatTests : World
{
	static UICheat OpenCheat()
	{
		PlayerData.Load();
		return UIMgr.Open("UICheat").GetComponent<UICheat>();
	}

	[Fact]
	public void HandlersChangeThePlayerDataAndResetStartsAFreshPlayer()
	{
		UICheat cheat = OpenCheat();
		PlayerData.inventory.Set("COIN", 0);
		PlayerData.inventory.Set("GEM", 0);
		PlayerData.SetLife(1);
		cheat.OnAddCoin(100);
		cheat.OnAddGem(20);
		cheat.OnAddLife(2);
		// Coins and gems were zeroed and life set to 1 first, so the results are exactly 100, 20
		// and 1 plus 2.
		Assert.Equal((100, 20, 3), (PlayerData.inventory.Get("COIN"), PlayerData.inventory.Get("GEM"), PlayerData.GetLife()));
		// With a gate at level 4 in Zone1 and current level 0, five zone stars move the current
		// level to 4 and leave level 2 with three stars.
		PlayerData.GateAdd("Zone1", 4);
		cheat.OnSetCurrentZoneStars(5);
		Assert.Equal((4, 3), (PlayerData.levelProgress.Current, PlayerData.GetLevelStar(2)));

		cheat.OnResetData();
		Assert.Equal((0, 0), (PlayerData.levelProgress.Current, PlayerData.inventory.Get("GEM")));
		// The serialized form is checked too: the levelProgress dictionary from ToDictionary must
		// also hold current 0.
		Assert.Equal(0, ((PlayerData.ToDictionary()["levelProgress"]) as System.Collections.IDictionary)["current"]);
	}

	[Fact]
	public void ACheatChangeOnTheMapIsSavedWhenTheAppPauses()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
		Object.FindObjectOfType<UIMap>().GetComponent<UIHelper>().OpenUI("UICheat");
		Object.FindObjectOfType<UICheat>().OnAddGem(7);
		// The count is read after the cheat; zeroing it in memory and loading again brings it back
		// only if the pause wrote the save.
		int gems = PlayerData.inventory.Get("GEM");
		StandIn.SetPaused(true);
		PlayerData.inventory.Set("GEM", 0);
		PlayerData.Load();
		Assert.Equal(gems, PlayerData.inventory.Get("GEM"));
	}

	[Fact]
	public void StatsAreListedAndAnOpenButtonOfTheListOpensItsScreen()
	{
		UICheat cheat = OpenCheat();
		StandIn.Step();
		// The stat's label and value are separated by four tab characters.
		Assert.Contains(cheat.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text == "levelCurrent:\t\t\t\t0");
		// Each open button is found by the object name OpenUI followed by the screen's name.
		GameObject button = GameObject.Find("OpenUIUIDailyReward");
		Assert.Equal("Open UIDailyReward", button.GetComponentInChildren<UnityEngine.UI.Text>().text);
		button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.True(UIMgr.IsOpen("UIDailyReward"));
	}

	// A done tutorial's button shows its dialogue again; the OK ends it.
	[Fact]
	public void ATutorialButtonShowsItsDialogueEvenWhenDone()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
		Object.FindObjectOfType<UIMsgBoxOK>().OnButtonOK();
		// The boot's first OK finishes this tutorial, so the button below replays it: the cheat
		// screen closes and the dialogue box is on top with the tutorial current until its OK ends
		// it.
		Assert.True(PlayerData.IsTutorialDone("Horoscope Dialogue"));
		UIMgr.Open("UICheat");
		StandIn.Step();
		GameObject.Find("Tutorial Horoscope Dialogue").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.False(UIMgr.IsOpen("UICheat"));
		Assert.True(UIMgr.IsTopLayerUI("UIMsgBoxOK"));
		Assert.Equal("Horoscope Dialogue", TutorialMgr.Instance.CurrentTutorial.name);
		Object.FindObjectOfType<UIMsgBoxOK>().OnButtonOK();
		Assert.Null(TutorialMgr.Instance.CurrentTutorial);
	}

	[Fact]
	public void ZoneStarsWithNoGateAheadLeaveTheCurrentLevel()
	{
		UICheat cheat = OpenCheat();
		// Past every gate (gates outlive a reset).
		PlayerData.levelProgress.Current = 50;
		cheat.OnSetCurrentZoneStars(3);
		Assert.Equal(50, PlayerData.levelProgress.Current);
	}
}
