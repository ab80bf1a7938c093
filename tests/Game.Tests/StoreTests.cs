/*
 * Checks store purchases end to end by opening the store at an item, pressing its buy or unlock
 * button and confirming or cancelling in the purchase box, then reading the inventory. Gem items
 * are charged from the 10 gems the constructor grants; real-money items succeed only after
 * IAPMgr.SetNextPurchasePaid. The later tests boot from Title to the map, dismiss the tutorial
 * dialogue, and check the offer and daily reward shown there, along with the ad button on level
 * select. Dispose closes every screen and steps a frame before the world goes away.
 */
using System;
using System.Linq;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests : World, IDisposable
{
	public StoreTests()
	{
		// Every test starts from a reset inventory holding 10 gems, with unlimited lives already
		// expired.
		PlayerData.Reset();
		PlayerData.inventory.Set("GEM", 10);
		PlayerData.unliLivesExpire = DateTime.MinValue;
	}

	// Closed screens unhook from the billing events, which outlive the test.
	void IDisposable.Dispose()
	{
		UIMgr.CloseAll(null);
		// One frame lets the closed screens finish closing before the world is disposed.
		StandIn.Step();
		Dispose();
	}

	static UIStoreItem OpenStoreAt(StoreConfig.Item.Type tab, string id)
	{
		UIMgrHelper.OpenStore(tab, "test");
		StandIn.Step(2);
		// Items without a config are skipped; Single fails unless exactly one item has this id.
		return UnityEngine.Object.FindObjectOfType<UIStore>().GetComponentsInChildren<UIStoreItem>().Single(i => i.GetItemConfig() != null && i.GetItemConfig().id == id);
	}

	static void Confirm()
	{
		UnityEngine.Object.FindObjectOfType<UIBoostPurchase>().OnButtonYes();
	}

	[Fact]
	public void BuyingWithGemsConfirmsThenAddsTheItemAndChargesOnce()
	{
		SwrveHelper.Instance.events.Clear();
		OpenStoreAt(StoreConfig.Item.Type.Bubbles, "BST_FIRE").OnBuy();
		Assert.True(UIMgr.IsOpen("UIBoostPurchase"));
		Confirm();
		StandIn.Step();

		// Exactly one event of each name shows the purchase was charged once.
		Assert.Single(SwrveHelper.Instance.events, e => e.name == "Store.Purchase.BST_FIRE");
		Assert.Single(SwrveHelper.Instance.events, e => e.name == "purchase");

		// BST_FIRE costs 3 gems here: 10 − 3 = 7, and the 3 also go to gemsSpent.
		Assert.Equal(7, PlayerData.inventory.Get("GEM"));
		Assert.Equal(3, PlayerData.gemsSpent.Get());
		Assert.Equal(1, PlayerData.inventory.Get("BST_FIRE"));
		Assert.False(UIMgr.IsOpen("UIBoostPurchase"));
	}

	[Fact]
	public void TooFewGemsBuysNothingAndShowsTheGemsTab()
	{
		// Two gems are fewer than the 3 that BST_FIRE costs.
		PlayerData.inventory.Set("GEM", 2);
		OpenStoreAt(StoreConfig.Item.Type.Bubbles, "BST_FIRE").OnBuy();

		Assert.False(UIMgr.IsOpen("UIBoostPurchase"));
		Assert.Equal(2, PlayerData.inventory.Get("GEM"));
		Assert.Equal(0, PlayerData.inventory.Get("BST_FIRE"));
		// Only one toggle is on, and the store switches it to the Gems tab.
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

	[Fact]
	public void CoinPackBoughtWithGemsGivesItsCoinsOnce()
	{
		OpenStoreAt(StoreConfig.Item.Type.Coins, "COINS_100").OnBuy();
		Confirm();

		// The pack costs 5 gems (10 − 5) and becomes 100 coins instead of staying in the inventory
		// as an item.
		Assert.Equal(5, PlayerData.inventory.Get("GEM"));
		Assert.Equal(100, PlayerData.inventory.Get("COIN"));
		Assert.Equal(0, PlayerData.inventory.Get("COINS_100"));
	}

	[Fact]
	public void EarlyUnlockChargesItsCostAndUnlocksTheItem()
	{
		UIStoreItem bomb = OpenStoreAt(StoreConfig.Item.Type.Bubbles, "BST_BOMB");
		bomb.OnEarlyUnlock();
		Transform confirmation = UnityEngine.Object.FindObjectOfType<UIBoostPurchase>().transform;
		Assert.Equal((I2LocUtil.Get("Store/BstBomb"), "10"), (confirmation.Find("textTitle").GetComponent<Text>().text, confirmation.Find("textCost").GetComponent<Text>().text));
		Confirm();

		// The unlock costs all 10 gems and grants no bomb; it records an EARLY_UNLOCK_ marker item
		// and reveals the bomb's buy button.
		Assert.Equal(0, PlayerData.inventory.Get("GEM"));
		Assert.Equal(0, PlayerData.inventory.Get("BST_BOMB"));
		Assert.Equal(1, PlayerData.HasInInventory("EARLY_UNLOCK_BST_BOMB"));
		Assert.True(bomb.transform.FindChild("BuyButton").gameObject.activeSelf);
	}

	[Theory]
	[InlineData(false, 10)]
	[InlineData(true, 60)]
	public void RealMoneyItemGrantsGemsOnlyWhenPaid(bool paid, int gems)
	{
		UIStoreItem pack = OpenStoreAt(StoreConfig.Item.Type.Gems, "GEMS_50");
		// Without this call the purchase does not go through, and a message box opens instead of
		// the fanfare.
		if (paid) IAPMgr.SetNextPurchasePaid();
		pack.OnBuy();

		Assert.Equal(!paid, UIMgr.IsOpen("UIMsgBoxOK"));
		Assert.Equal(paid, UIMgr.IsOpen("UIBuyFanfare"));
		StandIn.Step(120);
		Assert.Equal(gems, PlayerData.inventory.Get("GEM"));
		// gemsLifetime counts only gems gained: 60 − 10 = 50 when paid and 0 when not.
		Assert.Equal(gems - 10, PlayerData.gemsLifetime.Get());
		Assert.False(UIMgr.IsOpen("UIBuyFanfare"));
	}

	// The start as the program makes it: Title, the loader, then the map and its start sequence.
	static void StartToMap()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(120);
	}

	// The map's first visit shows the tutorial dialogue; its OK lets the start sequence go on.
	static void DismissTutorial()
	{
		UnityEngine.Object.FindObjectOfType<UIMsgBoxOK>().OnButtonOK();
		StandIn.Step(60);
	}

	// The configured offer message arrives at the start; the map then starts and shows it.
	static void OfferOnTheMap()
	{
		StartToMap();
		DismissTutorial();
		StandIn.Step(90);
	}

	[Fact]
	public void OfferFromTheConfiguredMessageShowsOnTheMapReopensAndExpires()
	{
		OfferOnTheMap();
		Assert.True(UIMgr.IsOpen("UIIAPOffer"));
		// The offer lasts about an hour; the range allows for the frames already stepped.
		Assert.InRange(PlayerData.iapOffer.GetTimeLeft().TotalSeconds, 3590, 3600);

		// The map's offer button opens it again.
		UnityEngine.Object.FindObjectOfType<UIIAPOffer>().OnButtonClose();
		StandIn.Step();
		UnityEngine.Object.FindObjectOfType<UIMap>().GetComponent<UIHelper>().OpenUI("UIIAPOffer");
		Assert.True(UIMgr.IsOpen("UIIAPOffer"));

		// Setting the expiry in the past makes the map close the offer within the next 40 frames
		// and mark it as seen.
		PlayerData.iapOffer.expire = TimeMgr.Now.AddSeconds(-1);
		StandIn.Step(40);
		Assert.False(UIMgr.IsOpen("UIIAPOffer"));
		Assert.False(PlayerData.iapOffer.started);
		Assert.Equal("IAPOffer.Gems300", PlayerData.iapOffer.seen);

		// Seen, the offer is not taken again at the next start.
		StandIn.SetPaused(true);
		StartToMap();
		StandIn.Step(90);
		Assert.False(PlayerData.iapOffer.HasPending());
		Assert.False(UIMgr.IsOpen("UIIAPOffer"));
	}

	[Theory]
	[InlineData(false, 10)]
	[InlineData(true, 310)]
	public void OfferItemGrantsGemsAndUnlimitedLivesOnlyWhenPaid(bool paid, int gems)
	{
		OfferOnTheMap();
		// Set again after the start, so the counts below begin from 10 gems with no unlimited
		// lives.
		PlayerData.inventory.Set("GEM", 10);
		PlayerData.unliLivesExpire = DateTime.MinValue;
		if (paid) IAPMgr.SetNextPurchasePaid();
		UnityEngine.Object.FindObjectOfType<UIIAPOfferItem>().OnBuy();
		StandIn.Step(120);

		// A paid offer adds 300 gems to the 10 (310) and grants unlimited lives.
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
		// A first login grants no daily reward.
		Assert.False(UIMgr.IsOpen("UIDailyReward"));
		// That login becomes yesterday's, day 1 of the streak.
		PlayerData.dailyLogin.LoadDictionary(new System.Collections.Hashtable {
			{ "loginCount", 1 }, { "lastLogin", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") } });
		PlayerData.dungeonShowPopup = false;   // the event's popup turned off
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
		// Two of the three boosts get one each and the third gets none, so the two are always
		// different.
		Assert.Equal(2, boosts.Count(b => PlayerData.inventory.Get(b) == 1));
		Assert.Equal(1, boosts.Count(b => PlayerData.HasInInventory(b) == 0));
	}
}
