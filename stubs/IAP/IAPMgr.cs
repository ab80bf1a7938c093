// Stand-in for the app-store billing boundary (Unity IAP wrapper). The catalogue is StoreConfig's
// real-money items (cost in cents, USD). A purchase answers unpaid: PurchaseFailed, nothing
// granted. Only a test may make the next purchase paid (SetNextPurchasePaid).
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPMgr
{
	public static IAPMgr Instance { get; } = new IAPMgr();

	public readonly List<IAPProduct> products = new List<IAPProduct>();

	public event Action<PurchaseEventArgs> PurchaseSuccess;
	public event Action<Product, PurchaseFailureReason> PurchaseFailed;
	public event Action OnInitializeSuccess;

	private static bool nextPurchasePaid;

	private IAPMgr()
	{
		foreach (StoreConfig.Item item in StoreConfig.Instance.items)
		{
			if (item.costType != StoreConfig.Item.CostType.Real) continue;
			products.Add(new IAPProduct {
				id = item.id,
				payload = "{\"GEM\":" + item.value + "}",
				locTitle = item.locName,
				locDesc = item.locDesc,
				locPrice = Price(item).ToString("0.00", CultureInfo.InvariantCulture) + " USD",
			});
		}
	}

	private static decimal Price(StoreConfig.Item item)
	{
		return item.cost / 100m;
	}

	/// <summary>For tests only: the next purchase is charged and succeeds.</summary>
	public static void SetNextPurchasePaid()
	{
		nextPurchasePaid = true;
	}

	public IAPProduct GetProductByID(string id)
	{
		return products.Find(p => p.id == id);
	}

	public void InitiatePurchase(string id)
	{
		IAPProduct p = GetProductByID(id);
		bool paid = nextPurchasePaid && p != null;
		nextPurchasePaid = false;
		Product product = new Product(new ProductDefinition(id),
			p == null ? null : new ProductMetadata(Price(StoreConfig.Instance.GetItem(id)), "USD"),
			paid ? JsonConvert.SerializeObject(new { Store = "StandIn", TransactionID = Guid.NewGuid().ToString("N"), Payload = p.payload }) : null);
		Debug.Log("IAP purchase " + id + ": " + (paid ? "paid" : p == null ? "unknown product" : "not paid"));
		if (paid)
		{
			if (PurchaseSuccess != null) PurchaseSuccess(new PurchaseEventArgs(product));
		}
		else if (PurchaseFailed != null)
			PurchaseFailed(product, p == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
	}
}
