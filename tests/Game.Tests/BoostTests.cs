/*
 * Drives the boost, extra-move, revive and buy-lives purchases through their screens on level 1
 * and checks gem and item counts and which screens end up open. StartLevel sets 20 gems and full
 * lives before loading BubbleShoot, so the expected counts are differences from 20: 11 after extra
 * moves, 18 after a line boost, 10 after a revive, 8 after buying lives. Dispose closes every
 * screen and steps a frame before the base teardown.
 */
using System;
using System.Linq;
using Torrobex.Game;
using UnityEngine;
using Xunit;

public class BoostTests : World, IDisposable
{
	// Closed screens unhook from the ad and billing events, which outlive the test.
	void IDisposable.Dispose()
	{
		UIMgr.CloseAll(null);
		StandIn.Step();
		Dispose();
	}

	// The start to the map, then the first level as Play loads it.
	static void StartLevel()
	{
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
		PlayerData.inventory.Set("GEM", 20);
		PlayerData.SetLife(PlayerData.GetLifeMax());
		PlayerData.levelProgress.Current = 0;
		SceneMgr.Instance.Load("BubbleShoot");
		StandIn.Step(300);
	}

	/// <summary>
	/// Returns the first loaded object of that type, or null when there is none.
	/// </summary>
	static T Screen<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>
	/// With one bomb in stock the HUD button spends it (1 to 0) and no store opens; with none the
	/// count stays 0 and UIStore opens instead.
	/// </summary>
	[Theory]
	[InlineData(1, 0, false)]
	[InlineData(0, 0, true)]
	public void HudBoostUsesOneFromStockOrOpensTheStore(int stock, int left, bool storeOpens)
	{
		StartLevel();
		PlayerData.inventory.Set("BST_BOMB", stock);
		Screen<UIHUD>().OnBoostBomb();
		StandIn.Step();

		Assert.Equal(left, PlayerData.inventory.Get("BST_BOMB"));
		Assert.Equal(storeOpens, UIMgr.IsOpen("UIStore"));
	}

	/// <summary>
	/// From 20 gems the extra moves cost 9 (20 to 11) and add 10 bubbles; with 8 gems, one short,
	/// nothing is charged or added. No frame runs between the HUD press and Yes, so the purchase
	/// screen must be findable as soon as it opens.
	/// </summary>
	[Theory]
	[InlineData(20, 11, 10)]
	[InlineData(8, 8, 0)]
	public void ExtraMovesChargeGemsOnceAndAddMoves(int gems, int gemsAfter, int movesAdded)
	{
		StartLevel();
		PlayerData.inventory.Set("GEM", gems);
		int before = GSBubbleShoot.Instance.GetBubblesLeft();
		Screen<UIHUD>().OnBoostMoves();
		Screen<UIBoostPurchase>().OnButtonYes();
		StandIn.Step(120);

		Assert.Equal(gemsAfter, PlayerData.inventory.Get("GEM"));
		Assert.Equal(before + movesAdded, GSBubbleShoot.Instance.GetBubblesLeft());
	}

	/// <summary>
	/// The line boost costs 2 gems (20 to 18). No frame is stepped before either check, so both the
	/// charge and, on closing without Play, the refund to 20 with the boost removed happen inside
	/// the calls.
	/// </summary>
	[Fact]
	public void PreLevelBoostIsChargedAndRefundedWhenTheScreenClosesWithoutPlay()
	{
		StartLevel();
		UIMgr.Open("UILevelSelect");
		StandIn.Step(2);
		Screen<UILevelSelect>().OnBuyBoost("BST_LINE");
		Screen<UIBoostPurchase>().OnButtonYes();
		Assert.Equal(18, PlayerData.inventory.Get("GEM"));
		Assert.Equal(1, PlayerData.inventory.Get("BST_LINE"));

		Screen<UILevelSelect>().GetComponent<UIHelper>().OnButtonClose();
		Assert.Equal(20, PlayerData.inventory.Get("GEM"));
		Assert.Equal(0, PlayerData.inventory.Get("BST_LINE"));
	}

	/// <summary>
	/// One gem is below the 2-gem price: the count stays 1, no boost is added and UIStore opens.
	/// </summary>
	[Fact]
	public void PreLevelBoostWithTooFewGemsBuysNothingAndOpensTheGemStore()
	{
		StartLevel();
		PlayerData.inventory.Set("GEM", 1);
		UIMgr.Open("UILevelSelect");
		StandIn.Step(2);
		Screen<UILevelSelect>().OnBuyBoost("BST_LINE");
		Screen<UIBoostPurchase>().OnButtonYes();
		Assert.Equal(1, PlayerData.inventory.Get("GEM"));
		Assert.Equal(0, PlayerData.inventory.Get("BST_LINE"));
		Assert.True(UIMgr.IsOpen("UIStore"));
	}

	/// <summary>
	/// A revive costs 10 gems: from 20 it leaves 10, closes UIRevive and adds GlobalConfig's
	/// reviveBubbles; from 9 it charges and adds nothing, keeps UIRevive open and opens UIStore.
	/// </summary>
	[Theory]
	[InlineData(20, 10, true)]
	[InlineData(9, 9, false)]
	public void ReviveChargesGemsAndRefillsOrOpensTheStore(int gems, int gemsAfter, bool revived)
	{
		StartLevel();
		PlayerData.inventory.Set("GEM", gems);
		int before = GSBubbleShoot.Instance.GetBubblesLeft();
		UIMgr.Open("UIRevive");
		StandIn.Step(2);
		Screen<UIRevive>().OnPay();
		StandIn.Step();

		Assert.Equal(gemsAfter, PlayerData.inventory.Get("GEM"));
		Assert.Equal(before + (revived ? GlobalConfig.Instance.reviveBubbles : 0), GSBubbleShoot.Instance.GetBubblesLeft());
		Assert.Equal(!revived, UIMgr.IsOpen("UIRevive"));
		Assert.Equal(!revived, UIMgr.IsOpen("UIStore"));
	}

	/// <summary>
	/// Giving up takes one life from full. OnReturnToMap is called on the UILevelSelect that Screen
	/// finds while UIResultsLose is open, and Map is active two frames later.
	/// </summary>
	[Fact]
	public void GivingUpLosesTheLevelAndALifeAndTheLoseScreenGoesBackToTheMap()
	{
		StartLevel();
		UIMgr.Open("UIRevive");
		StandIn.Step(2);
		Screen<UIRevive>().OnGiveUp();
		StandIn.Step();

		Assert.Equal(PlayerData.GetLifeMax() - 1, PlayerData.GetLife());
		Assert.True(UIMgr.IsOpen("UIResultsLose"));

		Screen<UILevelSelect>().OnReturnToMap();
		StandIn.Step(2);
		Assert.Equal("Map", StandIn.ActiveScene);
	}

	/// <summary>
	/// With no lives Retry opens UIBuyLives; the refill costs 12 gems (20 to 8) and restores full
	/// lives, while 11 gems charge nothing, leave 0 lives and open UIStore.
	/// </summary>
	[Theory]
	[InlineData(20, 8, true)]
	[InlineData(11, 11, false)]
	public void RetryWithNoLivesOpensBuyLivesWhichRefillsForGems(int gems, int gemsAfter, bool refilled)
	{
		StartLevel();
		PlayerData.SetLife(0);
		PlayerData.inventory.Set("GEM", gems);
		UIMgr.Open("UILevelSelect");
		StandIn.Step(2);
		Screen<UILevelSelect>().OnRetry();
		StandIn.Step();
		Assert.True(UIMgr.IsOpen("UIBuyLives"));

		Screen<UIBuyLives>().OnButtonBuy();
		StandIn.Step();
		Assert.Equal(gemsAfter, PlayerData.inventory.Get("GEM"));
		Assert.Equal(refilled ? PlayerData.GetLifeMax() : 0, PlayerData.GetLife());
		Assert.Equal(!refilled, UIMgr.IsOpen("UIStore"));
	}
}
