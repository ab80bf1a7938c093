/*
 * Works like UIMsgBoxOK but with two callbacks. OnUIOpening reads a Param from the UIHelper
 * payload under "param" and localizes title and message through UIMsgBoxOK.Loc. Yes and No each
 * close the box, then run their own callback if it is set.
 */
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

    private void OnUIOpening()
    {
        // Stored so the button handlers can reach the callbacks after opening.
        param = (Param)GetComponent<UIHelper>().GetPayload()["param"];
        if (textTitle != null)
        {
            textTitle.text = UIMsgBoxOK.Loc(param.title);
        }
        if (textMessage != null)
        {
            textMessage.text = UIMsgBoxOK.Loc(param.message);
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
