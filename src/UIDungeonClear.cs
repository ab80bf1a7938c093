/*
 * Shows the prizes for a cleared dungeon and passes them to the prize popup when the player claims
 * them. Start calls InitPrizes, which adds one copy of the hidden prizeItem template under
 * prizeParent for each non-null entry in DungeonConfig.prizes. OnButtonClaim turns the same
 * entries into BoxPrizeResult values, opens UIMysteryBoxFound with them, records and saves the
 * claim, then closes this window. Both paths stop early when the config is missing or no dungeon
 * is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Torrobex.Game;

// called when complete dungeon prize is received
public class UIDungeonClear : MonoBehaviour {

	[SerializeField] private GameObject prizeItem;
	[SerializeField] private Transform prizeParent;

	public void Awake() {
		// The template is only cloned, so it is hidden and only the filled copies are visible.
		if (prizeItem != null) {
			prizeItem.SetActive(false);
		}
	}

	public void Start() {
		InitPrizes();
	}

	// called by button component
	public void OnButtonClaim() {
		DungeonConfig dc = DungeonConfig.Instance;
		if (dc == null) {
			return;
		}

		if (! PlayerData.IsDungeonActive) {
			return;
		}

		// convert
		List<BoxPrizeResult> result = new List<BoxPrizeResult>();
		for (int i = 0; i < dc.prizes.Count; i++) {
			Prize prize = dc.prizes[i];
			if (prize == null) {
				continue;
			}
			BoxPrizeResult res = new BoxPrizeResult {
				id = prize.TypeID,
				amount = prize.Count,
			};
			result.Add(res);
		}

		// param for UIMysteryBoxFound
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("prizes", result);
		param.Add("showClose", false);
		param.Add("allowAd", false);
		UIMgr.Open("UIMysteryBoxFound", param);

		// claim
		PlayerData.dungeonClaimed = 1;
		// Saving right after setting the flag writes the claim before this window closes.
		PlayerData.Save();

		// close
		UIMgr.Close(this.name);
	}

	private void InitPrizes() {
		if (prizeItem == null) {
			return;
		}
		if (prizeParent == null) {
			return;
		}

		DungeonConfig dc = DungeonConfig.Instance;
		if (dc == null) {
			return;
		}

		if (! PlayerData.IsDungeonActive) {
			return;
		}
	
		for (int i = 0; i < dc.prizes.Count; i++) {
			Prize prize = dc.prizes[i];
			if (prize == null) {
				continue;
			}
			GameObject go = GameObject.Instantiate(prizeItem);
			if (go == null) {
				continue;
			}
			// SetParent keeps the world transform by default, so the local scale is reset to one
			// to keep the prefab's size.
			go.transform.SetParent(prizeParent);
			go.transform.localScale = Vector3.one;
			UIPrizeItem uipi = go.GetComponent<UIPrizeItem>();
			if (uipi == null) {
				continue;
			}
			Sprite icon = IconConfig.Instance.GetIcon(prize.TypeID);
			// Only the last prize hides its quantity: with 3 prizes, indices 0 and 1 show counts
			// and index 2 does not.
			bool showQty = (i != (dc.prizes.Count-1));
			uipi.Fill(icon, prize.Count, showQty);

			// show
			go.SetActive(true);
		}
	}
}
