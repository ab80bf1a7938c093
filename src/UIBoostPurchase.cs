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
    private StoreConfig.Item item;
    private int cost;

    private void OnUIOpening()
    {
        Dictionary<string, object> payload = GetComponent<UIHelper>().GetPayload();
        type = (string)payload["type"];
        source = payload["source"] as Component;

        // An early unlock ("EARLY_UNLOCK_" + id) names its item and costs the item's early unlock cost.
        bool early = type.StartsWith("EARLY_UNLOCK_");
        item = StoreConfig.Instance.GetItem(early ? type.Substring("EARLY_UNLOCK_".Length) : type);
        if (item == null)
            return;
        cost = early ? item.earlyUnlockCost : item.cost * quantity;
        if (textTitle != null)
            textTitle.text = I2LocUtil.Get(item.locName);
        if (textCost != null)
            textCost.text = cost.ToString();
        if (icon != null)
            icon.sprite = item.icon;
    }

    public void OnButtonYes()
    {
        UIMgr.Close(name);
        // The buyers pay in gems (level select without a check); too few opens the gem store instead.
        if (item != null && !GameUtilSGX.IsBoostTutorial(type) && PlayerData.inventory.Get("GEM") < cost)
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
