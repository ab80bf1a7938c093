/// <summary>
/// A real-money product as the billing side lists it.
/// </summary>
public class IAPProduct
{
	public string id;
	// JSON of what the product grants, e.g. {"GEM":100}.
	public string payload;
	public string customData;
	public string locTitle;
	public string locDesc;
	public string locPrice;
	public string violatorSpritePath;
}
