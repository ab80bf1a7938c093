/// <summary>
/// Ids for Torrobex.Game.EventMgr.Send.
/// </summary>
public static class EventType
{
    public const int MapButtonClick = 1;
    public const int OnBubbleShoot = 2;
}
