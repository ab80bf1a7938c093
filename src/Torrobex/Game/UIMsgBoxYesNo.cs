using UnityEngine;
using UnityEngine.UI;
using System;

namespace Torrobex.Game {
/// <summary>
/// A modal asking yes or no; each button calls its callback after closing.
/// </summary>
public class UIMsgBoxYesNo : MonoBehaviour
{
    public class Param
    {
        public string title;
        public string message;
        public Action onYes;
        public Action onNo;
    }

    [SerializeField] private Text textTitle;
    [SerializeField] private Text textMessage;

    private Param param;

    // Title and message may be unset when LocConfig is missing.
    private static string Loc(string term)
    {
        return string.IsNullOrEmpty(term) ? string.Empty : I2LocUtil.Get(term);
    }

    private void OnUIOpening()
    {
        param = (Param)GetComponent<UIHelper>().GetPayload()["param"];
        if (textTitle != null)
        {
            textTitle.text = Loc(param.title);
        }
        if (textMessage != null)
        {
            textMessage.text = Loc(param.message);
        }
    }

    public void OnButtonYes()
    {
        UIMgr.Close(name);
        if (param.onYes != null)
        {
            param.onYes();
        }
    }

    public void OnButtonNo()
    {
        UIMgr.Close(name);
        if (param.onNo != null)
        {
            param.onNo();
        }
    }
}
}
