using System;
using System.Reflection;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mode = Nemesis.Data.NemesisGameMode;

public class NemesisTests : World, IDisposable
{
	public NemesisTests()
	{
		// The controller never unhooks, so those of earlier tests are still on the service's events.
		foreach (FieldInfo f in typeof(Nemesis).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
		Nemesis.Data.GameTime = 5;
	}

	void IDisposable.Dispose()
	{
		Nemesis.Data.GameMode = Mode.SINGLEPLAYER;
		Nemesis.Data.GameTime = 60;
		Dispose();
	}

	// A level as the map's Play loads it (the scene brings the controller); the Nemesis host then
	// picks the mode and loads the level again.
	static void StartLevel(Mode mode)
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
		PlayerData.levelProgress.Current = 0;
		SceneMgr.Instance.Load("BubbleShoot");
		StandIn.Step(2);
		Nemesis.Data.GameMode = mode;
		SceneMgr.Instance.Load("BubbleShoot");
		StandIn.Step(3);
	}

	static Text HudText(string path)
	{
		return UnityEngine.Object.FindObjectOfType<UIHUD>().transform.Find("PanelBase/" + path).GetComponent<Text>();
	}

	[Fact]
	public void DuelStartsWhenLoadedAndSendsAndShowsScores()
	{
		StartLevel(Mode.MULTIPLAYER);
		Assert.True(Nemesis.Data.GameIsRunning);
		// One intro toast: the reloaded scene's duplicate controller is not hooked to the service.
		Assert.Equal("Get the highest score to win!", UnityEngine.Object.FindObjectOfType<UILevelGoalNemesis>().toastMessage.text);
		UIMgr.Close("UILevelGoalToastNemesis");
		Assert.False(UIMgr.IsOpen("UILevelGoalToastNemesis"));
		Assert.False(GameObject.Find("Cannon/Canvas/BallsLeft").transform.Find("Text").gameObject.activeSelf);
		Assert.Equal("Opponent", HudText("TopBar/NemesisUITop/NemesisOpponentName").text);

		GSBubbleShoot.Instance.Score = 120;
		GSBubbleShoot.Instance.Score = 150;
		Nemesis.SetOpponentScore(300, false);
		StandIn.Step(31);

		Assert.Equal(150, Nemesis.getPlayerScore(0));
		Assert.Equal("300", HudText("TopBar/NemesisUITop/NemesisOpponentTextScoreTotal").text);
		Text timeLeft = HudText("BottomBar/NemesisUIBottom/TimeRemaining");
		Assert.Equal("4", timeLeft.text);
		Assert.True(timeLeft.GetComponent<Animator>().GetBool("startCount"));
	}

	// The timer runs out with the opponent still playing: "Time's Up!", then the result by score.
	[Theory]
	[InlineData(300, "You won!")]
	[InlineData(100, "You Lost")]
	[InlineData(200, "Draw")]
	public void TimerEndsTheDuelAndTheHigherScoreWins(int score, string result)
	{
		StartLevel(Mode.MULTIPLAYER);
		GSBubbleShoot.Instance.Score = score;
		Nemesis.SetOpponentScore(200, false);
		StandIn.Step(30 * 6);
		Assert.Equal("Time's Up!", UnityEngine.Object.FindObjectOfType<UILevelGoalNemesis>().toastMessage.text);

		StandIn.Step(30 * 3);
		UIResultsNemesis results = UnityEngine.Object.FindObjectOfType<UIResultsNemesis>();
		Assert.Equal(result, results.transform.Find("textResult").GetComponent<Text>().text);
		results.OnContinue();
		StandIn.Step();
		Assert.False(UIMgr.IsOpen("UIResultsNemesis"));
	}

	// Finishing the board first earns 200 a second left, then waits for the opponent to finish.
	[Fact]
	public void FinishingFirstWaitsForTheOpponent()
	{
		StartLevel(Mode.MULTIPLAYER);
		StandIn.Step(30 * 2);
		GSBubbleShoot.Instance.CheatWin();
		StandIn.Step(2);
		Assert.Equal(3 * 200, Nemesis.getPlayerScore(0));
		Assert.Equal("Waiting for opponent to finish...", UnityEngine.Object.FindObjectOfType<UILevelGoalNemesisModal>().toastMessage.text);

		Nemesis.SetOpponentScore(500, true);
		StandIn.Step(10);
		Assert.Equal("Duel Finished!", UnityEngine.Object.FindObjectOfType<UILevelGoalNemesis>().toastMessage.text);
		StandIn.Step(30 * 3);
		UIResultsNemesis results = UnityEngine.Object.FindObjectOfType<UIResultsNemesis>();
		Assert.Equal("You won!", results.transform.Find("textResult").GetComponent<Text>().text);
	}

	[Fact]
	public void PracticePlaysAloneAndQuitsAfterAWin()
	{
		StartLevel(Mode.PRACTICE);
		Assert.False(HudText("TopBar/NemesisUITop/NemesisOpponentName").gameObject.activeSelf);
		StandIn.Step(30 * 3);
		Assert.False(StandIn.QuitRequested);

		// The win shoots the cannon's remaining bubbles first.
		GSBubbleShoot.Instance.CheatWin();
		for (int i = 0; i < 30 * 15 && !UIMgr.IsOpen("UILevelGoalToastNemesis"); i++) StandIn.Step();
		StandIn.Step();
		Assert.Equal("Congratulations!", UnityEngine.Object.FindObjectOfType<UILevelGoalNemesis>().toastMessage.text);
		Assert.False(StandIn.QuitRequested);
		StandIn.Step(30 * 5);
		Assert.True(StandIn.QuitRequested);
	}

	// Solo play: the scene's controller is idle, nothing goes to the service and the duel HUD stays hidden.
	[Fact]
	public void SoloPlayIsNotTouchedByTheDuel()
	{
		StartLevel(Mode.SINGLEPLAYER);
		int sent = Nemesis.getPlayerScore(0);

		GSBubbleShoot.Instance.Score = 100;
		StandIn.Step(31);
		Assert.Equal("100", HudText("TopBar/TextScoreTotal").text);
		Assert.Equal(sent, Nemesis.getPlayerScore(0));
		Assert.Equal(0, GSBubbleShoot.Instance.GSGameTime);
		Assert.False(HudText("TopBar/NemesisUITop/NemesisPlayerTextScoreTotal").gameObject.activeInHierarchy);
		Assert.True(GameObject.Find("Cannon/Canvas/BallsLeft/Text").activeSelf);
	}
}
