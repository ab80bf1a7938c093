/*
 * The static Open overloads wrap the message, title and callback in a Param and hand it to
 * UIMgr.MsgBoxOK. When the screen opens, OnUIOpening expects that Param in its UIHelper payload
 * under "param" and localizes both texts through Loc. OK closes the box before running the
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Torrobex.Game {
/// <summary>
/// A modal with one OK button. The message is a loc term or text already translated.
/// </summary>
public class UIMsgBoxOK : MonoBehaviour
{
    public class Param
    {
        public string title;
        public string message;
        public Action onOK;
    }

    public enum Type
    {
        Normal,
        Error,
    }

    [SerializeField] private Text textTitle;
    [SerializeField] private Text textMessage;

    private Param param;

    public static void Open(string message)
    {
        Open(message, string.Empty, Type.Normal, null);
    }

    public static void Open(string message, Action onOK)
    {
        Open(message, string.Empty, Type.Normal, onOK);
    }

    public static void Open(string message, string title, Type type, Action onOK)
    {
        UIMgr.MsgBoxOK(new Param { title = title, message = message, onOK = onOK });
    }

    // Title and message may be unset when LocConfig is missing.
    internal static string Loc(string term)
    {
        // A null or empty term gives empty text without a lookup. UIMsgBoxYesNo uses this too.
        return string.IsNullOrEmpty(term) ? string.Empty : I2LocUtil.Get(term);
    }

    private void OnUIOpening()
    {
        // The payload must hold a Param under "param", or the lookup or cast throws. The field
        // keeps it for OnButtonOK.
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

    public void OnButtonOK()
    {
        // The callback therefore runs with this box already closed.
        UIMgr.Close(name);
        if (param.onOK != null)
        {
            param.onOK();
        }
    }
}
}
