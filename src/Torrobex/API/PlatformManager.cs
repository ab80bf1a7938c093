using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Altitude;
using Torrobex.Game;
using Torrobex.API.Response;

namespace Torrobex.API
{
  /// <summary>
  /// Sends requests to the platform server at PlatformConfig's AltitudeURL and calls back on the
  /// game's frame loop (a coroutine on CRHolder waits for the reply).
  /// </summary>
  public class PlatformManager
  {
    public enum ForcedMboxParams
    {
      None,
      ForceReal,
      ForceUnreal
    }

    private static PlatformManager instance = null;

    public static PlatformManager Instance
    {
      get
      {
        if (null == instance)
        {
          instance = new PlatformManager();
        }
        return instance;
      }
    }

    /// <summary>
    /// authed requests carry the access token and the player's session id. With refreshToken a
    /// missing or expired access token is first fetched with the client credentials. The returned
    /// request is sent once the token is there; callback may be null.
    /// </summary>
    public HTTP.Request CallApiRequest(string endpoint, WWWForm form, string method, Action<HTTP.Request, ApiResponse> callback, bool authed, bool refreshToken)
    {
      HTTP.Request request = new HTTP.Request(method, Url(endpoint), form);
      request.SetHeader("X-App-Version", Application.version);
      CRHolder.Instance.StartCoroutine(Run(request, endpoint, callback, authed, refreshToken));
      return request;
    }

    IEnumerator Run(HTTP.Request request, string endpoint, Action<HTTP.Request, ApiResponse> callback, bool authed, bool refreshToken)
    {
      ApiResponse apiResponse;
      if (authed)
      {
        if (refreshToken && (string.IsNullOrEmpty(PlatformData.accessToken) || PlatformData.accessTokenExpiry <= Now()))
        {
          WWWForm frm = new WWWForm();
          frm.AddField("client_id", PlatformConfig.Instance.ClientID);
          frm.AddField("client_secret", PlatformConfig.Instance.ClientSecret);
          frm.AddField("username", PlatformConfig.Instance.Username);
          frm.AddField("password", PlatformConfig.Instance.Password);
          HTTP.Request tokenRequest = new HTTP.Request("POST", Url("/token/"), frm);
          tokenRequest.Send();
          while (!tokenRequest.isDone)
          {
            yield return null;
          }

          apiResponse = ToApiResponse(tokenRequest);
          if (apiResponse != ApiResponse.Success)
          {
            Log.Debug("{0} {1}: token {2} {3}", request.method, endpoint, apiResponse, tokenRequest.exception?.Message);
            if (callback != null)
            {
              callback(request, apiResponse);
            }
            yield break;
          }

          var dictToken = Json.Deserialize(tokenRequest.response.Text) as Dictionary<string, object>;
          PlatformData.accessToken = (string)dictToken["access_token"];
          PlatformData.accessTokenExpiry = (int)Now() + Convert.ToInt32(dictToken["expires_in"]);
          PlatformData.Save();
        }
        request.SetHeader("Authorization", "Bearer " + PlatformData.accessToken);
        request.SetHeader("X-Session-Id", PlatformData.sessionID);
      }

      request.Send();
      while (!request.isDone)
      {
        yield return null;
      }

      apiResponse = ToApiResponse(request);
      Log.Debug("{0} {1}: {2} {3}", request.method, endpoint, apiResponse, request.exception?.Message);
      // A refused token is dropped so the next authed request fetches a new one.
      if (apiResponse == ApiResponse.AccessTokenInvalid)
      {
        PlatformData.accessToken = string.Empty;
        PlatformData.Save();
      }
      if (callback != null)
      {
        callback(request, apiResponse);
      }
    }

    static string Url(string endpoint)
    {
      return PlatformConfig.Instance.AltitudeURL.TrimEnd('/') + endpoint;
    }

    static long Now()
    {
      return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    // No reply (server down, connection refused) is a failure.
    static ApiResponse ToApiResponse(HTTP.Request request)
    {
      if (null == request.response)
      {
        return ApiResponse.Failed;
      }

      switch (request.response.status)
      {
        case 401: return ApiResponse.AccessTokenInvalid;
        case 403: return ApiResponse.SessionInvalid;
        case 426: return ApiResponse.IncompatibleVersion;
        case 503: return ApiResponse.ServerMaintenance;
        case 504: return ApiResponse.GatewayTimeout;
      }
      return request.response.status >= 200 && request.response.status < 300 ? ApiResponse.Success : ApiResponse.Failed;
    }
  }
}

namespace Torrobex.API.Response
{
  public enum ApiResponse
  {
    Success,
    Failed,
    AccessTokenInvalid,
    SessionInvalid,
    GatewayTimeout,
    ServerMaintenance,
    IncompatibleVersion
  }

  public enum VerifyResponse
  {
    None,
    Valid,
    Invalid
  }

  [Flags]
  public enum MysteryBoxResponse
  {
    None = 0,
    Subbed = 1,
    Real = 2
  }
}
