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

	static SwrveMessageFormat OfferMessage(string action)
	{
		SwrveMessageFormat format = new SwrveMessageFormat();
		format.Buttons.Add(new SwrveButton { Action = action });
		return format;
	}

	[Fact]
	public void OfferFromAMessageStartsWithItsDurationAndExpires()
	{
		PlayerData.iapOffer = new IAPOffer();
		PlayerData.iapOffer.OnRecvMsg(OfferMessage("IAPOffer.Gems300"));
		Assert.True(PlayerData.iapOffer.HasPending());

		Assert.True(PlayerData.iapOffer.Start());
		StandIn.Step();
		Assert.True(UIMgr.IsOpen("UIIAPOffer"));
		Assert.InRange(PlayerData.iapOffer.GetTimeLeft().TotalSeconds, 3590, 3600);

		PlayerData.iapOffer.expire = TimeMgr.Now.AddSeconds(-1);
		StandIn.Step(40);
		PlayerData.iapOffer.Update();
		StandIn.Step();
		Assert.False(UIMgr.IsOpen("UIIAPOffer"));
		Assert.False(PlayerData.iapOffer.started);
		Assert.Equal("IAPOffer.Gems300", PlayerData.iapOffer.seen);

		// A seen offer is not taken again.
		PlayerData.iapOffer.OnRecvMsg(OfferMessage("IAPOffer.Gems300"));
		Assert.False(PlayerData.iapOffer.HasPending());
	}

	[Theory]
	[InlineData(false, 10)]
	[InlineData(true, 310)]
	public void OfferItemGrantsGemsAndUnlimitedLivesOnlyWhenPaid(bool paid, int gems)
	{
		PlayerData.iapOffer = new IAPOffer();
		PlayerData.iapOffer.OnRecvMsg(OfferMessage("IAPOffer.Gems300"));
		PlayerData.iapOffer.Start();
		StandIn.Step();
		if (paid) IAPMgr.SetNextPurchasePaid();
		UnityEngine.Object.FindObjectOfType<UIIAPOfferItem>().OnBuy();
		StandIn.Step(120);

		Assert.Equal(gems, PlayerData.inventory.Get("GEM"));
		Assert.Equal(paid, PlayerData.IsUnliLife());
		Assert.Equal(!paid, UIMgr.IsOpen("UIIAPOffer"));
	}

	[Fact]
	public void DailyRewardGrantsTheStreakDaysPrizeOnceADay()
	{
		PlayerData.dailyLogin = new DailyLogin();
		PlayerData.dailyLogin.LoadDictionary(new System.Collections.Hashtable {
			{ "loginCount", 1 }, { "lastLogin", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") } });
		Assert.True(PlayerData.dailyLogin.Login(TimeMgr.Today, false));

		UIMgr.Open("UIDailyReward");
		StandIn.Step(2);
		UnityEngine.Object.FindObjectOfType<UIDailyReward>().OnButtonGet();
		StandIn.Step();
		Assert.Equal(12, PlayerData.inventory.Get("GEM"));   // day 2: 2 gems
		UnityEngine.Object.FindObjectOfType<UIMysteryBoxFound>().OnButtonOK();
		StandIn.Step(10);
		Assert.False(UIMgr.IsOpen("UIDailyReward"));
		Assert.Equal(12, PlayerData.inventory.Get("GEM"));

		Assert.False(PlayerData.dailyLogin.Login(TimeMgr.Today, false));
		Assert.False(PlayerData.dailyLogin.IsNewLogin);
	}
}
