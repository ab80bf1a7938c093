using System;
using System.Linq;
using Swrve.Messaging;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests : World, IDisposable
{
	public StoreTests()
	{
		PlayerData.Reset();
		PlayerData.inventory.Set("GEM", 10);
		PlayerData.unliLivesExpire = DateTime.MinValue;
	}

	// Closed screens unhook from the billing events, which outlive the test.
	void IDisposable.Dispose()
	{
		UIMgr.CloseAll(null);
		StandIn.Step();
		Dispose();
	}

	static UIStoreItem OpenStoreAt(StoreConfig.Item.Type tab, string id)
	{
		UIMgrHelper.OpenStore(tab, "test");
		StandIn.Step(2);
		return UnityEngine.Object.FindObjectOfType<UIStore>().GetComponentsInChildren<UIStoreItem>().Single(i => i.GetItemConfig() != null && i.GetItemConfig().id == id);
	}

	static void Confirm()
	{
		UnityEngine.Object.FindObjectOfType<UIBoostPurchase>().OnButtonYes();
	}

	[Fact]
	public void BuyingWithGemsConfirmsThenAddsTheItemAndChargesOnce()
	{
		OpenStoreAt(StoreConfig.Item.Type.Bubbles, "BST_FIRE").OnBuy();
		Assert.True(UIMgr.IsOpen("UIBoostPurchase"));
		Confirm();
		StandIn.Step();

		Assert.Equal(7, PlayerData.inventory.Get("GEM"));
		Assert.Equal(3, PlayerData.gemsSpent.Get());
		Assert.Equal(1, PlayerData.inventory.Get("BST_FIRE"));
		Assert.False(UIMgr.IsOpen("UIBoostPurchase"));
	}

	[Fact]
	public void TooFewGemsBuysNothingAndShowsTheGemsTab()
	{
		PlayerData.inventory.Set("GEM", 2);
		OpenStoreAt(StoreConfig.Item.Type.Bubbles, "BST_FIRE").OnBuy();

		Assert.False(UIMgr.IsOpen("UIBoostPurchase"));
		Assert.Equal(2, PlayerData.inventory.Get("GEM"));
		Assert.Equal(0, PlayerData.inventory.Get("BST_FIRE"));
		Toggle gemsTab = UnityEngine.Object.FindObjectOfType<UIStore>().GetComponentsInChildren<Toggle>().Single(t => t.isOn);
		Assert.Equal("Gems", gemsTab.name);
	}

	[Fact]
	public void CancellingTheConfirmationBuysNothing()
	{
		OpenStoreAt(StoreConfig.Item.Type.Bubbles, "BST_FIRE").OnBuy();
		UnityEngine.Object.FindObjectOfType<UIBoostPurchase>().OnButtonNo();
		StandIn.Step();

		Assert.Equal(10, PlayerData.inventory.Get("GEM"));
		Assert.Equal(0, PlayerData.inventory.Get("BST_FIRE"));
	}

	// As the code says: the confirmation grants the item itself at its regular cost, and the
	// item stays locked (the EARLY_UNLOCK_ entry is never set).
	[Fact]
	public void EarlyUnlockConfirmsAndGrantsTheItemAtItsRegularCost()
	{
		UIStoreItem bomb = OpenStoreAt(StoreConfig.Item.Type.Bubbles, "BST_BOMB");
		bomb.OnEarlyUnlock();
		Confirm();

		Assert.Equal(7, PlayerData.inventory.Get("GEM"));
		Assert.Equal(1, PlayerData.inventory.Get("BST_BOMB"));
		Assert.Equal(0, PlayerData.HasInInventory("EARLY_UNLOCK_BST_BOMB"));
	}

	[Theory]
	[InlineData(false, 10)]
	[InlineData(true, 60)]
	public void RealMoneyItemGrantsGemsOnlyWhenPaid(bool paid, int gems)
	{
		UIStoreItem pack = OpenStoreAt(StoreConfig.Item.Type.Gems, "GEMS_50");
		if (paid) IAPMgr.SetNextPurchasePaid();
		pack.OnBuy();

		Assert.Equal(!paid, UIMgr.IsOpen("UIMsgBoxOK"));
		Assert.Equal(paid, UIMgr.IsOpen("UIBuyFanfare"));
		StandIn.Step(120);
		Assert.Equal(gems, PlayerData.inventory.Get("GEM"));
		Assert.Equal(gems - 10, PlayerData.gemsLifetime.Get());
		Assert.False(UIMgr.IsOpen("UIBuyFanfare"));
	}

	// The start as the program makes it: Title, the loader, then the map and its start sequence.
	static void StartToMap()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
	}

	// The map's first visit shows the tutorial dialogue; its OK lets the start sequence go on.
	static void DismissTutorial()
	{
		UnityEngine.Object.FindObjectOfType<UIMsgBoxOK>().OnButtonOK();
		StandIn.Step(60);
	}

	// An offer message arrives on the map, which then starts and shows it.
	static void OfferOnTheMap()
	{
		StartToMap();
		DismissTutorial();
		PlayerData.iapOffer = new IAPOffer();
		SwrveMessageFormat format = new SwrveMessageFormat();
		format.Buttons.Add(new SwrveButton { Action = "IAPOffer.Gems300" });
		PlayerData.iapOffer.OnRecvMsg(format);
		StandIn.Step(90);
	}

	[Fact]
	public void OfferFromAMessageShowsOnTheMapWithItsDurationAndExpires()
	{
		OfferOnTheMap();
		Assert.True(UIMgr.IsOpen("UIIAPOffer"));
		Assert.InRange(PlayerData.iapOffer.GetTimeLeft().TotalSeconds, 3590, 3600);

		PlayerData.iapOffer.expire = TimeMgr.Now.AddSeconds(-1);
		StandIn.Step(40);
		Assert.False(UIMgr.IsOpen("UIIAPOffer"));
		Assert.False(PlayerData.iapOffer.started);
		Assert.Equal("IAPOffer.Gems300", PlayerData.iapOffer.seen);

		// A seen offer is not taken again.
		SwrveMessageFormat again = new SwrveMessageFormat();
		again.Buttons.Add(new SwrveButton { Action = "IAPOffer.Gems300" });
		PlayerData.iapOffer.OnRecvMsg(again);
		Assert.False(PlayerData.iapOffer.HasPending());
	}

	[Theory]
	[InlineData(false, 10)]
	[InlineData(true, 310)]
	public void OfferItemGrantsGemsAndUnlimitedLivesOnlyWhenPaid(bool paid, int gems)
	{
		OfferOnTheMap();
		PlayerData.inventory.Set("GEM", 10);
		PlayerData.unliLivesExpire = DateTime.MinValue;
		if (paid) IAPMgr.SetNextPurchasePaid();
		UnityEngine.Object.FindObjectOfType<UIIAPOfferItem>().OnBuy();
		StandIn.Step(120);

		Assert.Equal(gems, PlayerData.inventory.Get("GEM"));
		Assert.Equal(paid, PlayerData.IsUnliLife());
		Assert.Equal(!paid, UIMgr.IsOpen("UIIAPOffer"));
	}

	[Fact]
	public void DailyRewardOnANewDaysStartGrantsTheStreakDaysPrizeOnce()
	{
		// The first day: the map's tutorial dialogue is dismissed; no reward on a first login.
		StartToMap();
		Assert.True(UIMgr.IsTopLayerUI("UIMsgBoxOK"));
		DismissTutorial();
		Assert.False(UIMgr.IsOpen("UIDailyReward"));
		// That login becomes yesterday's, day 1 of the streak.
		PlayerData.dailyLogin.LoadDictionary(new System.Collections.Hashtable {
			{ "loginCount", 1 }, { "lastLogin", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") } });
		PlayerData.Save();

		StartToMap();
		Assert.True(UIMgr.IsOpen("UIDailyReward"));
		int gems = PlayerData.inventory.Get("GEM");
		UnityEngine.Object.FindObjectOfType<UIDailyReward>().OnButtonGet();
		StandIn.Step();
		Assert.Equal(gems + 2, PlayerData.inventory.Get("GEM"));   // day 2: 2 gems
		UnityEngine.Object.FindObjectOfType<UIMysteryBoxFound>().OnButtonOK();
		StandIn.Step(10);
		Assert.False(UIMgr.IsOpen("UIDailyReward"));

		// A second start the same day offers nothing.
		StartToMap();
		Assert.False(UIMgr.IsOpen("UIDailyReward"));
		Assert.Equal(gems + 2, PlayerData.inventory.Get("GEM"));
	}

	[Fact]
	public void AdOnLevelSelectGivesTwoDifferentBoostsThroughTheMysteryBox()
	{
		StartToMap();
		UIMgr.Open("UILevelSelect");
		StandIn.Step(2);
		UILevelSelect select = UnityEngine.Object.FindObjectOfType<UILevelSelect>();
		Button ads = select.GetComponentsInChildren<Button>().Single(b => b.name == "buttonAds");
		Assert.True(ads.gameObject.activeSelf);

		select.OnButtonAds();
		Assert.False(ads.gameObject.activeSelf);
		StandIn.Step(2);
		Assert.True(UIMgr.IsOpen("UIMysteryBoxFound"));
		string[] boosts = { "BST_LINE", "BST_MOVES", "BST_SHOOTER" };
		Assert.Equal(2, boosts.Count(b => PlayerData.inventory.Get(b) == 1));
		Assert.Equal(1, boosts.Count(b => PlayerData.HasInInventory(b) == 0));
	}
}
