/// <summary>
/// Where the settings screen's outside links point.
/// </summary>
public interface ILinks
{
	string GetContactUrl();
	string GetStoreUrl();
}
