/*
 * Builds the gift idea screen for UIFriendMatch.FriendUser, chosen by that friend's sign alone.
 * Start makes a separate share copy from sharePrefab and fills the friend slot on the screen and
 * on the copy. It then sets the text from the sign and shows the Facebook share button if
 * GlobalConfig allows it. OnButtonShare shares the copy's camera render texture, and OnDestroy
 * removes the copy.
 */
using UnityEngine;
using UnityEngine.UI;
using Flight;
using Torrobex.Game;

public class UIGiftIdea : MonoBehaviour {
	
	[SerializeField] private UIFriendMatchUser		friend;
	[SerializeField] private Text					textResult;
	[SerializeField] private GameObject				sharePrefab;
	[SerializeField] private GameObject				fbShare;
	
	private UIGiftIdeaShare share;
	private RenderTexture shareRT;
	private GameObject shareGroup;
	
	// Use this for initialization
	void Start () {
		// "Aries" is used when there is no friend or the friend has no sign.
		string friendSign = "Aries";

		InitSharePrefab();
		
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
			// The sign is appended to the term: "Leo" looks up "Event/GiftIdeaLeo".
			string term = string.Format("Event/GiftIdea{0}", friendSign);
			textResult.text = I2LocUtil.Get(term);
		}

		if (share != null) {
			if (share.friend != null) {
				share.friend.Fill(UIFriendMatch.FriendUser);
			}
			if (share.textResult != null && textResult != null) {
				// The text is copied after it has been set, so the share image matches the screen.
				share.textResult.text = textResult.text;
			}
		}
		
		bool enableFbShare = GlobalConfig.Instance.fbEnableShare;
		if (fbShare != null) {
			fbShare.SetActive(enableFbShare);
		}

		GameUtilSGX.NamedEventWithProgress("FB.Gift.View");
	}
	
	void OnDestroy() {
		if (shareGroup != null) {
			// The share copy has no parent, so it is destroyed here with this window.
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
		share = shareGroup.GetComponentInChildren<UIGiftIdeaShare>();
		
		// get render texture
		Camera cam = shareGroup.GetComponentInChildren<Camera>();
		if (cam != null) {
			// The shared image is what this camera draws into its targetTexture; it stays null if
			// the copy has no camera.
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
			// The success message is the same one the friend match share uses.
			param.locSuccess = LocConfig.Instance.friendMatchShareSuccess;
		}

		SocialUtil.Share(param);
		
		// Separate analytics events tell Facebook shares apart from the general share.
		if (isFB) {
			GameUtilSGX.NamedEventWithProgress("FB.Gift.FBShare");
		} else {
			GameUtilSGX.NamedEventWithProgress("FB.Gift.Universal");
		}
	}
}
