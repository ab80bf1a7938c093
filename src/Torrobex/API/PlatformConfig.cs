/*
 * Stores per-environment connection settings in a Unity asset and exposes the set chosen by the
 * server field. Instance lazily loads the asset named PlatformConfig from a Resources folder.
 * Every accessor property reads through ActiveDetails, so changing server switches all returned
 * values at once.
 */
using System;
using UnityEngine;

namespace Torrobex.API
{
  [CreateAssetMenu(fileName= "Assets/Resources/PlatformConfig", menuName="Altitude Config/Platform/Create Config")]
  public class PlatformConfig : ScriptableObject
  {
    [Serializable]
    public class Details
    {
      public string altitudeURL;
      public string username;
      public string password;
      public string clientID;
      public string clientSecret;
      public string assetBundleURL;
    }

    public enum Server
    {
      Development,
      Staging,
      Production
    }

    /// <summary>
    /// Cached after the first successful load; if no asset is found it stays null and the load is
    /// retried on each access.
    /// </summary>
    private static PlatformConfig instance = null;

    public static PlatformConfig Instance
    {
      get
      {
        if (null == instance)
        {
          instance = Resources.Load<PlatformConfig>("PlatformConfig");
        }
        return instance;
      }
    }

    public Server server;

    public Details developmentDetails;
    public Details stagingDetails;
    public Details productionDetails;

    /// <summary>
    /// Any server value other than Development or Staging, including an out-of-range cast, resolves
    /// to productionDetails.
    /// </summary>
    public Details ActiveDetails
    {
      get
      {
        switch(server)
        {
          case Server.Development:
            return developmentDetails;
          case Server.Staging:
            return stagingDetails;
          default:
            return productionDetails;
        }
      }
    }

    /// <summary>
    /// These accessors only forward to the matching field of whichever Details ActiveDetails
    /// selects.
    /// </summary>
    public string AltitudeURL
    {
      get
      {
        return ActiveDetails.altitudeURL;
      }
    }

    public string Username
    {
      get
      {
        return ActiveDetails.username;
      }
    }

    public string Password
    {
      get
      {
        return ActiveDetails.password;
      }
    }

    public string ClientID
    {
      get
      {
        return ActiveDetails.clientID;
      }
    }

    public string ClientSecret
    {
      get
      {
        return ActiveDetails.clientSecret;
      }
    }

    public string AssetBundleURL
    {
      get
      {
        return ActiveDetails.assetBundleURL;
      }
    }
  }
}
