/*
 * One row in a friend list. Fill stores the user and a callback, then shows the photo and name.
 * Pressing the row stores the user as UIFriendMatch.FriendUser and then calls the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Torrobex.Game;

public class UIFriendItem : MonoBehaviour {
	
	[SerializeField] private Image imagePhoto;
	[SerializeField] private Text textName;

	private FBHelper.User			user;
	private SelectDelegate			onSelectDg;

	// must get called to initialize
	public void Fill(FBHelper.User _user, SelectDelegate _onSelectDg) {
		// With a null user nothing is stored, so the callback stays null and OnSelect does
		// nothing.
		if (_user == null) {
			return;
		}
		user = _user;
		onSelectDg = _onSelectDg;
		if (imagePhoto != null && user.photo != null) {
			imagePhoto.sprite = user.photo;
		}
		if (textName != null) {
			textName.text = user.name;
		}
	}

	// called by button
	public void OnSelect() {
		if (onSelectDg == null) {
			return;
		}

		// The friend is stored before the callback, so the callback runs with the selection
		// already in place.
		UIFriendMatch.FriendUser = user;

		onSelectDg(user);
	}

	public delegate void SelectDelegate(FBHelper.User u);

}
