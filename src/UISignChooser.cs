/*
 * Picking a sign stores and saves it before closing. Date entry opens its UI, then closes this
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

public class UISignChooser : MonoBehaviour
{
	public void OnPickSign(string sign)
	{
		PlayerData.SetSign(sign);
		PlayerData.Save();

		UIMgr.Close(name);
	}

	public void OnDateEntry()
	{
		UIMgr.Open("UIDateEntry");
		UIMgr.Close(name);
	}
}
