/*
 * Fills the dungeon event popup from DungeonConfig once, then refreshes its countdown every
 * second. Fill and UpdateCR each check the config and its active time on their own, so outside
 * that time the texts and timer keep their prefab values. Closing with the toggle on clears
 * PlayerData.dungeonShowPopup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Torrobex.Game;

public class UIEventPopup : MonoBehaviour {
	
	[SerializeField] private Toggle			toggleDontShow;
	[SerializeField] private Text			textUnlockAt;
	[SerializeField] private Text			textTitle;
	[SerializeField] private Text			textDesc;
	[SerializeField] private Image			image;
	[SerializeField] private UITimerGroup	timer;

	// Use this for initialization
	void Start () {
		Fill();
		StartCoroutine("UpdateCR");
	}

	// called by button
	public void OnButtonClose() {
		if (toggleDontShow != null && toggleDontShow.isOn) {
			PlayerData.dungeonShowPopup = false;
		}
		
		UIMgr.Close(this.name);
	}

	private void Fill() {
		DungeonConfig dc = DungeonConfig.Instance;
		if (dc == null) {
			return;
		}

		if (! dc.IsActiveTime()) {
			return;
		}

		if (textTitle != null) {
			textTitle.text = I2LocUtil.Get(dc.popupTitle);
		}
		
		if (textDesc != null) {
			textDesc.text = I2LocUtil.Get(dc.popupDesc);
		}

		if (textUnlockAt != null) {
			// minLevelReq is the only parameter passed to the unlock text.
			textUnlockAt.text = I2LocUtil.GetParam("UIStore/UnlocksAtPreText", new string[] { dc.minLevelReq.ToString() });
		}

		if (image != null) {
			image.sprite = dc.popupImage;
		}
	}
	
	private IEnumerator UpdateCR() {
		DungeonConfig dc = DungeonConfig.Instance;
		if (dc == null) {
			yield break;
		}

		if (! dc.IsActiveTime()) {
			yield break;
		}

		if (timer == null) {
			yield break;
		}

		// The time left is read again from the config on each tick instead of being counted down
		// here. The loop ends only when the object is destroyed or its GameObject is deactivated.
		while (true) {
			timer.SetTimeValue(dc.GetTimeLeft());
			yield return new WaitForSeconds(1);
		}
	}
}
