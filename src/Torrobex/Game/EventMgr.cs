/*
 * Broadcasts an integer event id and an untyped payload to all handlers on the static OnEvent
 * delegate, and does nothing when none are attached.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

namespace Torrobex.Game {
public static class EventMgr
{
    public static Action<int, object> OnEvent;

    public static void Send(int id, object payload)
    {
        if (EventMgr.OnEvent == null)
        {
            return;
        }
        EventMgr.OnEvent(id, payload);
    }
}
}
