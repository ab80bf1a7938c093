/*
 * Plays level 1 after a Title boot and checks that Swrve gets Level.Start.1, then exactly one end
 * event for a cheated win or loss, with levelReached "1" for current level 0.
 */
using System.Linq;
using Torrobex.Game;
using UnityEngine;
using Xunit;

public class AnalyticsTests : World
{
	[Theory]
	[InlineData(true, "Level.Complete.1")]
	[InlineData(false, "Level.Failed.1")]
	public void ALevelSendsItsStartAndItsEnd(bool win, string end)
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
		PlayerData.SetLife(PlayerData.GetLifeMax());
		PlayerData.levelProgress.Current = 0;
		// The boot's events are cleared first, so Last and Single see only this level's.
		SwrveHelper.Instance.events.Clear();
		SceneMgr.Instance.Load("BubbleShoot");
		StandIn.Step(300);
		Assert.Equal("Level.Start.1", SwrveHelper.Instance.events.Last().name);

		if (win)
		{
			GSBubbleShoot.Instance.CheatWin();
			StandIn.Step(300);
			Object.FindObjectOfType<UIResultsWin>().OnContinue();
		}
		else
		{
			GSBubbleShoot.Instance.CheatLose();
		}
		StandIn.Step(60);
		SwrveHelper.Event sent = SwrveHelper.Instance.events.Single(e => e.name == end);
		Assert.Equal("1", sent.payload["levelReached"]);
	}
}
