using UnityEngine;
using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// Opened by the map when the marker passes a friend's marker: the friend, both levels and a brag.
/// </summary>
public class UIBragLevel : MonoBehaviour {

	[SerializeField] private UIFriendMatchUser		user;
	[SerializeField] private UIFriendMatchUser		friend;

	void Start () {
		Dictionary<string, object> payload = GetComponent<UIHelper>().GetPayload();
		user.Fill(FBHelper.CurrentUser, (int)payload["userLevel"]);
		friend.Fill(FBHelper.GetUser((string)payload["friendId"]), (int)payload["friendLevel"]);
	}

	// called by button component; the brag shares its texts, without a picture
	public void OnButtonBrag() {
		SocialUtil.ShareParam param = new SocialUtil.ShareParam();
		param.useFB = true;
		param.locSubject = LocConfig.Instance.shareSubject;
		param.locMessage = LocConfig.Instance.shareMessage;
		param.locError = LocConfig.Instance.shareError;
		param.locSuccess = LocConfig.Instance.shareSuccess;
		SocialUtil.Share(param);

		UIMgr.Close(name);
	}
}
