using UnityEngine;
using System.Collections.Generic;

namespace Torrobex.Game {
/// <summary>
/// Sits on every screen that UIMgr opens and carries what the opener handed over.
/// </summary>
public class UIHelper : MonoBehaviour
{
    public bool isFullScreen;

    private Dictionary<string, object> payload;

    public Dictionary<string, object> GetPayload()
    {
        return payload;
    }

    public void SetPayload(Dictionary<string, object> payload)
    {
        this.payload = payload;
    }

    // Buttons of a screen that has no handler of its own for them.
    public void OnButtonClose()
    {
        UIMgr.Close(this.name);
    }

    public void OpenUI(string uiName)
    {
        UIMgr.Open(uiName);
    }
}
}
