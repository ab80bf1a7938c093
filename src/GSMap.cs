/*
 * Runs the world-map game state: it builds the map from configured chunk prefabs with fog overlays
 * between them, places the level marker, and scrolls the view. On entry it plays a chained
 * sequence of star fly-ins, zone unlock, marker move and popups. Start subscribes to events and
 * launches TitleSequenceCR, which opens UIMap and fills the chunks list; every later level lookup
 * goes through that list via MapUtil. The fields chunkCurrent, levelMax, fogUnlockInProgress and
 * hadNewStars pass state between the coroutines. Update hides or shows the listed objects whenever
 * a full-screen UI is active.
 */
using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Game = Torrobex.Game;
using System.Collections;
using System.Collections.Generic;

public class GSMap : GameState
{
	// Private variables

	#region private variables
	private const string UI_NAME = "UIMap";
	/// <summary>
	/// Set by the first GSMap to run Awake; later instances leave it alone and it is cleared only
	/// by that same instance in OnDestroy.
	/// </summary>
	private static GSMap instance;

	[SerializeField] private RectTransform mapContent;
	[SerializeField] private RectTransform mapMarker;
	[SerializeField] private RectTransform friendMarker;
	[SerializeField] private ScrollRect mapScroll;
	[SerializeField] private CanvasGroup mapCanvasGroup;
	
	[SerializeField] private BGDecalSpawner decalSpawner;

	[SerializeField] private List<GameObject> visibleObjects;
	/// <summary>
	/// Holds the visibility last applied by Update, so the objects are toggled only when
	/// full-screen state changes, not every frame.
	/// </summary>
	private bool visibleObjectsActive = true;

	private UIMap uiMap;
	/// <summary>
	/// Kept in prefab order, with the end blocker appended last; level indices run consecutively
	/// across chunks by NodeCount, so this order defines level numbering.
	/// </summary>
	private List<MapChunk> chunks = new List<MapChunk>();
	/// <summary>
	/// The chunk whose fog is interactable but whose gate is not yet cleared, chosen in
	/// PopulateChunks; it stays null when no chunk qualifies, which hides zone progress.
	/// </summary>
	private MapChunk chunkCurrent;

	[SerializeField] private AudioClip sfxUnlock;
	
	[ResourcePath(typeof(GameObject))]
	[SerializeField] private string fogPath;
	
	/// <summary>
	/// Stays -1 until RefreshLevels runs, then holds GetLevelMax of the last non-null chunk in the
	/// list.
	/// </summary>
	private int levelMax = -1;
	/// <summary>
	/// ZoneUnlockCR sets this and polls until it becomes false; WaitForFogUnlockCR or an early exit
	/// in SetChunkAnimateUnlock clears it.
	/// </summary>
	private bool fogUnlockInProgress;
	/// <summary>
	/// Set by AnimateStarsCR after stars fly in and consumed once by CheckNotEnoughStarsCR.
	/// </summary>
	private bool hadNewStars = false;
	#endregion
	
	
	// Public Properties

	#region Public Properties
	
	public static GSMap Instance { get { return instance; } }
	/// <summary>
	/// Becomes true after OnLevelReachedUpdate finishes a pass and is not reset here.
	/// </summary>
	public bool FriendMarkersUpdated { get; private set; }
	public bool AllLevelsWon { get; private set;}
	#endregion
	
	// Public Methods
	public override void Awake()
	{
		// Call parent class
		base.Awake();
		if (instance == null)
		{
			instance = this;
		}
	}

	public void OnDestroy()
	{
		// Every instance subscribes in Start; only the registered one clears the static reference.
		Torrobex.Game.EventMgr.OnEvent -= OnEvent;
		FlightHelper.OnLevelReachedUpdate -= OnLevelReachedUpdate;
		if (instance == this)
		{
			instance = null;
		}
	}
	
	private void Start()
	{
		// Clears any forced level and dungeon mode, so the map always opens in normal progression.
		PlayerData.forceCurrentLevel = -1;
		PlayerData.IsDungeonActive = false;

		Torrobex.Game.EventMgr.OnEvent += OnEvent;
		
		// register local notification if this is first time enter the map screen
		if (PlayerPrefs.GetInt("GSMapEnterCount", 0) <= 0)
			Torrobex.Game.LocalNotif.Register();
		
		// Runs after the first-entry check, so that check sees a count of 0 only on the very first
		// visit.
		IncrementMapEnterCount();
		
		// Do this here instead of OnLevelReachedUpdate because we're getting a new reference at designtime
		if (friendMarker != null)
		{
			// The field is only a template; OnLevelReachedUpdate clones it and activates the
			// clones, so the original stays hidden.
			friendMarker.gameObject.SetActive(false);
		}
		
		FlightHelper.OnLevelReachedUpdate += OnLevelReachedUpdate;
		
		CheckForMoreGames();
		// Started by name, which Reload relies on to replay the same entry sequence.
		StartCoroutine("TitleSequenceCR");
		
		if(PlayerData.SocialAutoLogin)
			AchievementsMgr.Login();
	}
	
	protected override void Update()
	{
		base.Update();

		// Encodes the needed change: 0 means none, 1 means show, 2 means hide.
		int updateVisibility = 0;

		if (Game.UIMgr.HasFullScreenActive && visibleObjectsActive) // hide
		{
			updateVisibility = 2;
		}
		else if (!Game.UIMgr.HasFullScreenActive && !visibleObjectsActive) // show
		{
			updateVisibility = 1;
		}

		if (updateVisibility != 0)
		{
			visibleObjectsActive = (updateVisibility == 1);
			foreach (var visibleObject in visibleObjects)
			{
				if (visibleObject == null)
					continue;

				// Objects with a Canvas are hidden by disabling that component, which keeps the
				// GameObject and its scripts active; other objects are deactivated.
				var canvas = visibleObject.GetComponent<Canvas>();
				if (canvas != null)
					canvas.enabled = visibleObjectsActive;
				else
					visibleObject.SetActive(visibleObjectsActive);
			}
		}
	}

	public void Reload()
	{
		// Object.Destroy is deferred to the end of the frame, so childCount stays fixed during
		// this loop and forward indexing visits every child.
		chunks = new List<MapChunk>();
		if (mapContent != null)
		{
			for (int i=0; i<mapContent.childCount; i++)
			{
				GameObject.Destroy(mapContent.GetChild(i).gameObject);
			}
		}

		StartCoroutine("TitleSequenceCR");
	}
	
	public void RefreshLevels(bool setLevel = true)
	{
		// Display levels
		int levelStart = 0;
		MapChunk prevChunk = null;
		// Each chunk's first level index is the running sum of earlier NodeCounts; chunks of 10
		// and 15 nodes start at 0 and 10.
		for (int i=0; i<chunks.Count; i++)
		{
			MapChunk chunk = chunks[i];
			if (chunk == null)
				continue;
			
			MapChunk.InitParam param = new MapChunk.InitParam();
			param.levelStart = levelStart;
			param.levelProgress = PlayerData.levelProgress;
			param.levelTotalCount = LevelsConfig.GetLevelCount();
			if (prevChunk != null)
				param.prevChunkName = prevChunk.name;

			chunk.Init(param);
			chunk.RefreshButtons();
			
			// A gate is registered once per chunk name, with that chunk's max level, only when
			// none is stored yet.
			if (PlayerData.GateGetLevel(chunk.name) < 0)
			{
				PlayerData.GateAdd(chunk.name, chunk.GetLevelMax());
			}

			levelStart += chunk.NodeCount;
			prevChunk = chunk;
			levelMax = chunk.GetLevelMax();
		}
		
		int level = PlayerData.levelProgress.Current;
		// The current level is clamped to the map's last level, so progress beyond the built map
		// points at its final node.
		bool reachLevelMax = level >= levelMax;
		
		if (reachLevelMax)
		{
			level = levelMax;
		}
		
		PlayerData.levelProgress.Current = level;
		
		// Center map
		Transform t = MapUtil.GetLevelTransform(level, chunks);
		if (t != null)
		{
			// A ratio of 0.5 scrolls the current node toward the middle of the viewport.
			MapScrollPos(t.position, 0.5f);				
		}
		
		// After an advance the marker is placed one level back, so MoveMarkerIfNeededCR can
		// animate it forward; at current 12 it sits on 11. Otherwise the flag is cleared and no
		// move plays.
		if (PlayerData.levelAdvanced && !reachLevelMax)
		{
			level--;
		}
		else
		{
			PlayerData.levelAdvanced = false;
		}

		if (setLevel)
		{
			SetLevelCurrent(level);
		}

		RefreshMapStars();
	}

	// Returns the chunk where the current level is.
	public MapChunk GetCurrentChunk()
	{
		MapChunk found = null;
		
		// Each chunk covers the half-open range from its start index; with nodes 10 and 15, level
		// 10 falls in the second chunk. The result is null when the level lies past every chunk.
		int targetLevel = PlayerData.levelProgress.Current;
		int whatLevel = 0;
		foreach (MapChunk chunk in chunks)
		{
			// Found the chunk that has this target level
			if (targetLevel >= whatLevel && targetLevel < whatLevel + chunk.NodeCount)
			{
				found =  chunk;
				break;
			}
			whatLevel += chunk.NodeCount;
		}

		return found;
	}

	public void RefreshMapStars()
	{
		if (uiMap == null)
			return;

		if (chunkCurrent != null)
		{
			int starMin = chunkCurrent.GetLevelMin();
			int starMax = chunkCurrent.GetLevelMax();
			int starNeeded = chunkCurrent.GetStarsNeeded();
			int starNew = PlayerData.levelNewStars;
			// New stars are subtracted so each flying star in AnimateStarsCR can add one back:
			// with 20 stars and 3 new, the bar shows 17 and ends at 20.
			int starCount = PlayerData.CountStars(starMin, starMax) - starNew;
		
			uiMap.ToggleZoneProgress(true);
			uiMap.SetZoneProgress(starCount, starNeeded, chunkCurrent);
		}
		else
		{
			uiMap.ToggleZoneProgress(false);
		}
	}
	
	public MapChunk GetChunkCurrent()
	{
		return chunkCurrent;
	}

	public List<MapChunk> GetChunks()
	{
		// Returns the live list, so callers see later Reload and PopulateChunks changes.
		return chunks;
	}

	public void SetLevelCurrent(int level)
	{
		// An unknown level leaves the marker wherever it was.
		Transform t = MapUtil.GetLevelTransform(level, chunks);
		if (t == null)
			return;
		
		MapUtil.MoveMarkerToLevel(mapMarker, t);
		// The marker is reparented beside the node and made last sibling so it draws above the
		// nodes; its position is set after reparenting so it lands on the node.
		mapMarker.SetParent(t.parent);
		mapMarker.SetAsLastSibling();
		mapMarker.localScale = Vector3.one;
		mapMarker.position = t.position;
		
		mapMarker.gameObject.SetActive(true);
	}

	public void SetChunkAnimateUnlock(MapChunk chunk, Sprite glow)
	{
		// Each early exit clears fogUnlockInProgress so ZoneUnlockCR's wait loop can finish even
		// when no fog animation runs.
		if (chunk == null)
		{
			fogUnlockInProgress = false;
			return;
		}
		
		GameObject fogGO = Game.Util.Find(chunk.gameObject, "Fog");
		if (fogGO == null)
		{
			fogUnlockInProgress = false;
			return;
		}
		
		Animator fogAnimator = fogGO.GetComponent<Animator>();
		if (fogAnimator == null)
		{
			fogUnlockInProgress = false;
			return;
		}

		// The flag starts the fog's unlock transition, and the coroutine clears
		// fogUnlockInProgress once the animator reaches that state.
		fogAnimator.SetBool("Unlocked", true);

		if (decalSpawner != null)
			decalSpawner.AnimatorSetTrigger("Unlock");
		
		StartCoroutine(WaitForFogUnlockCR(fogAnimator));
	}
	
	private IEnumerator TitleSequenceCR()
	{		
		// Map input stays blocked from here until the marker move finishes.
		if (mapCanvasGroup != null)
		{
			mapCanvasGroup.blocksRaycasts = false;
		}
		
		// Create chunks
		PopulateChunks();
		yield return null;

		// Set level

		RefreshLevels(true);
		
		// Start FB prefetch
		Game.FBHelper.CheckForAppRequests(); 
		
		// No intro anymore, so just flag tutorial done
		PlayerData.SetTutIntroDone();
		
		if (TutorialMgr.Instance != null)
		{
			TutorialMgr.Instance.TriggerTutorial(Tutorial.Trigger.FTUEMap);
		}
		
		// Update level reach from network
		OnLevelReachedUpdate();

		if (uiMap != null)
		{
			Animator animator = uiMap.GetComponent<Animator>();
			// Waits until the UIMap animator shows its Open state, giving up after 2 seconds.
			yield return StartCoroutine(WaitForAnimatorStateCR(animator, "Open", 2f));
		}

		Log.Debug("Wait for tutorial");
		while (TutorialMgr.Instance != null && TutorialMgr.Instance.CurrentTutorial != null)
		{
			yield return new WaitForSeconds(.2f);
		}

		Log.Debug("Wait to be top level ui");
		while (!Game.UIMgr.IsTopLayerUI(UI_NAME))
		{
			yield return new WaitForSeconds(.2f);
		}

		// Stars fly first so zone progress is full before the unlock check, and the marker moves
		// only after any gate UI closes.
		yield return StartCoroutine("AnimateStarsCR");
		yield return StartCoroutine("ZoneUnlockCR");
		yield return StartCoroutine("MoveMarkerIfNeededCR");

		if (mapCanvasGroup != null)
		{
			mapCanvasGroup.blocksRaycasts = true;
		}

		yield return StartCoroutine("CheckNotEnoughStarsCR");
		
		yield return StartCoroutine("DungeonPopupCheckCR");
		
		yield return StartCoroutine("DailyRewardCheckCR");
		
		// Not awaited; it keeps polling on its own after this sequence ends.
		StartCoroutine("WaitChanceForOfferCR");
	}
	
	private IEnumerator ZoneUnlockCR()
	{
		if (!CheckZoneUnlock())
			yield break;
		
		// CheckZoneUnlock has already opened the gate UI; progress jumps to the zone's last level
		// so the marker stands at the gate during the unlock.
		int lastLevelInChunk = chunkCurrent.GetLevelMax();
		PlayerData.levelProgress.Current = lastLevelInChunk;
		
		// Show level being cleared
		PlayerData.levelAdvanced = true;
		
		SetLevelCurrent(lastLevelInChunk);
		
		MapScrollPos(mapMarker.position, 0.3f);
		// Set before the waits so the loop below holds until the fog animation path clears it.
		fogUnlockInProgress = true;
		
		yield return new WaitForSeconds(0.5f);
		
		while (Game.UIMgr.IsOpen("UIMapZoneGate"))
		{
			yield return new WaitForSeconds(0.1f);
		}

		while(fogUnlockInProgress)
		{
			yield return new WaitForSeconds(0.1f);
		}

		PlayerData.Save();


	}
	
	private IEnumerator WaitForFogUnlockCR(Animator animator)
	{
		fogUnlockInProgress = true;
		yield return StartCoroutine(WaitForAnimatorStateCR(animator, "Unlocked"));
		fogUnlockInProgress = false;
	}
	

	
	/// <summary>
	/// Polls the short name hash of layer 0 once per frame; it ends on a match, after timeout
	/// seconds of summed deltaTime, or at once for a null animator.
	/// </summary>
	private IEnumerator WaitForAnimatorStateCR(Animator animator, string stateName, float timeout=5f)
	{
		if (animator == null)
			yield break;
			
		int hash = Animator.StringToHash(stateName);
		
		float time = 0f;
		while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != hash)
		{
			time += Time.deltaTime;
			if (time > timeout)
				break;
			
			yield return null;
		}
	}
	
	private IEnumerator AnimateStarsCR()
	{
		float animLength = 0f;
		// Every prerequisite must exist; a missing one skips the animation and also leaves
		// levelNewStars and hadNewStars untouched.
		if (PlayerData.levelCleared < 0)
			yield break;
		
		if (PlayerData.levelNewStars <= 0)
			yield break;
		
		if (uiMap == null)
			yield break;

		if (uiMap.starsDest == null)
			yield break;
		
		if (chunkCurrent == null)
			yield break;
		
		int level = PlayerData.levelCleared;
		Transform node = MapUtil.GetLevelTransform(level, chunks);
		if (node == null)
			yield break;
		
		MapButton mapButton = node.GetComponentInChildren<MapButton>();
		if (mapButton == null)
			yield break;
		
		Vector3 posEnd = uiMap.starsDest.transform.position;
		Vector3 posStart = Vector3.zero;
		
		// Star slots are zero-based: with 3 stars on the level and 2 new, slots 1 and 2 fly.
		int starLevel = PlayerData.GetLevelStar(level);
		int starNew = PlayerData.levelNewStars;
		int starStart = starLevel - starNew;
		int starEnd = starLevel - 1;
		
		for (int i=starStart; i<=starEnd; i++)
		{
			GameObject go = Game.PrefabPool.Get("MapStarFly");
			if (go == null)
				continue;
			
			MapStarFly star = go.GetComponent<MapStarFly>();
			if (star == null)
				continue;
			
			Animator anim = go.GetComponent<Animator>();
			// Only the last star's clip length is kept; it sets the final wait.
			if (anim != null)
				animLength = anim.GetCurrentAnimatorStateInfo(0).length;
			
			posStart = mapButton.GetStarPos(i);
			star.Fly(posStart, posEnd);
			if (uiMap != null)
				star.OnDone += uiMap.IncZoneProgress;

			yield return new WaitForSeconds(0.5f);
		}
		
		// Every star already waited 0.5 s, so this adds the rest of the last star's clip before
		// the counters are cleared.
		yield return new WaitForSeconds(animLength - 0.5f);

		PlayerData.levelNewStars = 0;
		hadNewStars = true;
	}
	
	private IEnumerator MoveMarkerIfNeededCR()
	{
		if (mapMarker == null)
			yield break;
		
		// Only runs after RefreshLevels left the marker one level back following an advance.
		if (PlayerData.levelAdvanced == false)
			yield break;
		
		// Give enough time to login via network
		float timeStart = Time.realtimeSinceStartup;
		// One shared 5-second budget covers both login waits, since timeStart is read once.
		float timeOut = 5f;// seconds
		while(Game.FBHelper.loginInProgress && Time.realtimeSinceStartup - timeStart < timeOut)
			yield return new WaitForSeconds(0.2f);
		
		while(FlightHelper.loginInProgress && Time.realtimeSinceStartup - timeStart < timeOut)
			yield return new WaitForSeconds(0.2f);
		
		Log.Debug("Waiting all done");
		
		// Cleared before the animation so a later Reload or RefreshLevels won't step the marker
		// back again.
		PlayerData.levelAdvanced = false;
		// Move mapmarker to next spot
		int levelTo = PlayerData.levelProgress.Current;
		int levelFrom = levelTo - 1;
		Transform nodeFrom = MapUtil.GetLevelTransform(levelFrom, chunks);
		Transform nodeTo = MapUtil.GetLevelTransform(levelTo, chunks);
		
		if (nodeFrom == null || nodeTo == null)
			yield break;
			
		mapMarker.gameObject.SetActive(true);
		MapUtil.MoveMarkerToLevel(mapMarker, nodeFrom);
		
		Vector3 posStart = nodeFrom.position;
		Vector3 posEnd = nodeTo.position;
		
		// Because curr can exceed total on the final frame, t can pass 1, but Vector3.Lerp clamps
		// t to 1.
		float total = GlobalConfig.Instance.moveMarkerDuration;
		float curr = 0f;
		
		// Map UI input is disabled while the marker moves and restored after the save.
		SetUIMapInteractable(false);
		yield return null;
		
		while (curr <= total)
		{
			curr += Time.deltaTime;
			float t = curr / total;
			mapMarker.position = Vector3.Lerp(posStart, posEnd, t);
			yield return null;
		}
		
		// Snaps the marker onto the destination node once the lerp ends.
		MapUtil.MoveMarkerToLevel(mapMarker, nodeTo);
		
		yield return null;
		PlayerData.Save();
		SetUIMapInteractable(true);
		
		// Looks for a friend marker on the node just left, so passing a friend can show a brag
		// screen.
		yield return StartCoroutine(ShowAndWaitBragUICR(nodeFrom));
		
		// After clear level, bring up UILevelSelect
		Game.UIMgr.Open("UILevelSelect");
		Log.Debug("MoveMarkerIfNeededCR done");
	}

	private IEnumerator CheckNotEnoughStarsCR()
	{
		if (hadNewStars == false)
			yield break;

		hadNewStars = false;
		
		// Get chunk at level reached
		int level = PlayerData.levelProgress.Reached - 1;
		
		// Reached minus one is the index of the furthest level reached.
		Transform t = MapUtil.GetLevelTransform(level, chunks);
		if (t == null)
			yield break;

		MapChunk chunk = t.GetComponentInParent<MapChunk>();
		if (chunk == null)
			yield break;

		string chunkName = chunk.name;
		if (PlayerData.inventory.Get(chunkName) > 0)
		{
			// already have
			yield break;
		}
		
		// Opens the gate UI with no next chunk when the level requirement is met but stars are
		// short.
		if (!chunk.IsMeetStarReq() && chunk.IsMeetLevelReq())
		{
			OpenUnlockZoneUI(chunk, null);
			while (Game.UIMgr.IsOpen("UIMapZoneGate"))
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	private IEnumerator WaitChanceForOfferCR()
	{	
		// Polls every 2 seconds until an offer is pending and the helper is ready, then waits
		// until the map is topmost.
		while(!PlayerData.iapOffer.HasPending() || !Game.SwrveHelper.Instance.IsReady)
		{
			yield return new WaitForSeconds(2f);
		}
		
		while(!Game.UIMgr.IsTopLayerUI(UI_NAME))
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		PlayerData.iapOffer.Start();
	}
	
	private IEnumerator ShowAndWaitBragUICR(Transform nodeFrom)
	{
		// This local shadows the template field and looks up the marker clone on the node.
		GameObject friendMarker = Game.Util.Find(nodeFrom.gameObject, "FriendMarker");
		if (friendMarker == null)
			yield break;
		
		FBFace face = friendMarker.GetComponentInChildren<FBFace>();
		if (face == null)
			yield break;

		string id = face.GetFBID();
		Game.FBHelper.User friend = Game.FBHelper.GetUser(id);
		if (friend == null)
			yield break;

		Dictionary<string, object> payload = new Dictionary<string, object>();
		payload.Add("friendId", id);
		// The friend's level is one below the user's new current level.
		payload.Add("friendLevel", PlayerData.levelProgress.Current - 1);
		payload.Add("userLevel", PlayerData.levelProgress.Current);

		Game.UIMgr.Open("UIBragLevel", payload);
		yield return null;
		
		while(Game.UIMgr.IsOpen("UIBragLevel"))
		{
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	private IEnumerator DungeonPopupCheckCR()
	{
		if (!PlayerData.dungeonShowPopup)
			yield break;

		if (!PlayerData.dungeonShowPopupToday)
			yield break;

		var dc = DungeonConfig.Instance;
		if (dc == null)
			yield break;

		if (!dc.IsActiveTime())
			yield break;

		// first time played, wait until player reaches the minimum level
		// or next day if it's still in active time
		if (PlayerData.dailyLogin.LoginCount == 0 && PlayerData.levelProgress.Reached < dc.minLevelReq)
			yield break;

		// The daily flag is cleared before opening, so the popup appears at most once while it
		// stays false.
		PlayerData.dungeonShowPopupToday = false;
		
		Game.UIMgr.Open("UIEventPopup");
		
		while(Game.UIMgr.IsOpen("UIEventPopup"))
		{
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	private IEnumerator DailyRewardCheckCR()
	{
		if (PlayerData.dailyLogin == null)
			yield break;
		
		// First-time players are skipped, along with repeat logins and players who haven't
		// finished the named tutorial.
		if (PlayerData.dailyLogin.LoginCount <= 0)
			yield break; // only show when it's not first time

		if (!PlayerData.dailyLogin.IsNewLogin)
			yield break;
		
		if (!PlayerData.IsTutorialDone("Horoscope Dialogue"))
			yield break;
		
		Game.UIMgr.Open("UIDailyReward");

		while(Game.UIMgr.IsOpen("UIDailyReward"))
		{
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	private void PopulateChunks()
	{
		// UIMap is opened and cached even if no chunk config exists.
		var uiMapGo = Game.UIMgr.Open(UI_NAME);
		uiMap = uiMapGo.GetComponent<UIMap>();

		if (MapChunkConfig.Instance == null)
			return;

		if (mapMarker != null)
		{
			// The marker is parked hidden under mapContent until SetLevelCurrent places it.
			mapMarker.transform.SetParent(mapContent);
			mapMarker.gameObject.SetActive(false);
		}

		bool unlockInteractable = true;
		bool prevCleared = true;
		GameObject prefab = null;
		for (int i=0; i<MapChunkConfig.Instance.mapChunkPrefabs.Length; i++)
		{
			prefab = MapChunkConfig.Instance.mapChunkPrefabs[i];
			if (prefab == null)
				continue;

			MapChunk chunk = prefab.GetComponent<MapChunk>();
			if (chunk == null)
				continue;

			GameObject go = Instantiate(prefab);
			MapChunk addedChunk = MapUtil.AddMapChunk(mapContent, go);
			addedChunk.SetDecalSpawnerReference(decalSpawner);
			addedChunk.IsDungeon = false;
			chunks.Add(addedChunk);
			
			// A fog can be interactable only if the previous gate is cleared. With only A cleared:
			// A gets unlocked fog; B gets interactable fog and becomes chunkCurrent; C gets
			// locked, non-interactable fog.
			unlockInteractable = prevCleared;
			prevCleared = PlayerData.GateIsCleared(prefab.name);

			// The last prefab gets no fog, so it can never become chunkCurrent.
			if (i == MapChunkConfig.Instance.mapChunkPrefabs.Length - 1)
				continue; // no fog for last section

			bool unlockFog = unlockInteractable && !prevCleared;
			GameObject fog = AddChunkFog(go.transform, prevCleared, unlockFog);

			if (fog != null)
			{
				var mapChunkFogAnim = fog.GetComponent<MapChunkFogAnim>();
				addedChunk.Fog = mapChunkFogAnim;
			}

			// In dungeon mode no chunk is chosen as current.
			if (unlockFog && !PlayerData.IsDungeonActive)
			{
				chunkCurrent = addedChunk;
			}
		}
		
		// End blocker
		AddEndFog(mapContent);
	}
	
	private GameObject AddChunkFog(Transform parent, bool isUnlocked, bool isInteractable)
	{
		// Any missing step returns null, and the chunk is then left without a Fog reference.
		if (string.IsNullOrEmpty(fogPath))
			return null;

		GameObject goAsset = Resources.Load<GameObject>(fogPath);
		if (goAsset == null)
			return null;
	
		GameObject goNew = Instantiate(goAsset);
		if (goNew == null)
			return null;

		RectTransform tNew = goNew.GetComponent<RectTransform>();
		if (tNew == null)
			return null;

		goNew.name = "Fog";
		tNew.SetParent(parent);
		tNew.localScale = Vector3.one;
		tNew.anchoredPosition = new Vector2(0, 1);

		Vector2 offsetMin = tNew.offsetMin;
		Vector2 offsetMax = tNew.offsetMax;
		// Zeroing the horizontal offsets stretches the fog to the parent's full width, given the
		// prefab's stretched anchors.
		offsetMin.x = 0;
		offsetMax.x = 0;
		tNew.offsetMin = offsetMin;
		tNew.offsetMax = offsetMax;

		Animator animator = goNew.GetComponent<Animator>();
		if (animator != null)
		{
			// Already-unlocked fog jumps straight to its Unlocked state instead of playing the
			// transition.
			animator.SetBool("Unlocked", isUnlocked);
			if (isUnlocked)
				animator.Play("Unlocked");
		}

		Button button = goNew.GetComponent<Button>();
		if (button != null)
		{
			button.interactable = isInteractable;
		}
		
		return goNew;
	}
	
	private void AddEndFog(Transform parent)
	{
		// The blocker joins the chunks list, so its nodes extend level numbering and it becomes
		// the last chunk RefreshLevels reads.
		GameObject assetEndBlocker= MapChunkConfig.Instance.blockerPrefab;
		
		if (assetEndBlocker == null)
			return;
		
		GameObject goNew = Instantiate(assetEndBlocker);
		MapChunk chunk = MapUtil.AddMapChunk(mapContent, goNew);
		chunk.IsDungeon = false;
		chunks.Add(chunk);
		
		if (chunk == null)
			return;

		GameObject comingSoonText = chunk.GetComingSoonText();
		if (comingSoonText != null)
			comingSoonText.SetActive(true);
	}

	// Private Methods
	#region Private Methods

	private bool CheckZoneUnlock()
	{
		// Checks the zone holding the furthest reached level.
		int lastLevel = PlayerData.levelProgress.Reached - 1;
		Transform t = MapUtil.GetLevelTransform(lastLevel, chunks);

		if (t == null)
			return false;
		
		// No fog unlock happens at or past the map's last level.
		if (lastLevel >= levelMax)
			return false; // do not fog unlock here at very end of map
		
		MapChunk chunk = t.GetComponentInParent<MapChunk>();
		if (chunk == null)
			return false;
		
		string chunkName = chunk.name;
		
		// Triggers when the zone reports unlocked but its inventory entry is absent; the search
		// stops one short of the end, so the last chunk gets a null next chunk.
		if (chunk.IsZoneUnlocked() && PlayerData.inventory.Get(chunkName) <= 0)
		{
			// Find next chunk
			MapChunk chunkNext = null;
			for (int i=0; i<chunks.Count - 1; i++)
			{
				if (chunks[i] != chunk)
					continue;

				chunkNext = chunks[i+1];
				break;
			}
			
			OpenUnlockZoneUI(chunk, chunkNext);
			
			return true;
		}

		return false;
	}
	
	private void MapScrollPos(Vector3 posObject, float scrollRatio)
	{
		if (mapContent == null)
			return;
		
		if (mapScroll == null)
			return;

		Vector3 localPos = mapContent.InverseTransformPoint(posObject);
		RectTransform r = mapScroll.GetComponent<RectTransform>();

		float scrollHeight = r.rect.height; 
		float scrollTargetHeight = scrollHeight * scrollRatio;

		float contentHeight = mapContent.rect.height;
		
		// Maps the node height into the scroll range: viewport 1000, ratio 0.5, content 5000,
		// local y 2500 gives (2500-500)/4000 = 0.5. The y value is taken relative to mapContent's
		// pivot.
		float normalizedPos = (localPos.y - scrollTargetHeight) / (contentHeight - scrollHeight);

		normalizedPos = Mathf.Clamp01(normalizedPos);
		
		mapScroll.verticalNormalizedPosition = normalizedPos;
	}

	private void IncrementMapEnterCount()
	{
		// Stored in PlayerPrefs, so the count persists across sessions.
		int i = PlayerPrefs.GetInt("GSMapEnterCount", 0);
		PlayerPrefs.SetInt("GSMapEnterCount", i + 1);
	}

	private void OnLevelReachedUpdate() 
	{
		if (friendMarker == null)
			return;
		
		if (FlightHelper.levelReached == null)
			return;

		if (FlightHelper.levelReached.Count <= 0)
			return;
		
		foreach (var leveReachedSet in FlightHelper.levelReached)
		{
			Game.FBHelper.User user = Game.FBHelper.GetUser(leveReachedSet.fbId);
			if (user == null)
				continue;

			// The player's own entry gets no friend marker.
			if (Game.FBHelper.CurrentUser.userId == user.userId)
				continue;

			int level = leveReachedSet.level;
			Transform node = MapUtil.GetLevelTransform(level, chunks);
			
			if (node == null)
				continue;

			// Do not add new friend marker if an existing marker already on the node
			if(Game.Util.Find(node.gameObject, "FriendMarker") != null)
				continue;
			
			// Each qualifying node gets one clone of the hidden template, named so later lookups
			// can find it.
			GameObject go = Instantiate(friendMarker.gameObject);
			if (go == null)
				continue;
			
			go.name = "FriendMarker";
			go.transform.SetParent(node);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			go.SetActive(true);
			
			// Keeps the player's marker drawn above a friend marker on the same node.
			GameObject goMarker = Game.Util.Find(node.gameObject, "MapMarker");
			if (goMarker != null)
			{
				goMarker.transform.SetAsLastSibling();
			}
			
			// Set thumbnail
			FBFace face = go.GetComponentInChildren<FBFace>();
			if (face != null)
			{
				face.SetFBID(leveReachedSet.fbId);
			}
		}
		
		FriendMarkersUpdated = true;
	}

	private void OpenUnlockZoneUI(MapChunk chunk, MapChunk chunkNext)
	{
		// The zone gate UI reads these two keys; chunkNext may be null.
		var param = new Dictionary<string, object>();
		param.Add("chunk", chunk);
		param.Add("chunkNext", chunkNext);
		Game.UIMgr.Open("UIMapZoneGate", param);
	}

	private void SetUIMapInteractable(bool interactable)
	{
		if (uiMap == null)
			return;

		CanvasGroup canvasGroup = uiMap.GetComponent<CanvasGroup>();
		if (canvasGroup != null)
		{
			canvasGroup.interactable = interactable;
		}
	}

	private void OnEvent(int id, object payload)
	{
		if (id == EventType.MapButtonClick)
		{
			OnMapButtonClick((MapButtonClickArgs)payload);
		}
	}

	private void OnMapButtonClick(MapButtonClickArgs args)
	{
		if (args == null)
			return;

		int level = args.level;

		// Clicking the current node opens a UI; clicking any other node moves the marker there at
		// once.
		if (PlayerData.levelProgress.Current == level)
		{
			if (args.isLocked) // locked
			{
				Game.UIMgr.Open("UIMapZoneGate");
			}
			else // already here
			{
				Game.UIMgr.Open("UILevelSelect");
			}

			// Fire tutorial level triggers
			Game.SwrveHelper swrveHelper = Game.SwrveHelper.Instance;

			// Here we're going by button click, since level is incremented as soon as we win a level
			if (swrveHelper != null && swrveHelper.IsReady && level < 10)
			{
				// Level 0 sends Tutorial.Loadout.1; only levels 0 to 9 send events.
				string swrveEvent = "Tutorial.Loadout." + (level + 1);
				swrveHelper.NamedEventTriggerOnce(swrveEvent);
			}
		}
		else // move marker to new level
		{
			PlayerData.levelProgress.Current = level;
			SetLevelCurrent(level);
		}
	}

	private void CheckForMoreGames()
	{
		// The inventory entry records that More Games was added, so it is added at most once.
		if (PlayerData.inventory.Get("MoreGames") > 0)
			return;
		
		if (PlayerData.levelProgress.Reached < GlobalConfig.Instance.moreGamesMinLevel)
			return;

		// More Games should appear on this level. 
		MessageMgr.AddMoreGames();
		
		// Set the currency to reflect that this has appeared (For Latency Reasons, not guaranteed to get added to message list)
		PlayerData.inventory.Set("MoreGames", 1);
	}

	#endregion
}
