/*
 * Holds the share card's player, friend and result-text references.
 */
using UnityEngine;
using UnityEngine.UI;
using Flight;
using Torrobex.Game;

public class UIFriendMatchShare : MonoBehaviour {

	public UIFriendMatchUser		user;
	public UIFriendMatchUser		friend;
	public Text						textResult;
	
}
