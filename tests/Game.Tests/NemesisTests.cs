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
		Environment.SetEnvironmentVariable("NEMESIS_MODE", null);
		Environment.SetEnvironmentVariable("NEMESIS_OPPONENT_SCORE", null);
		Nemesis.Data.GameMode = Mode.SINGLEPLAYER;
		Nemesis.Data.GameTime = 60;
		Dispose();
	}

	// The platform's launch, as the README's start: the stand-in's settings, then the title goes to the level.
	static void Launch(string mode, string opponentScore = null)
	{
		Environment.SetEnvironmentVariable("NEMESIS_MODE", mode);
		Environment.SetEnvironmentVariable("NEMESIS_OPPONENT_SCORE", opponentScore);
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(15);
	}

	static Text HudText(string path)
	{
		return UnityEngine.Object.FindObjectOfType<UIHUD>().transform.Find("PanelBase/" + path).GetComponent<Text>();
	}

	[Fact]
	public void DuelFromTheLaunchShowsBothNamesAndSendsAndShowsScores()
	{
		Launch("MULTIPLAYER", "300");
		Assert.True(Nemesis.Data.GameIsRunning);
		Assert.Equal("Get the highest score to win!", UnityEngine.Object.FindObjectOfType<UILevelGoalNemesis>().toastMessage.text);
		Assert.Equal("Player", HudText("TopBar/NemesisUITop/NemesisPlayerName").text);
		Assert.Equal("Opponent", HudText("TopBar/NemesisUITop/NemesisOpponentName").text);
		Assert.False(GameObject.Find("Cannon/Canvas/BallsLeft").transform.Find("Text").gameObject.activeSelf);

		GSBubbleShoot.Instance.Score = 120;
		GSBubbleShoot.Instance.Score = 150;
		StandIn.Step(31);

		Assert.Equal(150, Nemesis.getPlayerScore(0));
		Assert.Equal("300", HudText("TopBar/NemesisUITop/NemesisOpponentTextScoreTotal").text);
		Text timeLeft = HudText("BottomBar/NemesisUIBottom/TimeRemaining");
		Assert.Equal("4", timeLeft.text);
		Assert.True(timeLeft.GetComponent<Animator>().GetBool("startCount"));
	}

	// The timer runs out with the opponent still playing: "Time's Up!", then the result by score;
	// Continue hands back to the platform.
	[Theory]
	[InlineData(300, "You won!")]
	[InlineData(100, "You Lost")]
	[InlineData(200, "Draw")]
	public void TimerEndsTheDuelAndTheHigherScoreWins(int score, string result)
	{
		Launch("MULTIPLAYER", "200");
		GSBubbleShoot.Instance.Score = score;
		StandIn.Step(30 * 6);
		Assert.Equal("Time's Up!", UnityEngine.Object.FindObjectOfType<UILevelGoalNemesis>().toastMessage.text);

		StandIn.Step(30 * 3);
		UIResultsNemesis results = UnityEngine.Object.FindObjectOfType<UIResultsNemesis>();
		Assert.Equal(result, results.transform.Find("textResult").GetComponent<Text>().text);
		Assert.Equal(score + " 200", results.transform.Find("textScore").GetComponent<Text>().text + " " + results.transform.Find("textOpponentScore").GetComponent<Text>().text);
		Assert.False(StandIn.QuitRequested);
		results.OnContinue();
		Assert.True(StandIn.QuitRequested);
	}

	// Finishing the board first earns 200 a second left, then waits for the opponent to finish.
	[Fact]
	public void FinishingFirstWaitsForTheOpponent()
	{
		Launch("MULTIPLAYER");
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

	// Practice: its clock counts on from -10 until a win sets it to 2, then quits at 0.
	[Fact]
	public void PracticeFromTheLaunchRunsItsClockAndQuitsAfterAWin()
	{
		Launch("PRACTICE");
		Assert.Equal("Your Score", HudText("TopBar/NemesisUITop/NemesisPlayerName").text);
		Assert.False(HudText("TopBar/NemesisUITop/NemesisOpponentName").gameObject.activeSelf);
		StandIn.Step(30 * 3);
		Assert.Equal(-13, GSBubbleShoot.Instance.GSGameTime);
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

	// A launch without a mode goes to the map, and its Play to solo play: the controller is idle,
	// nothing goes to the service and the duel HUD stays hidden.
	[Fact]
	public void SoloPlayIsNotTouchedByTheDuel()
	{
		Launch(null);
		StandIn.Step(45);
		UIMgr.Open("UILevelSelect").GetComponent<UILevelSelect>().OnPlay();
		StandIn.Step(5);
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
