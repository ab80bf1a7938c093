using UnityEngine;
using Torrobex.Game;

/// <summary>
/// Pause menu of a solo level: resume, or quit the level as a loss and go back to the map.
/// </summary>
public class UIPause : MonoBehaviour
{
	public void OnResume()
	{
		UIMgr.Close(name);
	}

	public void OnQuit()
	{
		PlayerData.LoseLevel();
		GSBubbleShoot.Instance.OnGiveUp();
		UIMgr.Close(name);
		GSBubbleShoot.Instance.ReturnToMap();
	}
}
