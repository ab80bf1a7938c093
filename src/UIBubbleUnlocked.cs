using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

/// <summary>
/// The store item that the next level unlocks (payload "id"): its name and icon. GSBubbleShoot
/// closes it after a few seconds.
/// </summary>
public class UIBubbleUnlocked : MonoBehaviour
{
	[SerializeField] private Text textName;
	[SerializeField] private Image imageIcon;

	void Start()
	{
		StoreConfig.Item item = StoreConfig.Instance.GetItem((string)GetComponent<UIHelper>().GetPayload()["id"]);
		textName.text = I2LocUtil.Get(item.locName);
		imageIcon.sprite = item.icon;
	}
}
