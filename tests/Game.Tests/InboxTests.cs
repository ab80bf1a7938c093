using System.Linq;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using Xunit;

public class InboxTests : World
{
	// A first start to the map, a Facebook login, then back to the map, which checks the requests on its start.
	UIMessage[] OpenInbox()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
		FBHelper.Login();
		SceneMgr.Instance.Load("Map");
		StandIn.Step(60);
		GameObject inbox = UIMgr.Open("UIInbox").gameObject;
		StandIn.Step();
		// Rows in message order: welcome, the life sent by Sam (req-1), Jo asking for one (req-2).
		return inbox.GetComponentsInChildren<UIMessage>();
	}

	[Fact]
	public void ALifeFromAFriendIsGrantedOnceAndItsRequestDeleted()
	{
		UIMessage[] rows = OpenInbox();
		Assert.Equal(3, rows.Length);
		PlayerData.SetLife(3);
		rows[1].OnAccept();
		rows[1].OnAccept();
		Assert.Equal(4, PlayerData.GetLife());
		FBHelper.CheckForAppRequests();
		Assert.DoesNotContain(MessageMgr.messages, m => m.requestId == "req-1");
	}

	// Each request reads as its kind; an accepted one stays gone on a new start.
	[Fact]
	public void AnAcceptedRequestDoesNotComeBackOnANewStart()
	{
		UIMessage[] rows = OpenInbox();
		Assert.Equal(new[] { "Here is a life for you!", "Can you send me a life?" }, rows.Skip(1).Select(r => r.transform.Find("textMessage").GetComponent<UnityEngine.UI.Text>().text));
		PlayerData.SetLife(3);
		rows[1].OnAccept();
		FBHelper.Logout();
		StandIn.Reset();
		Program.RegisterScenes();
		Assert.Equal(2, OpenInbox().Length);
		Assert.DoesNotContain(MessageMgr.messages, m => m.requestId == "req-1");
	}

	[Fact]
	public void AcceptingAnAskSendsALifeAsAnAppRequest()
	{
		FBHelper.sentRequests.Clear();
		OpenInbox()[2].OnAccept();
		FBHelper.RequestData sent = Assert.Single(FBHelper.sentRequests);
		Assert.Equal(("100003", "Send", "{\"LIFE\":1}"), (sent.toUserId, sent.message, sent.data));
	}

	[Fact]
	public void TheWelcomeGiftIsGrantedOnceAcrossALoad()
	{
		OpenInbox()[0].OnAccept();
		Assert.Equal(5, PlayerData.inventory.Get("GEM"));
		PlayerData.Load();
		Assert.DoesNotContain(MessageMgr.messages, m => m.type == Message.Type.Generic);
	}

	[Fact]
	public void ALifeGiftWaitsWhileLivesAreFull()
	{
		UIMessage[] rows = OpenInbox();
		PlayerData.SetLife(PlayerData.GetLifeMax());
		rows[1].OnAccept();
		Assert.Contains(MessageMgr.messages, m => m.requestId == "req-1");
		Assert.True(UIMgr.IsOpen("UIMsgBoxOK"));
	}
}

public class AchievementTests : World
{
	static LocalUser User { get { return (LocalUser)Social.localUser; } }

	static void ClearLevelsUpTo(int level)
	{
		PlayerData.GateUnlockAll();   // gates a map built in an earlier test stay registered
		for (int i = 0; i <= level; i++)
			PlayerData.levelProgress.SetStar(i, 1);
		PlayerData.levelProgress.Current = level;
		PlayerData.ClearedLevel(level, true);
	}

	[Fact]
	public void ProgressKeptSignedOutIsReportedOnLoginAndOnlyOnce()
	{
		PlayerData.Load();
		User.SetAuthenticated(false);
		User.achievements.Clear();
		ClearLevelsUpTo(4);
		Assert.Empty(User.achievements);
		AchievementsMgr.Login();
		Assert.Equal(new[] { "ach_reach_level_5" }, User.achievements.Keys);
		User.achievements.Clear();
		AchievementsMgr.Report(Achievement.Event.ReachLevel, 6, AchievementsMgr.ReportType.Set);
		Assert.Empty(User.achievements);
	}
}
