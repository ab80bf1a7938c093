/*
 * Holds the gift idea share card's friend slot and result text.
 */
using UnityEngine;
using UnityEngine.UI;
using Flight;
using Torrobex.Game;

public class UIGiftIdeaShare : MonoBehaviour {
	
	public UIFriendMatchUser		friend;
	public Text						textResult;
	
}
