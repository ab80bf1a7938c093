/*
 * Exposes one serialized player-details slot; nothing here fills it.
 */
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

public class UIDungeonShare : MonoBehaviour {

	[SerializeField] public UIFriendMatchUser user;

}
