/// <summary>
/// One prize that UIMysteryBoxFound grants: an inventory id ("GEM", "LIFE", "BST_...") and amount.
/// </summary>
public class BoxPrizeResult
{
    public string id;
    public int amount;
}
