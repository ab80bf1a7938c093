/*
 * Revive offer for a level in progress. Start fills the gem price, the extra-moves label, an
 * optional boost bonus and the goal text from config, and shows one of two messages.
 * FillBoostGroup stores the boost id and count only when the boost item exists and is unlocked.
 * OnPay reads those two fields to grant the boost after a successful gem payment. OnPay and
 * OnGiveUp are button handlers; both close this UI by its object name, and giving up records the
 * loss and opens the lose results screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Torrobex.Game;

public class UIRevive : MonoBehaviour
{
	[SerializeField] private Text reviveGemAmount = null;
	[SerializeField] private Text reviveBubbleCount = null;
	[SerializeField] private Button reviveButton = null;
	[SerializeField] private Text textGoal = null;
	[SerializeField] private Text textMessage = null;
	[SerializeField] private Text textMessageResetOnLose = null;

	[SerializeField] private GameObject goBoostGroup = null;
	[SerializeField] private Text textBoostCount = null;
	[SerializeField] private Image imageBoostIcon = null;

	[SerializeField] private AudioClip sfxSuccess = null;
	[SerializeField] private AudioClip sfxFail = null;

	[SerializeField, I2Term]
	private string locPlusMoves = string.Empty;

	/// <summary>
	/// These stay 0 and empty unless FillBoostGroup passes every check, so OnPay then grants no
	/// boost.
	/// </summary>
	private int boostCount;
	private string boostId = string.Empty;

	private void Start()
	{
		GlobalConfig gc = GlobalConfig.Instance;
		// Without GlobalConfig, Start stops here: the boost group keeps its prefab state and no
		// message is chosen.
		if (gc == null)
		{
			return;
		}

		if (reviveGemAmount != null)
		{
			reviveGemAmount.text = gc.reviveGem.ToString();
		}

		if (reviveBubbleCount != null)
		{
			// The localized text is used as a format string, with gc.reviveBubbles as its single
			// argument.
			string baseStr = I2LocUtil.Get(locPlusMoves);
			reviveBubbleCount.text = string.Format(baseStr, gc.reviveBubbles);
		}

		FillBoostGroup();
		PickMessage();

		LayoutConfig lc = GameUtilSGX.GetLayoutConfig();
		if (lc != null && textGoal != null)
		{
			textGoal.text = LocConfig.Instance.LevelTypeToLoc(lc.levelType);
		}
	}

	/// <summary>
	/// Exactly one of the two texts is shown. The reset-on-lose text appears only when a dungeon is
	/// active and its rule is ResetOnLose.
	/// </summary>
	private void PickMessage()
	{
		bool resetMessage = false;

		if (PlayerData.IsDungeonActive)
		{
			if (DungeonConfig.Instance != null && DungeonConfig.Instance.ruleType == DungeonRuleType.ResetOnLose)
			{
				resetMessage = true;
			}
		}

		if (textMessage != null)
		{
			textMessage.gameObject.SetActive(!resetMessage);
		}

		if (textMessageResetOnLose != null)
		{
			textMessageResetOnLose.gameObject.SetActive(resetMessage);
		}
	}

	private void FillBoostGroup()
	{
		if (goBoostGroup != null)
		{
			// The group is hidden first, so every early return below leaves it hidden.
			goBoostGroup.SetActive(false);
		}

		GlobalConfig gc = GlobalConfig.Instance;
		if (gc == null)
		{
			return;
		}
		if (gc.reviveBstCount <= 0)
		{
			return;
		}
		if (string.IsNullOrEmpty(gc.reviveBstId))
		{
			return;
		}

		StoreConfig sc = StoreConfig.Instance;
		if (sc == null)
		{
			return;
		}

		StoreConfig.Item item = sc.GetItem(gc.reviveBstId);
		if (item == null)
		{
			return;
		}

		// The boost is offered only once the reached level is at least the item's levelUnlock. For
		// example, levelUnlock 10 with Reached 9 returns here.
		if (item.levelUnlock > PlayerData.levelProgress.Reached)
		{
			return;
		}

		boostId = gc.reviveBstId;
		boostCount = gc.reviveBstCount;

		if (imageBoostIcon != null)
		{
			imageBoostIcon.sprite = item.icon;
		}

		if (textBoostCount != null)
		{
			textBoostCount.text = ("x" + this.boostCount.ToString());
		}

		if (goBoostGroup != null)
		{
			goBoostGroup.SetActive(true);
		}
	}

	public void OnPay()
	{
		GlobalConfig gc = GlobalConfig.Instance;
		if (gc == null)
		{
			return;
		}

		// A balance equal to the price passes; for a price of 50, a balance of exactly 50
		// succeeds.
		if (PlayerData.inventory.Get("GEM") >= gc.reviveGem)
		{
			AudioMgrSGX.Instance.PlaySFX(this.sfxSuccess);

			GSBubbleShoot.Instance.OnRevive();
			UIMgr.Close(name);

			// Analytics are sent only when the helper exists and is ready. The revive above has
			// already happened either way.
			if (SwrveHelper.Instance != null && SwrveHelper.Instance.IsReady)
			{
				SwrveHelper.Instance.Purchase("REVIVE", "GEM", gc.reviveGem, 1);

				Dictionary<string, string> payload = new Dictionary<string, string>();
				payload.Add("cost", gc.reviveGem + "GEM");
				payload.Add("source", name);
				GameUtilSGX.AddPayloadProgress(ref payload);
				GameUtilSGX.AddPayloadProgressDungeon(ref payload);

				SwrveHelper.Instance.NamedEvent("Store.Purchase.REVIVE", payload);
			}

			// The bonus boost is granted only if FillBoostGroup accepted it during Start.
			if (boostCount > 0 && !string.IsNullOrEmpty(boostId))
			{
				PlayerData.inventory.Inc(boostId, boostCount);
			}
		}
		else
		{
			AudioMgrSGX.Instance.PlaySFX(this.sfxFail);

			// The gem store opens tagged with this UI as its source, and the revive UI stays open.
			UIMgrHelper.OpenStore(StoreConfig.Item.Type.Gems, "UIRevive");
		}
	}

	public void OnGiveUp()
	{
		// The loss is recorded before the game is told and the screens are swapped.
		PlayerData.LoseLevel();

		GSBubbleShoot.Instance.OnGiveUp();
		UIMgr.Close(name);
		UIMgr.Open("UIResultsLose");
	}
}
