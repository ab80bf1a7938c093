using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// Grants a box's prizes as it opens. Payload: "prizes" (List of BoxPrizeResult), or "type" with
/// "count" (and "typeNext", a second prize of the same count); "showClose" (default true) and
/// "allowAd" (default false: no button to watch an ad for another box). No payload: a box's prize
/// drawn from boxPrizes (a dropped box, counted when it fell, or the timed chest).
/// </summary>
public class UIMysteryBoxFound : MonoBehaviour
{
    [SerializeField] private UIPrizeItem[] prizeItems;
    [SerializeField] private GameObject buttonClose;
    [SerializeField] private GameObject buttonAd;
    [SerializeField] private PrizeWeight[] boxPrizes;

    private List<BoxPrizeResult> prizes = new List<BoxPrizeResult>();

    private void OnUIOpening()
    {
        Dictionary<string, object> payload = GetComponent<UIHelper>().GetPayload();
        bool showClose = true;
        bool allowAd = false;
        if (payload == null)
        {
            AddBoxPrize();
        }
        else
        {
            if (payload.ContainsKey("prizes"))
                prizes.AddRange((List<BoxPrizeResult>)payload["prizes"]);
            if (payload.ContainsKey("type"))
                prizes.Add(new BoxPrizeResult { id = (string)payload["type"], amount = (int)payload["count"] });
            if (payload.ContainsKey("typeNext"))
                prizes.Add(new BoxPrizeResult { id = (string)payload["typeNext"], amount = (int)payload["count"] });
            if (payload.ContainsKey("showClose"))
                showClose = (bool)payload["showClose"];
            if (payload.ContainsKey("allowAd"))
                allowAd = (bool)payload["allowAd"];
        }

        for (int i = 0; i < prizes.Count; i++)
        {
            Grant(prizes[i]);
            if (prizeItems != null && i < prizeItems.Length && prizeItems[i] != null)
                prizeItems[i].Fill(IconConfig.Instance.GetIcon(prizes[i].id), prizes[i].amount, false);
        }
        PlayerData.Save();

        if (buttonClose != null)
            buttonClose.SetActive(showClose);
        if (buttonAd != null)
            buttonAd.SetActive(allowAd && AdsUtil.IsAvailable(AdsUtil.Type.AdChest));
    }

    // A weighted prize type, its count weighted within it.
    private void AddBoxPrize()
    {
        if (boxPrizes == null || boxPrizes.Length == 0)
            return;
        List<ValWeight<int>> types = new List<ValWeight<int>>();
        for (int i = 0; i < boxPrizes.Length; i++)
            types.Add(new ValWeight<int> { val = i, weight = (uint)boxPrizes[i].weight });
        PrizeWeight pw = boxPrizes[types.GetRandom()];
        Prize prize = new Prize { Type = pw.type, Count = pw.subWeight.GetRandom() };
        prizes.Add(new BoxPrizeResult { id = prize.TypeID, amount = prize.Count });
    }

    private static void Grant(BoxPrizeResult prize)
    {
        if (prize == null || string.IsNullOrEmpty(prize.id))
            return;
        if (prize.id == "LIFE")
        {
            PlayerData.IncLife(prize.amount);
            return;
        }
        PlayerData.AddItem(prize.id, prize.amount);
        if (prize.id == "GEM")
            PlayerData.gemsLifetime.Increment(prize.amount);
    }

    public void OnButtonOK()
    {
        UIMgr.Close(name);
    }

    // Another box for an ad: whoever opened this one hears the ad's result.
    public void OnButtonAd()
    {
        AdsUtil.WatchAd(AdsUtil.Type.AdChest);
        UIMgr.Close(name);
    }
}
