using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// Shows the gems a purchase brought ("gems" in the payload) while PlayerData.IAPSuccessCR waits,
/// then closes itself.
/// </summary>
public class UIBuyFanfare : MonoBehaviour
{
    [SerializeField] private Text textGems;
    [SerializeField] private float duration = 2.5f;

    private void OnUIOpening()
    {
        Dictionary<string, object> payload = GetComponent<UIHelper>().GetPayload();
        if (textGems != null && payload != null && payload.ContainsKey("gems"))
            textGems.text = "+" + payload["gems"];
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(duration);
        UIMgr.Close(name);
    }
}
