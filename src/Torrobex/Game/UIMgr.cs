/*
 * Open loads a prefab from Resources, clones it, stores the payload on its UIHelper and pushes it
 * onto a static list. It then sends OnUIOpening at once, and OnUIOpen and OnGainFocus a frame
 * later. Close sends OnUIClosing, removes the screen, sends OnUIClose, destroys it, and gives
 * focus to whichever screen is then on top. Each public entry point prunes destroyed entries
 * first, directly or through Open or Close. Screens are matched by GameObject name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Torrobex.Game {
/// <summary>
/// Opens screens by prefab name and keeps them in a stack, the last opened on top. Screens are
/// scene objects: a scene load drops them without any close message.
/// </summary>
public static class UIMgr
{
    private static List<UIHelper> stack = new List<UIHelper>();

    public static bool HasFullScreenActive
    {
        get
        {
            Prune();
            foreach (UIHelper h in stack)
            {
                if (h.isFullScreen)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static Canvas Open(string uiName, Dictionary<string, object> payload = null)
    {
        Prune();
        GameObject prefab = Resources.Load<GameObject>(uiName);
        // Awake of the screen may look for these, so the prefab carries them before cloning.
        if (prefab.GetComponent<Canvas>() == null)
        {
            prefab.AddComponent<Canvas>();
        }
        if (prefab.GetComponent<UIHelper>() == null)
        {
            prefab.AddComponent<UIHelper>();
        }

        GameObject go = Object.Instantiate(prefab);
        // The clone is renamed to the prefab name, without the "(Clone)" suffix, so that Find,
        // IsTopLayerUI, CloseAll's keep list and UIHelper.OnButtonClose all match it by that name.
        go.name = uiName;
        UIHelper helper = go.GetComponent<UIHelper>();
        helper.SetPayload(payload);
        // The screen is pushed before OnUIOpening, so its handler already sees itself as open and
        // on top.
        stack.Add(helper);

        go.SendMessage("OnUIOpening", null, SendMessageOptions.DontRequireReceiver);
        helper.StartCoroutine(OpenCR(helper));
        return go.GetComponent<Canvas>();
    }

    // The screen counts as open once its first frame (and Start) has run.
    private static IEnumerator OpenCR(UIHelper helper)
    {
        yield return null;
        helper.SendMessage("OnUIOpen", null, SendMessageOptions.DontRequireReceiver);
        // If two screens open in the same frame, only the later one gets focus: after Open A then
        // Open B, A's coroutine finds B on top and skips OnGainFocus.
        if (IsTop(helper))
        {
            helper.SendMessage("OnGainFocus", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void Close(string uiName)
    {
        Prune();
        UIHelper helper = Find(uiName);
        if (helper == null)
        {
            return;
        }
        // This is checked before removal, because afterwards the stack has a new top.
        bool wasTop = IsTop(helper);
        Close(helper);
        if (wasTop)
        {
            GiveFocus();
        }
    }

    // Close runs no animation here, so both close at once.
    public static void CloseImmediate(string uiName)
    {
        Close(uiName);
    }

    // keep: names left open (null closes every screen).
    public static void CloseAll(string[] keep)
    {
        Prune();
        // Focus is given only if the top changes. With stack [A,B,C] and keep {A,C}, only B closes
        // and C keeps its focus; with keep {A}, both B and C close and A gets OnGainFocus.
        UIHelper top = stack.Count > 0 ? stack[stack.Count - 1] : null;
        foreach (UIHelper helper in stack.ToArray())
        {
            // Contains skips any screen that an earlier close handler already closed, so it is not
            // messaged twice.
            if (stack.Contains(helper) && (keep == null || System.Array.IndexOf(keep, helper.name) < 0))
            {
                Close(helper);
            }
        }
        Prune();
        if (stack.Count > 0 && stack[stack.Count - 1] != top)
        {
            GiveFocus();
        }
    }

    public static bool IsOpen(string uiName)
    {
        Prune();
        return Find(uiName) != null;
    }

    public static bool IsTopLayerUI(string uiName)
    {
        Prune();
        return stack.Count > 0 && stack[stack.Count - 1].name == uiName;
    }

    public static void MsgBoxOK(UIMsgBoxOK.Param param)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("param", param);
        Open("UIMsgBoxOK", payload);
    }

    public static void MsgBoxYesNo(UIMsgBoxYesNo.Param param)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("param", param);
        Open("UIMsgBoxYesNo", payload);
    }

    private static UIHelper Find(string uiName)
    {
        // The search runs from the top, so the newest of two screens with the same name is the one
        // found.
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            if (stack[i].name == uiName)
            {
                return stack[i];
            }
        }
        return null;
    }

    private static void Close(UIHelper helper)
    {
        // OnUIClosing is sent while the screen is still in the stack. Destroy takes effect at the
        // end of the frame, so OnUIClose still reaches the object.
        helper.SendMessage("OnUIClosing", null, SendMessageOptions.DontRequireReceiver);
        stack.Remove(helper);
        helper.SendMessage("OnUIClose", null, SendMessageOptions.DontRequireReceiver);
        Object.Destroy(helper.gameObject);
    }

    private static void GiveFocus()
    {
        if (stack.Count > 0)
        {
            stack[stack.Count - 1].SendMessage("OnGainFocus", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    private static bool IsTop(UIHelper helper)
    {
        return stack.Count > 0 && stack[stack.Count - 1] == helper;
    }

    // Drops screens that went with their scene.
    private static void Prune()
    {
        // Unity's overloaded == makes a destroyed component compare equal to null.
        stack.RemoveAll(h => h == null);
    }
}
}
