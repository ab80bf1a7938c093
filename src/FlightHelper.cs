/*
 * Static bridge between the game, the Facebook helper and the Flight SDK. Init subscribes to
 * Facebook login events; a Facebook login becomes LoginWithFB with the Facebook user id as salt,
 * and the first such login pulls the server save and uploads local high scores. Game progress is
 * logged as named events, and friends' results are read back by querying the same event names with
 * a CSV of Facebook ids. Query callbacks fill static caches (highScore, levelReached) or FBHelper
 * user data, then raise the matching event. Shared static flags let only one query of each kind
 * run at a time and track login and silent-load state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Altitude;
using Torrobex.Game;
using Flight;

public class FlightHelper : MonoBehaviour
{
	/// <summary>
	/// Replaced by each successful QueryLevelReachedCB, which clears it and adds one entry per
	/// valid result row.
	/// </summary>
	public static List<PlayerLevelReached> levelReached = new List<PlayerLevelReached>();
	
	/// <summary>
	/// Per-player score cache fed by AddToHighScores, which only raises a stored score, so repeated
	/// queries keep each player's best per level.
	/// </summary>
	private static List<PlayerHighScore> highScore = new List<PlayerHighScore>();
	/// <summary>
	/// -1 means no high score query is running; otherwise it holds the queried level, which
	/// QueryHighScoresCB needs because the result rows do not carry the level.
	/// </summary>
	private static int queryHighScoreLevel = -1;
	
	private static bool queryLevelReachedInProgress = false;
	
	/// <summary>
	/// Key of the save dictionary inside the player's metadata; Save writes it, and Load and
	/// LoadSilentCB read the same key back.
	/// </summary>
	private static string SAVE_DATA_KEY = "save";
	
	
	
	public static event System.Action onHighScoreUpdate;
	/// <summary>
	/// Forwards to the field-like event, so handlers added under either name are invoked together
	/// when the callback raises onHighScoreUpdate.
	/// </summary>
	public static event System.Action OnHighScoreUpdate {
		add { onHighScoreUpdate += value; }
		remove { onHighScoreUpdate -= value; }
	}
	
	public static event System.Action onLevelReachedUpdate;
	public static event System.Action OnLevelReachedUpdate {
		add { onLevelReachedUpdate += value; }
		remove { onLevelReachedUpdate -= value; }
	}
	
	public static event System.Action onFriendSignsUpdate;
	public static event System.Action OnFriendSignsUpdate {
		add { onFriendSignsUpdate += value; }
		remove { onFriendSignsUpdate -= value; }
	}
	
	
	
	/// <summary>
	/// Set true only when a signs query succeeds; QueryFriendSigns with doRefresh clears it when a
	/// new query starts.
	/// </summary>
	public static bool queryFriendSignsDone { get; private set; }
	
	public static bool queryFriendSignsInProgress { get; private set; }
	
	/// <summary>
	/// Set by LoginWithFB and cleared on each exit of the login and Load paths, in some cases only
	/// when the user presses OK, so it stays true while a dialog is open.
	/// </summary>
	public static bool loginInProgress { get; private set; }
	
	/// <summary>
	/// LoadSilentCB ignores responses while this is false, so LoadSilentCancel makes a pending
	/// response be dropped.
	/// </summary>
	public static bool loadSilentInProgress { get; private set; }
	
	

	
	/// <summary>
	/// Handlers are added with +=, so each extra call adds another subscription and a Facebook
	/// login would then start one Flight login per subscription.
	/// </summary>
	public static void Init()
	{
		FlightSDK.Init(false);
		
		FBHelper.OnUserLogin += OnFBUserLogin;
		FBHelper.OnUserLogout += OnFBUserLogout;
		FBHelper.onFriendsUpdate += OnFBFriendsUpdate;
	}
	
	
	
	
	

	/// <summary>
	/// The wrapper logs an error but still forwards to argCallback, so callbacks must check
	/// fr.Error themselves. When the SDK is not ready the callback never runs, which is why callers
	/// check readiness before setting their in-progress flags.
	/// </summary>
	public static void QueryEvent(string eventName, string csvData, System.Action<FlightResponse, List<object>> argCallback = null)
	{
		if(FlightSDK.State != SDKState.Ready){
			Log.Error("FlightHelper: Flight not ready");
			return;
		}
		
		var newCallback = new System.Action<FlightResponse, List<object>>(
			(FlightResponse fr, List<object> results)=>
		{
			if(string.IsNullOrEmpty(fr.Error) == false){
				Log.Warning("FlightHelper:GetFriendProgress: Error occured: " + fr.Error);
			}
			
			if(argCallback != null)
				argCallback(fr, results);
		});
		
		FlightSDK.Event.Query(eventName, true, true, csvData, newCallback);
	}
	
	
	
	/// <summary>
	/// Example: friends with ids 11 and 22 and user 99 give "fbuserid,11,22,99". Returns empty when
	/// logged out or with no friends, even if includeUser is true; null friend entries are skipped.
	/// </summary>
	public static string GetFBFriendsCSVData(bool includeUser = true)
	{
		if(FBHelper.IsLoggedIn == false)
			return string.Empty;
		
		if(FBHelper.friends == null)
			return string.Empty;
		
		if(FBHelper.friends.Count <= 0)
			return string.Empty;
		
		var sb = new System.Text.StringBuilder();
		if(sb == null)
			return string.Empty;
		
		sb.Append("fbuserid");		//header
		foreach(var friend in FBHelper.friends)
		{
			if(friend == null) continue;
			
			sb.Append(",").Append(friend.userId);
		}
		if(includeUser)
			sb.Append(",").Append(FBHelper.CurrentUser.userId);
		
		return sb.ToString();
	}
	
	
	
	public static void CheckVersion(System.Action<FlightResponse, bool> argCallback = null)
	{
		FlightSDK.CheckVersion(argCallback);
	}
	
	
	/// <summary>
	/// Logs SESSION_START with the bundle id and app and asset bundle versions when requested; the
	/// response is only logged.
	/// </summary>
	public static void StartSession(bool doIncludePayloadInfo = true)
	{
		if(FlightSDK.State != SDKState.Ready){
			Log.Warning("FlightHelper::StartSession: SDK not ready. Aborting.");
			return;
		}
		
		var callback = new System.Action<FlightResponse>(
			(fr)=>
		{
			Log.Debug("FlightHelper::StartSession: " + fr.RawResult);
		});
		
		IDictionary data = new Dictionary<string, string>();
		if(doIncludePayloadInfo)
		{
			data.Add("game", Application.bundleIdentifier);
			data.Add("versionApp", VersionApp.Instance.ToString());
			data.Add("versionAssetBundle", VersionAssetBundle.Instance.ToString());
		}
		
		FlightSDK.Event.Log("SESSION_START", data, callback);
	}
	
	
	
	
	// ========================================================
	#region Login & Logout
	// ========================================================
	
	public static void LoginWithFB(System.Action<FlightResponse> argCallback = null, bool forcePrompt = false)
	{
		// A null salt reaches the empty-salt branch of the overload below, which aborts without
		// calling FlightSDK, so argCallback is not invoked.
		LoginWithFB(null, argCallback, forcePrompt);
	}
	
	public static void LoginWithFB(string salt, System.Action<FlightResponse> argCallback = null, bool forcePrompt = false)
	{
		loginInProgress = true;
		
		var callback = new System.Action<FlightResponse, bool>(
			(response, didUserChange)=>{
		
			// Success is judged from the SDK state after the call, not from response.Error.
			var state = FlightSDK.State;
			if(state == SDKState.Ready)
			{
				Log.Debug("FlightHelper: Login success.");
				
				//Handle login only once
				if(PlayerData.IsFlightFirstLoginDone() == false){
					// The flag is set before Load and the uploads finish, so this branch runs once
					// per stored flag whatever their outcome; LogoutFromFB clears the flag to
					// re-arm it. loginInProgress stays true here until Load clears it.
					PlayerData.SetFlightFirstLoginDone(true);
					
					//Need to load player data
					Load(true);
					
					//need to send highscore
					FlightHelper.SendAllHighScore();
				}
				else{
					loginInProgress = false;
				}
				
				//Only prompt user to login success from manual login
				if(forcePrompt || FlightSDK.User.IsAnonymous == false){
					// The success box shows for forced prompts or non-anonymous users; argCallback
					// below runs on success and failure alike.
					UIMgr.MsgBoxOK(new UIMsgBoxOK.Param{ message = LocConfig.Instance.flightLoginSuccess,});
				}
			}
			else
			{
				Log.Debug("FlightHelper: Login failed. Response " + response.Error);

				loginInProgress = false;
			}
			
			if(argCallback != null)
				argCallback(response);
		});
		
		// An empty salt aborts before any SDK call, resetting loginInProgress without invoking
		// argCallback.
		if(string.IsNullOrEmpty(salt))
		{
			Log.Warning("FlightHelper::Login: Warning -- attempting to log in as anon. This is currently deprecated. Do not keep salt null. Aborting login.");
			loginInProgress = false;
		}
		else
		{
			FlightSDK.LoginWithFB(salt, null, callback);
		}
	}
	
	public static void LoginAnon(System.Action<FlightResponse> argCallback = null, bool doStartSessionOnSuccess = true)
	{
		// The session starts only when the response has no error; argCallback receives every
		// response.
		var callback = new System.Action<FlightResponse>(
			(response)=>
		{
			Log.Debug("FlightHelper::LoginAnon: RawResult: " + response.RawResult);
			
			if(!string.IsNullOrEmpty(response.Error))
			{
				Log.Warning("FlightHelper::LoginAnon: Error " + response.Error);
			}
			else if(doStartSessionOnSuccess)
			{
				StartSession();
			}
			
			if(argCallback != null)
				argCallback(response);
		});
		
		FlightSDK.LoginAnon(callback);
	}
	
	public static void Logout()
	{
		FlightSDK.Logout();
	}
	
	
	public static void LogoutFromFB()
	{
		// Only re-arms the first-login load and upload for the next Facebook login; it does not
		// call FlightSDK.Logout.
		PlayerData.SetFlightFirstLoginDone(false);
	}
	
	
	
	
	#endregion
	
	

	// ========================================================
	#region FB
	// ========================================================
	
	
	
	private static void OnFBUserLogin(bool isLoggedIn)
	{
		Log.Debug(Log.Func());
		
		var fbId = string.Empty;
		var callback = new System.Action<FlightResponse>(
			(fr)=>
		{
			if(string.IsNullOrEmpty(fr.Error) == false)
			{
				Log.Warning("FlightHelper::OnFBUserLogin: LoginAnonSalted failed. Error: " + fr.Error);
				//Do nothing
				return;
			}
			
			if(FlightSDK.IsReady == false)
				return;

			
			// On a successful login with an id, the friends' level-reached query runs.
			if(string.IsNullOrEmpty(fbId))
				return;
			
			FlightHelper.QueryLevelReached();
			
			Log.Debug("FlightHelper::OnFBUserLogin: LoginWithFB success.");
		});
		
		fbId = string.Empty;
		if(isLoggedIn == true &&
			FBHelper.CurrentUser != null)
		{
			fbId = FBHelper.CurrentUser.userId;
			
			Log.Debug("fbId = " + fbId);
			
			
			//DEBUG: print friends
			string friends = string.Empty;
			var fbFriends = FBHelper.friends;
			foreach(var friend in fbFriends){
				friends = friends + friend.name + ", " + friend.userId + "\n";
			}
			Log.Debug("Friend List: \n" + friends);
		}
		
		if(!string.IsNullOrEmpty(fbId))
		{
			// The Facebook user id is the salt, so the same Facebook account maps to the same
			// Flight login.
			LoginWithFB(fbId, callback);
		}
		else
		{
			Log.Debug("FB ID empty. Aborting FB anon login");
		}
	}
	
	private static void OnFBUserLogout()
	{
		// Only resets the first-login flag; the Flight session itself stays logged in.
		Log.Debug("FlightHelper::OnFBUserLogout: method called. calling FlightHelper::Logout");
		
		//Only need to set first login done to false
		FlightHelper.LogoutFromFB();
	}
	
	private static void OnFBFriendsUpdate()
	{
	}
	
	
	
	#endregion
	
	

	
	// ========================================================
	#region Save & Load
	// ========================================================
	
	public static void Save(IDictionary saveData, System.Action<FlightResponse> argCallback = null)
	{
		// Returns without invoking argCallback when the SDK is not ready or saveData is null.
		if(!FlightSDK.IsReady) return;
		
		if(saveData == null) return;
		
		var key = SAVE_DATA_KEY;
		
		var setMDCallback = new System.Action<FlightResponse>(
			(fr)=>
		{
			if(!string.IsNullOrEmpty(fr.Error))
			{
				Log.Warning("FlightHelper::Save: Error: " + fr.Error);
			}
			else
			{
				Log.Debug("FlightHelper::Save: Success");
			}
			
			if(argCallback != null)
				argCallback(fr);
		});
		
		FlightSDK.Player.SetMetadata(key, saveData, setMDCallback);
	}
	
	public static void Load(bool promptChoice = false)
	{
		// Fetches all player metadata and extracts the "save" dictionary. Early returns inside the
		// callback clear loginInProgress, because LoginWithFB leaves it set when it calls Load.
		if(FlightSDK.IsReady == false)
			return;
		
		
		#region Local_Scope_CB
		#region overwriteLocalData
		System.Action<IDictionary> overwriteLocalData = (data)=>
		{
			//Clear reward particle related
			PlayerPrefs.SetInt("SignSentToFlight", 0);
			
			PlayerData.LoadDictionary(data);
			// Persisted with saveOnline set to false before the restart.
			PlayerData.Save(saveOnline:false);
			
			//Restart game to properly reload save data
			
			UIMgr.MsgBoxOK(new UIMsgBoxOK.Param{
				message = LocConfig.Instance.loadingOverwriteSuccess,
				onOK = () => {
					loginInProgress = false;
					// The restart waits for OK, and loginInProgress is cleared just before it.
					GameUtilSGX.Restart();
				}
			});
		};
		#endregion
		
		#region wipeOnlineData
		// Used by the No choice: after the server copy is replaced, local data is saved with
		// PlayerData.Save() defaults and the user is told; loginInProgress clears on OK.
		System.Action<FlightResponse> wipeOnlineData = (fr)=>{
			if(string.IsNullOrEmpty(fr.Error)==false){
				Log.Warning("FlightHelper::Load: Failed to wipe online data.");
				loginInProgress = false;
				return;
			}

			PlayerData.Save();
			
			UIMgr.MsgBoxOK(new UIMsgBoxOK.Param{
				message = LocConfig.Instance.loadingOnlineWipe,
				onOK = ()=>{
					loginInProgress = false;
				},
			});
		};
		#endregion
		#endregion
		
		
		var getMDcallback = new System.Action<FlightResponse, Dictionary<string, object>>(
			(fr, data)=>
		{
			if(string.IsNullOrEmpty(fr.Error) == false){
				loginInProgress = false;
				
				Log.Warning("FlightHelper::Load: Error getting metadata. " + fr.Error);
				return;
			}

			if(data == null){
				loginInProgress = false;
				
				return;
			}
			
			// A non-dictionary value, such as the empty string written by wipeOnlineData, gives
			// null through "as", so a wiped server copy counts as nothing to load.
			var saveData = data.ContainsKey(SAVE_DATA_KEY) ? data[SAVE_DATA_KEY] as IDictionary : null;
			if(saveData == null){
				loginInProgress = false;
				
				return;
			}
			
			Log.Debug("saveData from Flight: " + saveData);
			
			// With promptChoice, Yes replaces local data from the server and No replaces the
			// server copy; without it the server copy is applied directly.
			if(promptChoice)
			{
				Log.Debug("FlightHelper::Load: Prompting user to overwrite or discard.");
				
				UIMgr.MsgBoxYesNo(new UIMsgBoxYesNo.Param(){
					message = LocConfig.Instance.loadingOverwriteOnline,
					onYes = ()=>{
						overwriteLocalData(saveData);
					},
					onNo = ()=>{
						//Previously it was loading the data after user disapproves.
						//Changed to wipe the server copy instead,
						//	use cases: Server copy is faulty and retains faulty data.
						FlightSDK.Player.SetMetadata<string>(SAVE_DATA_KEY, string.Empty, wipeOnlineData);
					},
				});
			}
			else
			{
				Log.Debug("FlightHelper::Load: Overwriting local data by force.");
				overwriteLocalData(saveData);
			}
			
		});
		
		FlightSDK.Player.GetMetadata(getMDcallback);
	}

	

	public static void LoadSilentCB(FlightResponse fr, Dictionary<string, object> data)
	{
		// Each exit below clears loadSilentInProgress, so one LoadSilent processes at most one
		// response.
		if(loadSilentInProgress == false)
			return;
		
		if(string.IsNullOrEmpty(fr.Error) == false){
			Log.Warning("FlightHelper::LoadSilentCB: Error getting metadata. " + fr.Error);
			
			loadSilentInProgress = false;
			return;
		}
		
		if(data == null){
			Log.Warning("FlightHelper::LoadSilentCB: No data payload");
			
			loadSilentInProgress = false;
			return;
		}
		
		if(data.ContainsKey(SAVE_DATA_KEY) == false){
			Log.Warning("FlightHelper::LoadSilentCB: No save data found");
			
			loadSilentInProgress = false;
			return;
		}
		
		var saveData = data[SAVE_DATA_KEY] as IDictionary;
		if(saveData == null){
			Log.Warning("FlightHelper::LoadSilentCB: No save data found");
			
			loadSilentInProgress = false;
			return;
		}
		
		Log.Debug("saveData from Flight: " + saveData);
		
		
		// While enabled safety, prevent local highScore not updating. (was unable to receive the firstCompleteScore reward)
		// [NOTE] This hack fixes the first highScore not updating, 
		// 	but subsequent web sign out and sign in wouldnt work...
		if(saveData.Contains("levelReached") == false){
			loadSilentInProgress = false;
			return;
		}
		var reachedLocal = PlayerData.levelProgress.Reached;
		// The value is unboxed with a direct int cast, so it must be stored as an int.
		var reachedServer = (int)saveData["levelReached"];
		Log.Debug("reachedLocal = {0}; reachedServer = {1}", reachedLocal, reachedServer);
		
		
		//Only load if server level is higher
		//	This is to prevent users who uninstalled using different machine, and reset their progress to 0
		//	on first download. We do not want them to override their existing progress
		if(reachedLocal < reachedServer)
			PlayerData.LoadDictionary(saveData);
		
		//Only silently load once for now
		loadSilentInProgress = false;
	}
	
	
	
	public static void LoadSilent()
	{
		if(FlightSDK.IsReady == false)
			return;
		
		// The flag is set before the request so LoadSilentCB accepts the response;
		// LoadSilentCancel before the response arrives discards it.
		loadSilentInProgress = true;
		FlightSDK.Player.GetMetadata(LoadSilentCB);
	}
	
	public static void LoadSilentCancel()
	{
		loadSilentInProgress = false;
	}
	
	#endregion
	

	// ========================================================
	#region High Score & Level Progress
	// ========================================================
	
	public class LevelHighScore
	{
		/// <summary>
		/// The -1 defaults mark fields not yet filled.
		/// </summary>
		public string fbId = string.Empty;
		public int score = -1;
		public int level = -1;
	}
	
	public static List<LevelHighScore> GetHighScores(int levelNumber)
	{
		// Returns one entry per cached player with a slot for the level, sorted from highest score
		// down. Example: A holds [10,0,40] and B holds [5]; level 2 gives only A, level 0 gives A
		// 10 then B 5. Zero-padded slots appear as 0, and List.Sort leaves the order of equal
		// scores unspecified.
		if(highScore == null) return null;
		
		var list = new List<LevelHighScore>();
		for(int i = 0; i < highScore.Count; i++)
		{
			var playerHS = highScore[i];
			if(playerHS == null) continue;
			
			if(playerHS.levelScore.Count <= levelNumber) continue;
			
			var hs = new LevelHighScore();
			hs.fbId = playerHS.fbId;
			hs.score = playerHS.levelScore[levelNumber];
			hs.level = levelNumber;
			
			list.Add(hs);
		}
		
		list.Sort((a, b)=>{
			if(a.score < b.score) return 1;
			if(a.score > b.score) return -1;
			return 0;
		});
		
		return list;
	}
	
	
	private class PlayerHighScore
	{
		public string fbId = string.Empty;
		public List<int> levelScore = new List<int>();
	}
	
	public static int GetHighScore(string fbId, int levelNumber)
	{
		// Returns the first matching player's score; an unknown player, a level past the list, or
		// a padded slot all give 0.
		if(highScore == null) return 0;
		
		for(int i = 0; i < highScore.Count; i++)
		{
			var playerHS = highScore[i];
			if(playerHS == null) continue;
			
			if(playerHS.fbId != fbId) continue;
			
			if(playerHS.levelScore.Count <= levelNumber) return 0;
			
			return playerHS.levelScore[levelNumber];
		}
		
		return 0;
	}
	
	
	public static void QueryHighScores(int levelNumber)
	{
		if(FlightSDK.State != SDKState.Ready){
			Log.Warning("FlightHelper: Flight not ready");
			return;
		}
		
		// Only one high score query runs at a time, because the callback reads the level from
		// queryHighScoreLevel.
		if(queryHighScoreLevel != -1){
			Log.Warning("QueryHighScores currently in progress. Finish initial query first. Skipping this query");
			return;
		}
		
		queryHighScoreLevel = levelNumber;
		
		// Default includeUser is true, so the user's own score comes back with the friends'.
		var fbfriendsCSV = GetFBFriendsCSVData();
		var eventName = GetHighScoreID(levelNumber);
		
		QueryEvent(
			eventName, 
			fbfriendsCSV, 
			QueryHighScoresCB);
	}
	
	
	public static void SendHighScore(int levelNumber, int score, System.Action<FlightResponse> fr = null)
	{
		if(FlightSDK.State != SDKState.Ready){
			Log.Warning("FlightHelper: Flight not ready");
			return;
		}
		
		// Logged under the same per-level event name that QueryHighScores reads back, with the
		// score under "score".
		IDictionary data = new Dictionary<string, int>();
		data.Add("score", score);
		
		var eventName = GetHighScoreID(levelNumber);
		
		FlightSDK.Event.Log(eventName, data, fr);
	}
	
	
	
	private static void SendAllHighScore()
	{
		// Sends every level below the reached one: Reached 3 sends levels 0, 1 and 2, as separate
		// requests that do not wait for each other.
		if (FlightSDK.State != SDKState.Ready) {
			Log.Warning("FlightHelper: Flight not ready");
			return;
		}
		
		// This local int hides the static levelReached list for the rest of the method.
		var levelReached = PlayerData.levelProgress.Reached;
		for (int i = 0; i < levelReached; ++i) {
			SendHighScore(i, PlayerData.levelProgress.GetHighScore(i));
		}
	}
	
	
	
	private static string GetHighScoreID(int levelNumber)
	{
		// Example: dungeon id d1 and level 4 give "levelHighScore-d1-4"; outside a dungeon level 4
		// gives "levelHighScore4"; a missing DungeonConfig gives "levelHighScore--4".
		if(PlayerData.IsDungeonActive){
			
			var id = string.Empty;
			var dungeonConfig = DungeonConfig.Instance;
			if(dungeonConfig != null){
				id = dungeonConfig.id;
			}
			
			return string.Format("levelHighScore-" + "{0}-{1}", id, levelNumber);
		}
		
		return string.Format("levelHighScore{0}", levelNumber);
	}
	
	
	
	
	private static void QueryHighScoresCB(FlightResponse fr, List<object> list)
	{
		// Both failure checks reset queryHighScoreLevel so a new query can start; no event is
		// raised on failure.
		if(list == null)
		{
			Log.Debug("FlightHelper: list is empty");
			
			queryHighScoreLevel = -1;
			return;
		}
		
		if(string.IsNullOrEmpty(fr.Error) == false)
		{
			queryHighScoreLevel = -1;
			Log.Debug("FlightHelper: GetFriendScores: failed");
			return;
		}
		
		
		// Rows need "fbuserid" and a "data" dictionary with "score"; others are skipped. Valid
		// rows merge into the level held in queryHighScoreLevel.
		foreach(var iResult in list)
		{
			if(iResult == null) continue;
			
			var result = (IDictionary)iResult;
			
			if(result.Contains("fbuserid") == false) continue;
			if(result.Contains("data") == false) continue;
			
			var data = (IDictionary)result["data"];
			if(data == null) continue;
			if(data.Contains("score") == false) continue;

			
			var userId = (string)result["fbuserid"];
			var userScore = (int)data["score"];
			
			AddToHighScores(userId, userScore, queryHighScoreLevel);
		}
		
		// Reset before raising the event so handlers may start the next query.
		queryHighScoreLevel = -1;
		
		if(onHighScoreUpdate != null)
			onHighScoreUpdate();
	}
	
	
	public static void AddToHighScores(string fbId, int score, int levelNumber)
	{
		// Finds or creates the player's entry, pads its list with zeros up to levelNumber, then
		// keeps the higher score. Example: [7] with level 3 score 12 becomes [7,0,0,12]; a later 9
		// for level 3 leaves it unchanged.
		if(highScore == null) return;
		
		PlayerHighScore playerHS = null;
		
		for(int i = 0; i < highScore.Count; i++)
		{
			if(highScore[i] == null) continue;
			
			if(highScore[i].fbId != fbId) continue;
			
			playerHS = highScore[i];
			break;
		}
		
		if(playerHS == null){
			playerHS = new PlayerHighScore();
			playerHS.fbId = fbId;
			
			highScore.Add(playerHS);
		}
		
		if(playerHS == null){
			Log.Error("Uhhh, wtf happened?");
			return;
		}

		while(playerHS.levelScore.Count <= levelNumber){
			playerHS.levelScore.Add(0);
		}

		if(playerHS.levelScore[levelNumber] < score){
			playerHS.levelScore[levelNumber] = score;
		}
	}
	
	#endregion
	

	// ========================================================
	#region Query Level Reached
	// ========================================================
	
	public class PlayerLevelReached
	{
		public string fbId = string.Empty;
		public int level = -1;
	}
	
	
	
	public static void SendLevelReached(int levelNumber, System.Action<FlightResponse> fr = null)
	{
		if(FlightSDK.State != SDKState.Ready){
			Log.Warning("FlightHelper: Flight not ready");
			return;
		}
		
		IDictionary data = new Dictionary<string, int>();
		// Event name and "value" key match what QueryLevelReachedCB reads.
		data.Add("value", levelNumber);
		
		var eventName = "levelReached";
		
		FlightSDK.Event.Log(eventName, data, fr);
	}
	
	public static void QueryLevelReached()
	{
		// Requires a Facebook login because results are keyed by Facebook ids; includeUser below
		// adds the user's own entry.
		if(FBHelper.IsLoggedIn == false)
			return;
		
		if(FlightSDK.State != SDKState.Ready){
			Log.Warning("FlightHelper: Flight not ready");
			return;
		}
		
		if(queryLevelReachedInProgress){
			Log.Warning("QueryLevelReached currently in progress. Finish initial query first. Skipping this query");
			return;
		}
		
		queryLevelReachedInProgress = true;
		
		var fbfriendsCSV = GetFBFriendsCSVData(includeUser: true);
		var eventName = "levelReached";
		
		Log.Debug("friends csv {0}", fbfriendsCSV);
		
		QueryEvent(
			eventName, 
			fbfriendsCSV, 
			QueryLevelReachedCB);
	}
	
	private static void QueryLevelReachedCB(FlightResponse fr, List<object> list)
	{
		if(list == null)
		{
			Log.Warning("FlightHelper: list is empty");
			
			queryLevelReachedInProgress = false;
			return;
		}
		
		if(string.IsNullOrEmpty(fr.Error) == false)
		{
			queryLevelReachedInProgress = false;
			Log.Warning("FlightHelper: QueryLevelReached: failed");
			return;
		}
		
		
		Log.Debug(fr.RawResult);
		
		// Cleared only on the success path, so a failed query keeps the previous list.
		levelReached.Clear();
		foreach(var iResult in list)
		{
			var result = (IDictionary)iResult;
			if(result == null) continue;
			
			if(result.Contains("fbuserid") == false) continue;
			if(result.Contains("data") == false) continue;
			
			var data = (IDictionary)result["data"];
			if(data == null) continue;
			if(data.Contains("value") == false) continue;

			var userId = (string)result["fbuserid"];
			var level = (int)data["value"];
			
			var newPlyrLvlReached = new PlayerLevelReached();
			newPlyrLvlReached.fbId = userId;
			newPlyrLvlReached.level = level;
			
			levelReached.Add(newPlyrLvlReached);
		}
		
		queryLevelReachedInProgress = false;
		
		if(onLevelReachedUpdate != null)
			onLevelReachedUpdate();
	}
	
	#endregion
	

	// ========================================================
	#region Query Signs
	// ========================================================
	
	public static void SendSign(string sign, bool forceSend = false)
	{
		// PlayerPrefs.GetInt returns 0 for a missing key, so the first call sends; the flag
		// becomes 1 only after a successful send, and overwriteLocalData resets it.
		if(!forceSend && PlayerPrefs.GetInt("SignSentToFlight") == 1)
			return;

		if(FlightSDK.State != SDKState.Ready){
			Log.Warning("FlightHelper: Flight not ready");
			return;
		}
		
		IDictionary data = new Dictionary<string, string>();
		data.Add("value", sign);
		
		var eventName = "signUpdate";
		
		FlightSDK.Event.Log(eventName, data, 
			new System.Action<FlightResponse>((FlightResponse response) => {
			if(string.IsNullOrEmpty(response.Error))
			{
				PlayerPrefs.SetInt("SignSentToFlight", 1);
			}

		}));
	}
	
	
	/// <summary>
	/// Returns true only when a query was actually issued; doRefresh clears queryFriendSignsDone so
	/// it stays false until the callback succeeds.
	/// </summary>
	public static bool QueryFriendSigns(bool doRefresh = false)
	{
		Log.Debug(Log.Func());
		
		if(FBHelper.IsLoggedIn == false){
			Log.Debug("FlightHelper: FB not logged in. Skipping QueryFriendSigns");
			return false;
		}
		
		if(FlightSDK.State != SDKState.Ready){
			Log.Warning("FlightHelper: Flight not ready");
			return false;
		}
		
		if(queryFriendSignsInProgress){
			Log.Warning("queryFriendSigns currently in progress. Finish initial query first. Skipping this query");
			return false;
		}
		
		queryFriendSignsInProgress = true;
		
		if(doRefresh)
			queryFriendSignsDone = false;

		
		var fbfriendsCSV = GetFBFriendsCSVData();
		var eventName = "signUpdate";

		QueryEvent(
			eventName, 
			fbfriendsCSV, 
			QueryFriendSignsCB);
		
		return true;
	}
	
	private static void QueryFriendSignsCB(FlightResponse fr, List<object> list)
	{
		if(list == null)
		{
			Log.Warning("FlightHelper: list is empty");
			
			queryFriendSignsInProgress = false;
			return;
		}
		
		if(string.IsNullOrEmpty(fr.Error) == false)
		{
			queryFriendSignsInProgress = false;
			Log.Warning("FlightHelper: QueryFriendSigns: failed");
			return;
		}
		
		Log.Debug(fr.RawResult);
		
		foreach(var iResult in list)
		{
			var result = (IDictionary)iResult;
			if(result == null) continue;
			
			if(result.Contains("fbuserid") == false) continue;
			if(result.Contains("data") == false) continue;
			
			var data = (IDictionary)result["data"];
			if(data == null) continue;
			if(data.Contains("value") == false) continue;

			var userId = (string)result["fbuserid"];
			var sign = (string)data["value"];
			
			
			// Signs are stored in the matching FBHelper user's customData under "sign"; ids
			// FBHelper does not know, or users without customData, are skipped.
			var user = FBHelper.GetUser(userId);
			if(user == null) continue;
			if(user.customData == null) continue;
			
			if(user.customData.ContainsKey("sign") == false){
				user.customData.Add("sign", sign);
			}else{
				user.customData["sign"] = sign;
			}
			
			Log.Debug("user: {0}, sign: {1}", userId, sign);
		}
		
		queryFriendSignsInProgress = false;
		// A failed query returns earlier, leaving queryFriendSignsDone unchanged.
		queryFriendSignsDone = true;
		
		if(onFriendSignsUpdate != null)
			onFriendSignsUpdate();

	}
	
	#endregion
	
	

	// ========================================================
	#region Deprecated
	// ========================================================
	
	private static FlightResponse CreateDummyResponse(string message)
	{
		// Wraps a response with status 0 and the given message into a FlightResponse.
		Flight.Utils.Response r = new Flight.Utils.Response();
		r.status = 0;
		r.message = message;
		return new FlightResponse(r);
	}
	
	#endregion
	
}
