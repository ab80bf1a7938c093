// Stand-in for Unity IAP's data types (UnityEngine.Purchasing), as plain constructible classes.
namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Only three failure reasons exist here; Unity IAP's enum has more, such as
	/// PurchasingUnavailable and Unknown.
	/// </summary>
	public enum PurchaseFailureReason { PaymentDeclined, ProductUnavailable, UserCancelled }

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductDefinition(string id) { this.id = id; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public ProductMetadata(decimal localizedPrice, string isoCurrencyCode)
		{
			this.localizedPrice = localizedPrice;
			this.isoCurrencyCode = isoCurrencyCode;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>Null until the product is paid.</summary>
		public string receipt { get; private set; }
		public Product(ProductDefinition definition, ProductMetadata metadata, string receipt)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.receipt = receipt;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
	}
}
