using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

/// <summary>
/// Refills lives to the maximum for the gems of the store's LIFE_REFILL item; with too few gems
/// the gem store opens and nothing is bought.
/// </summary>
public class UIBuyLives : MonoBehaviour
{
    [SerializeField] private Text textCost;

    private const string ITEM_ID = "LIFE_REFILL";

    private void OnUIOpening()
    {
        StoreConfig.Item item = StoreConfig.Instance.GetItem(ITEM_ID);
        if (textCost != null && item != null)
            textCost.text = item.cost.ToString();
    }

    public void OnButtonBuy()
    {
        StoreConfig.Item item = StoreConfig.Instance.GetItem(ITEM_ID);
        if (item == null)
            return;
        if (PlayerData.inventory.Get("GEM") < item.cost)
        {
            UIMgrHelper.OpenStore(StoreConfig.Item.Type.Gems, name);
            return;
        }

        PlayerData.inventory.Inc("GEM", -item.cost);
        PlayerData.gemsSpent.Increment(item.cost);
        PlayerData.livesBought.Increment(1);
        PlayerData.SetLife(PlayerData.GetLifeMax());
        GameUtilSGX.BuyItemEvent(ITEM_ID, name);
        PlayerData.Save();
        UIMgr.Close(name);
    }

    public void OnButtonClose()
    {
        UIMgr.Close(name);
    }
}
