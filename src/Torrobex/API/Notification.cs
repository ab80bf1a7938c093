/*
 * Holds one immutable server notification and works out how long it stays valid on the local
 * clock. GetNotificationType maps a wire code to the Type enum. RemainingTime combines the
 * server-reported expiry and server time with the local time that has passed since the
 * notification was retrieved.
 */
using System;

namespace Torrobex.API
{
  public class Notification
  {
    public enum Type
    {
      Announcement = 0,
      CurrencyReward = 1,
      ItemReward = 2,
    }

    public readonly int id;
    public readonly Type type;
    public readonly string title;
    public readonly string message;
    public readonly string timestamp;
    public readonly DateTime expiry;
    public readonly DateTime serverTime;
    public readonly string attachmentCode;
    public readonly int attachmentAmount;
    public readonly DateTime retrievalTime;

    public Notification(int id, Type type, string title, string message, string timestamp, DateTime expiry, DateTime serverTime, string attachmentCode, int attachmentAmount, DateTime retrievalTime)
    {
      this.id = id;
      this.type = type;
      this.title = title;
      this.message = message;
      this.timestamp = timestamp;
      this.expiry = expiry;
      this.serverTime = serverTime;
      this.attachmentCode = attachmentCode;
      this.attachmentAmount = attachmentAmount;
      this.retrievalTime = retrievalTime;
    }

    /// <summary>
    /// Unknown or null codes fall back to Announcement, the same result as "anno".
    /// </summary>
    public static Type GetNotificationType(string code)
    {
      switch (code)
      {
        case "cure":
          return Type.CurrencyReward;
        case "anno":
          return Type.Announcement;
        case "itre":
          return Type.ItemReward;
        default:
          return Type.Announcement;
      }
    }

    public TimeSpan RemainingTime
    {
      get
      {
        // Server time left minus local time elapsed: expiry 10:00, server time 09:00, retrieved 5
        // minutes ago gives 55 minutes. The result goes negative once expired.
        return this.expiry - this.serverTime - (DateTime.Now - this.retrievalTime);
      }
    }
  }
}
