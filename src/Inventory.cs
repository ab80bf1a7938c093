using System;
using System.Collections;
using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// Item id to amount. An id that was never set reads as 0. A max above 0 caps the amount.
/// </summary>
public class Inventory
{
    class Item
    {
        public string id;
        public SecureInt amount = new SecureInt(0);
        public int max;
    }

    List<Item> items = new List<Item>();

    public event Action OnChanged;

    public Inventory(string[] ids)
    {
        foreach (string id in ids)
            items.Add(new Item { id = id });
    }

    Item Find(string id)
    {
        return items.Find(delegate(Item i) { return i.id == id; });
    }

    public int Get(string id)
    {
        Item item = Find(id);
        return item == null ? 0 : item.amount.Get();
    }

    public void AddItem(string id, int amt, int max)
    {
        Item item = Find(id);
        if (item == null)
        {
            item = new Item { id = id };
            items.Add(item);
        }
        item.max = max;
        Store(item, amt);
    }

    /// <summary>
    /// An unknown id is added.
    /// </summary>
    public void Set(string id, int amt)
    {
        Item item = Find(id);
        if (item == null)
        {
            AddItem(id, amt, 0);
            return;
        }
        Store(item, amt);
    }

    /// <summary>
    /// Negative amounts spend. An unknown id is added, as with Set.
    /// </summary>
    public void Inc(string id, int amt)
    {
        Set(id, Get(id) + amt);
    }

    void Store(Item item, int amt)
    {
        if (item.max > 0 && amt > item.max)
            amt = item.max;
        item.amount.Set(amt);
        if (OnChanged != null) OnChanged();
    }

    /// <summary>
    /// Entries are matched by id and set; items not in the list keep their amount.
    /// </summary>
    public void LoadList(IList list)
    {
        if (list == null)
            return;
        foreach (object o in list)
        {
            IDictionary d = o as IDictionary;
            if (d == null)
                continue;
            string id = null;
            int amount = 0, max = 0;
            SaveUtil.Assign(d, "id", ref id);
            SaveUtil.Assign(d, "amount", ref amount);
            SaveUtil.Assign(d, "max", ref max);
            if (!string.IsNullOrEmpty(id))
                AddItem(id, amount, max);
        }
    }

    /// <summary>
    /// One dictionary per item with "id", "amount" and "max".
    /// </summary>
    public IList ToList()
    {
        List<object> list = new List<object>();
        foreach (Item item in items)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["id"] = item.id;
            d["amount"] = item.amount.Get();
            d["max"] = item.max;
            list.Add(d);
        }
        return list;
    }
}
