using System;
using System.Collections;
using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// The player's quests. list stays null until Reset or LoadList builds it from QuestConfig.
/// </summary>
public static class QuestMgr
{
    public static List<Quest> list;
    public static Action<Quest> onComplete;

    /// <summary>
    /// Counts the event for every unfinished quest of that kind; a quest reaching its target is
    /// passed to onComplete.
    /// </summary>
    public static void TriggerEvent(QuestEvent evt)
    {
        if (list == null)
            return;
        foreach (Quest q in list)
        {
            if (q.evt != evt || q.IsComplete())
                continue;
            q.evtCount++;
            if (q.IsComplete() && onComplete != null)
                onComplete(q);
        }
    }

    public static void Reset()
    {
        list = new List<Quest>();
        QuestConfig config = QuestConfig.Instance;
        if (config == null)
            return;
        foreach (Quest q in config.quests)
            list.Add(q.Clone());
    }

    /// <summary>
    /// Fresh quests, then saved entries matched to them by id.
    /// </summary>
    public static void LoadList(IList saved)
    {
        Reset();
        if (saved == null)
            return;
        foreach (object o in saved)
        {
            IDictionary d = o as IDictionary;
            if (d == null)
                continue;
            string id = null;
            SaveUtil.Assign(d, "id", ref id);
            Quest q = list.Find(delegate(Quest x) { return x.id == id; });
            if (q != null)
                q.LoadDictionary(d);
        }
    }

    public static IList ToList()
    {
        List<object> saved = new List<object>();
        if (list != null)
        {
            foreach (Quest q in list)
                saved.Add(q.ToDictionary());
        }
        return saved;
    }
}
