using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// Confirms buying the store item named by "type" in the payload; Yes hands a BuyBoostParam to
/// the "source" component's OnBuyBoostYes, which pays and grants. No buys nothing.
/// </summary>
public class UIBoostPurchase : MonoBehaviour
{
    [SerializeField] private Text textTitle;
    [SerializeField] private Text textCost;
    [SerializeField] private Image icon;

    private string type;
    private Component source;
    private int quantity = 1;

    private void OnUIOpening()
    {
        Dictionary<string, object> payload = GetComponent<UIHelper>().GetPayload();
        type = (string)payload["type"];
        source = payload["source"] as Component;

        StoreConfig.Item item = StoreConfig.Instance.GetItem(type);
        if (item == null)
            return;
        if (textTitle != null)
            textTitle.text = I2LocUtil.Get(item.locName);
        if (textCost != null)
            textCost.text = (item.cost * quantity).ToString();
        if (icon != null)
            icon.sprite = item.icon;
    }

    public void OnButtonYes()
    {
        UIMgr.Close(name);
        if (source != null)
            source.SendMessage("OnBuyBoostYes", new BuyBoostParam { type = type, quantity = quantity });
    }

    public void OnButtonNo()
    {
        UIMgr.Close(name);
    }
}
