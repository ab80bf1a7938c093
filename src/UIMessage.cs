using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;
using System.Collections.Generic;

/// <summary>
/// One inbox row. Accept grants what the message carries, or sends the life a friend asked for,
/// then removes the message.
/// </summary>
public class UIMessage : MonoBehaviour {
	const string LIFE_DATA = "{\"LIFE\":1}";

	[SerializeField] private Text textMessage;
	[SerializeField] private Text textName;
	[SerializeField] private Text textCount;
	[SerializeField] private Image imagePhoto;

	private Message message;

	public void Fill(Message m) {
		message = m;
		// A friend's request reads as its kind: a life sent or a life asked for.
		string text = m.type == Message.Type.Send ? LocConfig.Instance.facebookSendLifeMsg : m.type == Message.Type.AskFor ? LocConfig.Instance.facebookAskForLifeMsg : m.text;
		if(textMessage != null) textMessage.text = I2LocUtil.Get(text);
		if(textName != null) textName.text = m.GetFriendName();
		if(textCount != null) textCount.text = m.itemCount.ToString();
		if(imagePhoto != null) imagePhoto.sprite = m.GetFriendPhoto();
	}

	public void OnAccept() {
		// Pressed again before the list refreshes: the message is already gone.
		if(message == null || !MessageMgr.messages.Contains(message)) {
			return;
		}

		switch(message.type) {
			case Message.Type.AskFor:
				FBHelper.SendAppRequest(FBHelper.AppRequestType.Send, LIFE_DATA,
					I2LocUtil.Get(LocConfig.Instance.facebookSendLifeTitle), new List<string> { message.friend });
				break;
			case Message.Type.MoreGames:
				UIMgr.Open("UIPromo");
				break;
			default:
				// The welcome gift carries no item id: it is gems.
				string id = string.IsNullOrEmpty(message.itemId) ? "GEM" : message.itemId;
				if(id != "LIFE") {
					PlayerData.AddItem(id, message.itemCount);
				} else if(PlayerData.GetLife() < PlayerData.GetLifeMax()) {
					PlayerData.IncLife(message.itemCount);
				} else {
					// Kept for later rather than lost.
					UIMsgBoxOK.Open(LocConfig.Instance.inboxLivesFull, LocConfig.Instance.inboxLivesFullTitle, UIMsgBoxOK.Type.Normal, null);
					return;
				}
				break;
		}
		MessageMgr.Remove(message);
		PlayerData.Save();
	}
}
