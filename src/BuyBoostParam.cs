/// <summary>
/// A confirmed boost purchase: the store item id and how many.
/// </summary>
public class BuyBoostParam
{
	public string type;
	public int quantity;
}
