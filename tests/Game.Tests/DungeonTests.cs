/*
 * Covers the limited-time dungeon event: entering it from the map, winning its levels, the
 * once-a-day popup, the seven weekday SevenStars levels and their prize tiers, reset on loss,
 * claiming rewards once, and the dates and level inside which the event runs. Most tests go
 * through StartToMapInEvent, which puts the event's dates around now and clears completion and
 * claims before booting to the map. Private fields of screens are read with Field, and PlayAndWin
 * plays a level and returns to the SevenStars scene.
 */
using System;
using System.Linq;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DungeonTests : World, IDisposable
{
	/// <summary>
	/// IsDungeonActive is set back to false too, since entering the dungeon sets it and the next
	/// test would start inside it.
	/// </summary>
	void IDisposable.Dispose()
	{
		UIMgr.CloseAll(null);
		StandIn.Step();
		PlayerData.IsDungeonActive = false;
		Dispose();
	}

	// The event running now for any player, then the start to the map.
	static void StartToMapInEvent()
	{
		DungeonConfig dc = DungeonConfig.Instance;
		// Dates are written in the sortable "s" pattern, from one day before now to six days
		// after, and minLevelReq 0 lets a fresh player in.
		dc.startTime = DateTime.Now.AddDays(-1).ToString("s");
		dc.endTime = DateTime.Now.AddDays(6).ToString("s");
		dc.minLevelReq = 0;
		PlayerData.dungeonCompleted = false;
		PlayerData.dungeonClaimed = 0;
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
		PlayerData.SetLife(PlayerData.GetLifeMax());
	}

	// The map's first visit shows the tutorial dialogue; its OK lets the start sequence go on.
	static void DismissTutorial()
	{
		Screen<UIMsgBoxOK>().OnButtonOK();
		StandIn.Step(60);
	}

	// The map's dungeon button, as pressed once the map is up.
	static void EnterDungeon()
	{
		Screen<UIMap>().OnDungeonBtn();
		StandIn.Step(10);
	}

	static T Screen<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>
	/// A wrong field name makes GetField return null, so the call throws NullReferenceException; a
	/// wrong T throws InvalidCastException.
	/// </summary>
	static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
	}

	// Level select's Play, a win, then frames until the level hands back to the dungeon.
	static void PlayAndWin()
	{
		Screen<UILevelSelect>().OnPlay();
		StandIn.Step(200);
		GSBubbleShoot.Instance.CheatWin();
		// Up to 3000 frames run until SevenStars is the active scene, pressing Continue whenever
		// the win screen is open; 30 more frames follow.
		for (int i = 0; i < 3000 && StandIn.ActiveScene != "SevenStars"; i++) {
			if (UIMgr.IsOpen("UIResultsWin")) Screen<UIResultsWin>().OnContinue();
			StandIn.Step();
		}
		StandIn.Step(30);
	}

	/// <summary>
	/// Inactive goals are included; goals with no tier are dropped and the rest ordered by tier
	/// index, so goals[0] is the lowest tier.
	/// </summary>
	static UISevenStarsGoal[] Goals(Component screen)
	{
		return screen.GetComponentsInChildren<UISevenStarsGoal>(true).Where(g => Field<DungeonPrizeTier>(g, "tier") != null)
			.OrderBy(g => Field<DungeonPrizeTier>(g, "tier").index).ToArray();
	}

	[Fact]
	public void DungeonButtonRunsTheLevelsAndTheLastWinOpensTheClaim()
	{
		StartToMapInEvent();
		Assert.True(Field<Button>(Screen<UIMap>(), "dungeonButton").gameObject.activeSelf);
		// Levels 0 to 5 get a star each and the current level is 6, so the seventh map button
		// plays the last level and its win completes the dungeon.
		for (int i = 0; i < 6; i++) PlayerData.dungeonProgress.SetStar(i, 1);
		PlayerData.dungeonProgress.Current = 6;
		EnterDungeon();
		Assert.True(PlayerData.IsDungeonActive);
		Assert.True(UIMgr.IsOpen("UIDungeon"));

		GSDungeon.Instance.GetComponentsInChildren<MapButton>()[6].OnClick();
		PlayAndWin();
		Assert.True(PlayerData.dungeonCompleted);
		Assert.True(UIMgr.IsOpen("UIDungeonClear"));
		// The achievement is read from the stub's LocalUser through a cast of Social.localUser.
		Assert.True(((UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser).achievements.ContainsKey("ach_clear_dungeon_2016xmas"));

		// The claim adds 20 gems and counts one claim; the back button then returns to Map and
		// clears the dungeon flag.
		int gems = PlayerData.inventory.Get("GEM");
		Screen<UIDungeonClear>().OnButtonClaim();
		Assert.Equal(gems + 20, PlayerData.inventory.Get("GEM"));
		Assert.Equal(1, PlayerData.dungeonClaimed);

		Screen<UIDungeon>().OnBackBtn();
		StandIn.Step(2);
		Assert.Equal("Map", StandIn.ActiveScene);
		Assert.False(PlayerData.IsDungeonActive);
	}

	[Fact]
	public void EventPopupOpensOnceADay()
	{
		// The popup flag is set before the boot; after its close, a reload of Map with 120 frames
		// must not show it again.
		PlayerData.dungeonShowPopup = true;
		StartToMapInEvent();
		DismissTutorial();
		Assert.True(UIMgr.IsOpen("UIEventPopup"));
		Screen<UIEventPopup>().OnButtonClose();

		StandIn.LoadScene("Map");
		StandIn.Step(120);
		Assert.False(UIMgr.IsOpen("UIEventPopup"));
	}

	[Fact]
	public void SevenStarsPlaysTodayAndStarsFillAGoalThatIsClaimedOnce()
	{
		StartToMapInEvent();
		// DayOfWeek runs from Sunday as 0 to Saturday as 6, and the modulo wraps: on a Saturday
		// (6) the next two days are 0 and 1.
		int today = (int)DateTime.Today.DayOfWeek;
		PlayerData.dungeonProgress.SetStar((today + 1) % 7, 1);
		PlayerData.dungeonProgress.SetStar((today + 2) % 7, 1);
		EnterDungeon();
		UISevenStarsLevel[] levels = Screen<UISevenStars>().GetComponentsInChildren<UISevenStarsLevel>().ToArray();
		Assert.Equal(7, levels.Length);
		ThreeStars stars = Field<ThreeStars>(levels.Single(l => Field<int>(l, "index") == (today + 1) % 7), "threeStars");
		Assert.Equal(1, Field<GameObject[]>(stars, "stars").Count(s => s.activeSelf));

		// Single needs exactly one playable level; pressing it makes today's index the current
		// level before the win.
		levels.Single(l => Field<Button>(l, "buttonPlay").interactable).OnButtonPlay();
		Assert.Equal(today, PlayerData.dungeonProgress.Current);
		PlayAndWin();
		Assert.True(PlayerData.dungeonProgress.GetStar(today) > 0);

		Screen<UISevenStars>().OnBtnRewards();
		StandIn.Step(2);
		UISevenStarsGoal[] goals = Goals(Screen<UISevenStarsReward>());
		// Three levels now have stars (the next two days and today after the win), which leaves
		// only the first goal claimable; its claim adds 5 gems, disables its button and marks tier
		// 0 claimed.
		Assert.Equal(new[] { true, false, false }, goals.Select(g => g.GetComponent<Button>().interactable));
		int gems = PlayerData.inventory.Get("GEM");
		goals[0].OnButtonClick();
		Assert.Equal(gems + 5, PlayerData.inventory.Get("GEM"));
		Assert.False(goals[0].GetComponent<Button>().interactable);
		Assert.True(DungeonConfig.Instance.prizeTier[0].IsClaimed());
	}

	[Theory]
	[InlineData(false, 0)]
	[InlineData(true, 3)]
	public void LosingInTheDungeonResetsProgressUnlessCompleted(bool completed, int starsAfter)
	{
		StartToMapInEvent();
		EnterDungeon();
		PlayerData.dungeonProgress.SetStar(0, 3);
		PlayerData.dungeonProgress.Current = 1;
		PlayerData.dungeonCompleted = completed;
		// Not completed, the loss clears level 0's three stars and sends the current level back to
		// 0; completed, both stay (3 stars, current 1).
		PlayerData.LoseLevel();
		Assert.Equal(starsAfter, PlayerData.dungeonProgress.GetStar(0));
		Assert.Equal(completed ? 1 : 0, PlayerData.dungeonProgress.Current);
	}

	[Theory]
	[InlineData("1100000", false, false, false)]
	[InlineData("1101100", true, false, false)]
	[InlineData("3333332", true, true, false)]
	[InlineData("3333333", true, true, true)]
	public void PrizeTiersCountLevelsWithTheStarsTheyAsk(string stars, bool tier0, bool tier1, bool tier2)
	{
		// Each digit is one day's star count, stars[i] - '0' giving its number. The rows expect
		// tier 0 from four one-star levels but not two, tier 1 from six three-star levels and a
		// two, and tier 2 only with all seven at three.
		PlayerData.dungeonProgress.Clear();
		for (int i = 0; i < stars.Length; i++) PlayerData.dungeonProgress.SetStar(i, stars[i] - '0');
		DungeonConfig dc = DungeonConfig.Instance;
		dc.RefreshPrizeTier();
		Assert.Equal(new[] { tier0, tier1, tier2 }, dc.prizeTier.Select(t => t.IsComplete()));
	}

	[Theory]
	[InlineData(-1, 6, 0, true)]
	[InlineData(1, 6, 0, false)]
	[InlineData(-6, -1, 0, false)]
	[InlineData(-1, 6, 15, false)]
	public void EventRunsInsideItsDatesFromItsLevel(int startDays, int endDays, int minLevel, bool active)
	{
		// Progress is cleared so the player is at level 0. Only the first row is active: the
		// second starts tomorrow, the third ended yesterday, the fourth asks level 15.
		PlayerData.levelProgress.Clear();
		DungeonConfig dc = DungeonConfig.Instance;
		dc.startTime = DateTime.Now.AddDays(startDays).ToString("s");
		dc.endTime = DateTime.Now.AddDays(endDays).ToString("s");
		dc.minLevelReq = minLevel;
		Assert.Equal(active, dc.IsActive());
	}

	[Fact]
	public void ClearedDungeonIsClaimedOnlyOnce()
	{
		// Entering completed and unclaimed opens UIDungeonClear; after one claim, a reload of
		// SevenStars neither reopens it nor adds gems.
		StartToMapInEvent();
		PlayerData.dungeonCompleted = true;
		PlayerData.dungeonClaimed = 0;
		EnterDungeon();
		Screen<UIDungeonClear>().OnButtonClaim();
		int gems = PlayerData.inventory.Get("GEM");

		StandIn.LoadScene("SevenStars");
		StandIn.Step(10);
		Assert.False(UIMgr.IsOpen("UIDungeonClear"));
		Assert.Equal(gems, PlayerData.inventory.Get("GEM"));
	}

	[Theory]
	[InlineData(false, 1)]
	[InlineData(true, 7)]
	public void OnlyTodaysSevenStarsLevelCanBePlayed(bool availableAll, int playable)
	{
		StartToMapInEvent();
		// The flag is cleared right after entering, so seven playable buttons show they took it
		// when the screen was built; either way today's level is playable.
		PlayerData.sevenStarsAvailableAll = availableAll;
		EnterDungeon();
		PlayerData.sevenStarsAvailableAll = false;
		UISevenStarsLevel[] levels = Screen<UISevenStars>().GetComponentsInChildren<UISevenStarsLevel>().ToArray();
		Assert.Equal(playable, levels.Count(l => Field<Button>(l, "buttonPlay").interactable));
		Assert.True(Field<Button>(levels.Single(l => Field<int>(l, "index") == (int)DateTime.Today.DayOfWeek), "buttonPlay").interactable);
	}
}
