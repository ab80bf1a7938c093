/*
 * Builds the compatibility result screen for the player and UIFriendMatch.FriendUser. Start makes
 * a separate share copy from sharePrefab and fills both slots on the screen and on the copy. It
 * then looks up the result text by the pair of signs, shows the Facebook share button if
 * GlobalConfig allows it, and fires quest and analytics events. OnButtonShare shares the copy's
 * camera render texture, and OnDestroy removes the copy.
 */
using UnityEngine;
using UnityEngine.UI;
using Flight;
using Torrobex.Game;

public class UIFriendMatchResult : MonoBehaviour {

	[SerializeField] private UIFriendMatchUser		user;
	[SerializeField] private UIFriendMatchUser		friend;
	[SerializeField] private Text					textResult;
	[SerializeField] private GameObject				sharePrefab;
	[SerializeField] private GameObject				fbShare;
	
	private UIFriendMatchShare share;
	private RenderTexture shareRT;
	private GameObject shareGroup;
	
	// Use this for initialization
	void Start () {
		string userSign = PlayerData.GetSign().ToString();
		// "Aries" is used when there is no friend or the friend has no sign.
		string friendSign = "Aries";

		InitSharePrefab();
		
		if (user != null) {
			user.Fill(FBHelper.CurrentUser);
		}
		if (friend != null) {
			friend.Fill(UIFriendMatch.FriendUser);
		}

		FBHelper.User fUser = UIFriendMatch.FriendUser;
		if (fUser != null) {
			if (fUser.customData != null && fUser.customData.ContainsKey("sign")) {
				friendSign = fUser.customData["sign"].ToString();
			} else {
				Altitude.Log.Error("Cannot get zodiac sign for {0}", fUser.name);
			}
		}

		if (textResult != null) {
			// Terms use the form "FriendMatch/User-Friend", so only one order of each pair needs a
			// text. For a Leo player and an Aries friend, "FriendMatch/Leo-Aries" is tried first,
			// then "FriendMatch/Aries-Leo".
			string term = string.Format("FriendMatch/{0}-{1}", userSign, friendSign);
			string loc;
			if (! I2.Loc.LocalizationManager.TryGetTermTranslation(term, out loc, false) ||
			    string.IsNullOrEmpty((loc))) {
				term = string.Format("FriendMatch/{0}-{1}", friendSign, userSign);
				I2.Loc.LocalizationManager.TryGetTermTranslation(term, out loc, false);
			}
			textResult.text = loc;
		}
		if (share != null) {
			if (share.user != null) {
				share.user.Fill(FBHelper.CurrentUser);
			}
			if (share.friend != null) {
				share.friend.Fill(UIFriendMatch.FriendUser);
			}
			if (share.textResult != null && textResult != null) {
				// The text is copied after it has been set, so the share image shows the same
				// result.
				share.textResult.text = textResult.text;
			}
		}
		
		bool enableFbShare = GlobalConfig.Instance.fbEnableShare;
		if (fbShare != null) {
			fbShare.SetActive(enableFbShare);
		}

		// Each time this screen starts, it counts as a match for quests.
		QuestMgr.TriggerEvent(QuestEvent.FMatch);
		GameUtilSGX.NamedEventWithProgress("FB.Match.View");
	}

	void OnDestroy() {
		if (shareGroup != null) {
			// The share copy is created without a parent, so it would outlive this window if it
			// were not destroyed here.
			Destroy(shareGroup);
		}
	}

	private void InitSharePrefab() {
		if (sharePrefab == null) {
			return;
		}

		// create
		shareGroup = GameObject.Instantiate(sharePrefab);
		if (shareGroup == null) {
			return;
		}

		// get share
		share = shareGroup.GetComponentInChildren<UIFriendMatchShare>();

		// get render texture
		Camera cam = shareGroup.GetComponentInChildren<Camera>();
		if (cam != null) {
			// The shared image is whatever this camera draws into its targetTexture; it stays null
			// if the copy has no camera.
			shareRT = cam.targetTexture;
		}

		GameUtilSGX.FixTextsIfChinese(shareGroup, 50);
	}

	// called by button component
	public void OnButtonShare(bool isFB) {
		SocialUtil.ShareParam param = new SocialUtil.ShareParam();
		param.useFB = isFB;
		param.renderTexture = shareRT;
		if (LocConfig.Instance != null) {
			param.locSubject = LocConfig.Instance.shareSubject;
			param.locMessage = LocConfig.Instance.shareMessage;
			param.locError = LocConfig.Instance.shareError;
			param.locSuccess = LocConfig.Instance.friendMatchShareSuccess;
		}

		SocialUtil.Share(param);

		QuestMgr.TriggerEvent(QuestEvent.FMatchShare);
		if (isFB) {
			GameUtilSGX.NamedEventWithProgress("FB.Match.FBShare");
		} else {
			GameUtilSGX.NamedEventWithProgress("FB.Match.Universal");
		}
	}
}
