using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// Confirms buying the store item named by "type" in the payload; Yes hands a BuyBoostParam to
/// the "source" component's OnBuyBoostYes, which pays in gems and grants. No buys nothing.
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
        // The buyers pay in gems (level select without a check); too few opens the gem store instead.
        StoreConfig.Item item = StoreConfig.Instance.GetItem(type);
        if (item != null && !GameUtilSGX.IsBoostTutorial(type) && PlayerData.inventory.Get("GEM") < item.cost * quantity)
        {
            UIMgrHelper.OpenStore(StoreConfig.Item.Type.Gems, name);
            return;
        }
        if (source != null)
            source.SendMessage("OnBuyBoostYes", new BuyBoostParam { type = type, quantity = quantity });
    }

    public void OnButtonNo()
    {
        UIMgr.Close(name);
    }
}
