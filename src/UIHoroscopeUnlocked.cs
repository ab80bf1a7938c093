/*
 * When the panel gains focus, it shows the reward text and icon of the Quest passed in the
 * UIHelper payload under "quest", and leaves both fields untouched if there is none.
 */
using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Torrobex.Game;
using System.Collections.Generic;

public class UIHoroscopeUnlocked : MonoBehaviour {
	[SerializeField] private Text textHoroscopeType;
	[SerializeField] private Image imageIcon;
	
	private void OnGainFocus() {
		
		Quest quest = null;
		
		UIHelper uiHelper = GetComponent<UIHelper>();
		if(uiHelper != null) {
			Dictionary<string, object> payload = uiHelper.GetPayload();
			if(payload != null) {
				if(payload.ContainsKey("quest")) {
					quest = (Quest)payload["quest"];
				}
			}
		}
		
		if(quest == null) {
			return;
		}
		if(textHoroscopeType != null) {
			textHoroscopeType.text = quest.GetLocReward();
		}
		if(imageIcon != null) {
			Sprite sprite = quest.GetIcon();
			// A null icon keeps whatever sprite the image already had.
			if(sprite != null) {
				imageIcon.sprite = sprite;
			}
		}
	}
}
