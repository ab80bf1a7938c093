/*
 * Wraps the game's server calls and the handling of their errors. Each request method builds an
 * endpoint path and a WWWForm, then passes them with an HTTP verb to
 * PlatformManager.Instance.CallApiRequest. When a callback is given, an intermediate handler
 * checks the ApiResponse, parses the JSON body with Json.Deserialize and passes typed values on.
 * HandleApiError turns failure statuses into error boxes that restart the game. PlayerCreate and
 * PlayerVerify write the player and session IDs into PlatformData, and a PlayerPrefs flag records
 * whether player data still needs syncing.
 */
using Torrobex.API;
using Torrobex.API.Response;
using System;
using System.Collections.Generic;
using UnityEngine;
using Altitude;
using Torrobex.Game;

public class APIMgr {

	#region ____PUBLIC_METHODS_AND_SUBROUTINES____

	/// <summary>
	/// Maps a failed status to a localized error box whose OK action restarts the game, so each
	/// listed error ends the current session. Statuses not listed, such as Success, show nothing.
	/// For IncompatibleVersion the OK handler opens the app's store page URL before restarting.
	/// </summary>
	public static void HandleApiError(ApiResponse apiResponse)
	{
		switch (apiResponse) {
			case ApiResponse.AccessTokenInvalid: 	ErrorMsgBox ("Lantevia/ErrInvalidAccessToken");	break;
			case ApiResponse.SessionInvalid: 		ErrorMsgBox ("Lantevia/ErrInvalidSession");		break;
			case ApiResponse.GatewayTimeout: 		ErrorMsgBox ("Lantevia/ErrGatewayTimeout");		break;
			case ApiResponse.ServerMaintenance: 	ErrorMsgBox ("Lantevia/ErrServerMaintenance");	break;
			case ApiResponse.Failed: 				ErrorMsgBox ("Lantevia/ErrGenericFailure");		break;
		    case ApiResponse.IncompatibleVersion:
			    UIMsgBoxOK.Open ("Lantevia/ErrIncompatibleVer", string.Empty, UIMsgBoxOK.Type.Error, () =>
			    {
				    Application.OpenURL("https://play.google.com/store/apps/details?id=com.altitude.zodiacpop");
				    GameUtilSGX.Restart ();
			    });
			    break;
		}
	}

	/// <summary>
	/// Shared by every case except IncompatibleVersion: loc is the localization key used as the
	/// message, the title is empty, and closing the box always restarts.
	/// </summary>
	static void ErrorMsgBox(string loc)
	{
		UIMsgBoxOK.Open (loc, string.Empty, UIMsgBoxOK.Type.Error, () => 
		{ 
			GameUtilSGX.Restart (); 
		});
	}

	#endregion

	#region ____REQUEST_METHODS____

	// Check with the server if the client version is valid.
	// The callback has 2 params:
	//   Altitude.API.Response.ApiResponse = This is the processing status of the request
	//   bool = This value only has meaning if Altitude.API.Response.ApiResponse is Success.
	//          It will hold false if the current game version is incompatible with the server, or vice-versa.
	public static HTTP.Request CheckVersion(System.Action<ApiResponse, bool> callback = null)
	{
		// HTTP method
		string endpoint = "/check_version/";
		WWWForm frm = new WWWForm();
		
		// With no callback the request is sent with a null handler, and the caller only gets the
		// request handle back.
		if (callback == null) {
			return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "GET", null, false, true);
		}

		// Any failed status reports false, so callers must check the status before trusting the
		// flag. On Success the body must hold is_compatible as a boolean, or the lookup or cast
		// throws.
		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request request, ApiResponse apiResponse) => {
			if (apiResponse != ApiResponse.Success) {
				callback(apiResponse, false);
				return;
			}

			var response = request.response;
			var dictVersion = Json.Deserialize(response.Text) as Dictionary<string, object>;
			bool isCompatible = (bool)dictVersion["is_compatible"];
			callback(apiResponse, isCompatible);
		};

		// The two trailing flags are false and true here, as in the trial, create and verify
		// calls; the requests under /player/{id}/ pass true for both.
		return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "GET", intermediateCallback, false, true);
	}

	public static HTTP.Request TrialStatus(string id, System.Action<ApiResponse, bool> callback = null)
	{
		// HTTP method
		string endpoint = "/trial/status/";
		WWWForm frm = new WWWForm();
		// The id is sent as the username field of a POST.
		frm.AddField ("username", id);

		if (callback == null) {
			return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "POST", null, false, true);
		}

		// Follows the CheckVersion pattern but reads trial_valid; failures report false.
		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request request, ApiResponse apiResponse) => {
			if (apiResponse != ApiResponse.Success) {
				callback(apiResponse, false);
				return;
			}

			var response = request.response;
			var dictTrial = Json.Deserialize(response.Text) as Dictionary<string, object>;
			bool valid = (bool)dictTrial["trial_valid"];
			callback(apiResponse, valid);
		};

		return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "POST", intermediateCallback, false, true);
	}

	public static HTTP.Request PlayerCreate(string playerId, System.Action<ApiResponse> callback = null, bool isChargedResend = false)
	{
		// The ID is stored and saved before the request goes out, so it stays in PlatformData even
		// if the call fails.
		PlatformData.playerID = playerId;
		PlatformData.Save ();

		WWWForm frm = new WWWForm();
		frm.AddField ("username", playerId);
		// The flag is inverted: a charged resend sends first_resend=0, anything else sends 1.
		frm.AddField ("first_resend", isChargedResend ? 0 : 1);

		if (callback == null) {
			return Torrobex.API.PlatformManager.Instance.CallApiRequest("/player/", frm, "POST", null, false, true);
		}

		// Both branches forward only the status; the body of this endpoint is never parsed.
		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request req, ApiResponse apiResponse) => {
			if (apiResponse != ApiResponse.Success) {
				callback (apiResponse);
				return;
			}

			callback (apiResponse);
		};

		return Torrobex.API.PlatformManager.Instance.CallApiRequest("/player/", frm, "POST", intermediateCallback, false, true);
	}

	/// <summary>
	/// The callback gets None for a failed request, Invalid when the server rejects the code, and
	/// Valid only after the returned session ID has been saved.
	/// </summary>
	public static HTTP.Request PlayerVerify(string playerId, string verificationCode, System.Action<ApiResponse, VerifyResponse> callback = null)
	{
		// HTTP method
		string endpoint = string.Format ("/player/{0}/verify/", playerId);
		WWWForm frm = new WWWForm ();
		frm.AddField ("vcode", verificationCode);

		if (callback == null) {
			return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "POST", null, false, true);
		}

		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request request, ApiResponse apiResponse) => {
			if (apiResponse != ApiResponse.Success) {
				callback(apiResponse, VerifyResponse.None);
				return;
			}

			var response = request.response;
			var dictPlayer = Json.Deserialize(response.Text) as Dictionary<string, object>;
			bool isValid = (bool)dictPlayer["is_valid"];
			if (!isValid) {
				callback(apiResponse, VerifyResponse.Invalid);
				return;
			}

			// session_id is read only when is_valid is true. PlatformData is saved before the
			// callback runs, so the callback can already use the new session.
			string sessionId = (string)dictPlayer["session_id"];
			PlatformData.sessionID = sessionId;
			PlatformData.Save();
			callback(apiResponse, VerifyResponse.Valid);
		};

		return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "POST", intermediateCallback, false, true);
	}

	/// <summary>
	/// Subbed (1) is the only member; it is tested with a bitwise AND when the query is built.
	/// </summary>
	[Flags]
	public enum ForcedParams
	{
		Subbed = 1
	}

	// Check the status of a Player.
	// The callback has 3 params:
	//   Altitude.API.Response.ApiResponse = This is the processing status of the request
	//   bool = This value only has meaning if Altitude.API.Response.ApiResponse is Success.
	//          It will hold true if the player subscription is set as valid, or false if otherwise.
	//   Dictionary<string, object> = The player's game data as returned by the server.
	public static HTTP.Request PlayerIsSubscribed(string playerId, APIMgr.ForcedParams forcedParams, 
		System.Action<ApiResponse, bool, Dictionary<string, object>> callback = null)
	{
		// HTTP method
		string endpoint = string.Format ("/player/{0}/is_subbed/", playerId);

		WWWForm frm = new WWWForm();

		List<String> frmParams = new List<String> ();
		// Each set flag adds one query pair. With Subbed set, the endpoint for player p1 becomes
		// /player/p1/is_subbed/?force_subbed=1; with no flags, no query string is added.
		if ((forcedParams & ForcedParams.Subbed) > 0) {
			frmParams.Add ("force_subbed=1");
		}

		if (frmParams.Count > 0) {
			endpoint = string.Format ("{0}?{1}", endpoint, string.Join ("&", frmParams.ToArray ()));
		}
	
		if (callback == null) {
			return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "GET", null, true, true);
		}

		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request request, ApiResponse apiResponse) => {
			if (apiResponse != ApiResponse.Success) {
				callback(apiResponse, false, null);
				return;
			}

			var response = request.response;
			var dictStatus = Json.Deserialize(response.Text) as Dictionary<string, object>;
			// The body nests two objects: subscription.is_subscribed gives the flag, and game_data
			// is passed on as a dictionary without further parsing. A missing subscription key
			// makes the lookup throw.
			var dictSub = dictStatus["subscription"] as Dictionary<string, object>;
			var dictGameData = dictStatus["game_data"] as Dictionary<string, object>;
			bool isSubscribed = (bool)dictSub["is_subscribed"];

			callback(apiResponse, isSubscribed, dictGameData);
		};

		return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "GET", intermediateCallback, true, true);
	}


	// Upload the current Player state (as JSON) and session meta data to the server.
	// The callback has 2 params:
	//   Altitude.API.Response.ApiResponse = This is the processing status of the request
	//   HTTP.Response = Holds the raw processed JSON from the server (which could be whatever)
	public static HTTP.Request PlayerSync(string playerID, System.Action<ApiResponse, HTTP.Response> callback = null)
	{
		// HTTP method

		string endpoint = string.Format ("/player/{0}/", playerID);
		WWWForm frm = new WWWForm();
		// The whole local player state is serialized into one JSON string, so the upload holds
		// PlayerData as it was when this method ran.
		frm.AddField ("game_data", Json.Serialize(PlayerData.ToDictionary()));
		
		if (callback == null) {
			return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "PUT", null, true, true);
		}

		// Unlike the other requests, the callback runs on every status with the raw response, so
		// parsing and error checks are left to the caller.
		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request request, ApiResponse apiResponse) => {
			if (callback != null) {
				callback(apiResponse, request.response);
			}
		};

		// returns the request handle;
		return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "PUT", intermediateCallback, true, true);
	}


	// Check the availability of the Mystery Box
	// The callback has 2 params:
	//   Altitude.API.Response.ApiResponse = This is the processing status of the request
	//   Altitude.API.Response.MysteryBoxAvailability = A way to indicate to the player if the Mystery Box is available.
    public static HTTP.Request PlayerMysteryBox(string playerId, Torrobex.API.PlatformManager.ForcedMboxParams forcedParams,
		System.Action<ApiResponse, MysteryBoxResponse> callback = null)
	{
		// HTTP method

		string endpoint = string.Format ("/player/{0}/mbox/", playerId);
		WWWForm frm = new WWWForm();

		// ForceReal appends force_unreal=0 and ForceUnreal appends force_unreal=1; any other value
		// leaves the endpoint without a query.
		switch (forcedParams) {
			case Torrobex.API.PlatformManager.ForcedMboxParams.ForceReal : 
				endpoint = string.Format ("{0}?force_unreal=0", endpoint);
				break;
			case Torrobex.API.PlatformManager.ForcedMboxParams.ForceUnreal : 
				endpoint = string.Format ("{0}?force_unreal=1", endpoint);
				break;
			default : break;
		}

        if (callback == null) {

            return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "GET", null, true, true);
		}

		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request request, ApiResponse apiResponse) => {
			if (apiResponse != ApiResponse.Success) {
				callback(apiResponse, MysteryBoxResponse.None);
				return;
			}

			var response = request.response;
			var dict = Json.Deserialize(response.Text) as Dictionary<string, object>;

			// Missing keys count as false, so an empty object yields None even on Success.
			bool isSubbed = dict.ContainsKey("is_subscribed") ? (bool)dict["is_subscribed"] : false;
			bool isReal = dict.ContainsKey("is_real") ? (bool)dict["is_real"] : false;

			// The flags combine: both true gives Subbed | Real, and is_real alone gives Real.
			var mbResp = MysteryBoxResponse.None;

			if (isSubbed)
				mbResp |= MysteryBoxResponse.Subbed;
			if (isReal)
				mbResp |= MysteryBoxResponse.Real;	

			callback(apiResponse, mbResp);
		};

		return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "GET", intermediateCallback, true, true);
	}

	public static HTTP.Request PlayerGetNotifications(string playerId, System.Action<ApiResponse, Dictionary<string,object>> callback = null)
	{
		// HTTP method

		string endpoint = string.Format ("/player/{0}/notifs/", playerId);
		WWWForm frm = new WWWForm();
		
		if (callback == null) {
			return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "GET", null, true, true);
		}
		
		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request request, ApiResponse apiResponse) => {
			if (apiResponse != ApiResponse.Success) {
				// On failure the dictionary is null. On Success it is the whole parsed body, which
				// the as-cast also turns into null if the body is not a JSON object.
				callback(apiResponse, null);
				return;
			}

			var response = request.response;
			var dictNotifList = Json.Deserialize(response.Text) as Dictionary<string, object>;
			callback(apiResponse, dictNotifList);
		};

		return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "GET", intermediateCallback, true, true);
	}

	public static HTTP.Request PlayerMarkNotifications(string playerId, int[] notificationIds, System.Action<ApiResponse, Dictionary<string,object>> callback)
	{
		// HTTP method

		string endpoint = string.Format ("/player/{0}/notifs/mark_read/", playerId);
		WWWForm frm = new WWWForm();
		// The IDs go in one comma-separated field: {3, 7, 12} becomes "3,7,12", and an empty array
		// sends an empty string.
		frm.AddField ("read_notifs", string.Join(",", Array.ConvertAll(notificationIds, i => i.ToString())));
		
		if (callback == null) {
			return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "POST", null, true, true);
		}
		
		Action<HTTP.Request, ApiResponse> intermediateCallback = (HTTP.Request request, ApiResponse apiResponse) => {
			if (apiResponse != ApiResponse.Success) {
				callback(apiResponse, null);
				return;
			}
			
			var response = request.response;
			var dictNotifList = Json.Deserialize(response.Text) as Dictionary<string, object>;
			callback(apiResponse, dictNotifList);
		};

		return Torrobex.API.PlatformManager.Instance.CallApiRequest(endpoint, frm, "POST", intermediateCallback, true, true);
	}
	#endregion

	#region ____OTHER_METHODS____

	// Cache a flag indicating that data should be synced.
	public static void SyncSetDirty(bool isDirty)
	{
		// The flag is stored as 1 or 0 and written out at once with PlayerPrefs.Save, so it
		// persists even if the app ends before PlayerPrefs would otherwise be saved.
		PlayerPrefs.SetInt ("rDataIsDirty", isDirty ? 1 : 0);
		PlayerPrefs.Save ();
	}

	// Check the flag indicating that data should be synced.
	public static bool IsSyncDirty()
	{
		// A key that was never set reads as 0, so a fresh install reports not dirty.
		return PlayerPrefs.GetInt ("rDataIsDirty") == 1;
	}

	#endregion

	#region ____PRIVATE_METHODS____

	/// <summary>
	/// Falls back to default(T), such as false, 0 or null, when the key is missing.
	/// </summary>
	private T GetDictVal<T>(Dictionary<string, object> source, string key)
	{
		return GetDictVal<T>(source, key, default(T));
	}

	/// <summary>
	/// Returns defaultValue when the key is absent. A present value is cast to T, which throws
	/// InvalidCastException if the stored object is not a T.
	/// </summary>
	private T GetDictVal<T>(Dictionary<string, object> source, string key, T defaultValue)
	{
		if (!source.ContainsKey (key)) {
			return defaultValue;
		}

		T val = (T)source [key];
		return val;
	}

	#endregion

}
