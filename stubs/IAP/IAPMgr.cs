// Stand-in for the app-store billing boundary (Unity IAP wrapper). The store's catalogue comes
// from stubs/IAP/products.json (copied to the output). A purchase answers unpaid: PurchaseFailed,
// nothing granted. Only a test may make the next purchase paid (SetNextPurchasePaid).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPProduct
{
	public string id;
	/// <summary>JSON of what the product grants, e.g. {"GEM":100}.</summary>
	public string payload;
	public string customData;
	public string locTitle;
	public string locDesc;
	public string violatorSpritePath;
	public decimal price;
	public string currency;

	public string locPrice { get { return price.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency; } }
}

public class IAPMgr
{
	public static IAPMgr Instance { get; } = new IAPMgr();

	public readonly List<IAPProduct> products;

	public event Action<PurchaseEventArgs> PurchaseSuccess;
	public event Action<Product, PurchaseFailureReason> PurchaseFailed;
	public event Action OnInitializeSuccess;

	private static bool nextPurchasePaid;

	private IAPMgr()
	{
		string path = Path.Combine(AppContext.BaseDirectory, "stubs", "IAP", "products.json");
		products = JsonConvert.DeserializeObject<List<IAPProduct>>(File.ReadAllText(path));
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
			p == null ? null : new ProductMetadata(p.price, p.currency),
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
