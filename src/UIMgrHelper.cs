using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// Opens screens that take a standard payload.
/// </summary>
public static class UIMgrHelper
{
	public static void OpenStore(StoreConfig.Item.Type tab, string source)
	{
		Dictionary<string, object> payload = new Dictionary<string, object>();
		payload.Add("tab", tab);
		payload.Add("source", source);
		UIMgr.Open("UIStore", payload);
	}
}
