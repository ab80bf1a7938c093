/*
 * A map section holds a run of level nodes. It computes its star and unlock state once Init has
 * been called, and uses a coroutine started in Start to poll its overlap with the main camera
 * every 0.1 seconds. The first time the chunk comes into view, it takes a pooled button for each
 * node and refreshes it from level progress, then shows its canvas group. When the chunk leaves
 * the view, it destroys those buttons and hides the group again. While the chunk covers more than
 * half the camera area, it asks the decal spawner to show its decal.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Game = Torrobex.Game;

[HelpURL("https://wiki.example/sgx/tech/updating-map")]
public class MapChunk : MonoBehaviour 
{
	#region Public
	/// <summary>
	/// Filled by the caller before Init; levelStart is the level index of the first node, and
	/// prevChunkName is the inventory key whose count shows whether the previous chunk is unlocked.
	/// </summary>
	public class InitParam
	{
		public int levelStart;
		public int levelReached;
		public int levelTotalCount;
		public LevelProgress levelProgress;
		public string prevChunkName;
	}
	#endregion
	#region Exposed
	[ResourcePath(typeof(GameObject))]
	[SerializeField] private string decalPath;
	[SerializeField] private int starsNeeded;
	[Header("Map Gate")]
	[ResourcePath(typeof(Sprite))][SerializeField] private string mapIconPath;
	[SerializeField] [ResourcePath(typeof(Sprite))] private string gatePath;
	[ResourcePath(typeof(GameObject))][SerializeField] private string zoneGateZodiacPath;
	[I2Term]public string zoneName;
	[I2Term]public string zoneSubtitle;
	[Space(20)]
	[SerializeField] [Tooltip("What achievement will be triggered on unlocking this chunk?")] private Achievement.Event onClearTrigger;
	[SerializeField] private int gemRewardValue;
	[SerializeField] private GameObject blockerComingSoonText;
	[SerializeField] private Transform[] nodes;
	#endregion

	public MapChunkFogAnim Fog { get; set; }

	/// <summary>
	/// Each resource is loaded only when its path is set, so an empty path leaves that getter
	/// returning null.
	/// </summary>
	void Awake()
	{
		if(!string.IsNullOrEmpty(gatePath))
		{
			gateSprite = Resources.Load<Sprite>(gatePath);
		}
		if(!string.IsNullOrEmpty(mapIconPath))
		{
			mapIconSprite = Resources.Load<Sprite>(mapIconPath);
		}
		if(!string.IsNullOrEmpty(decalPath))
		{
			decal = Resources.Load<GameObject>(decalPath);
		}

		canvasGroup = GetComponent<CanvasGroup>();
	}
	
	void Start () 
	{
		// The camera rectangle is measured once here and reused by every visibility check. It is
		// built with its y bounds swapped, so its height is negative, which is why both sides go
		// through Abs.
		rectCam       = GetCamWorldRect();
		camAreaVal    = Mathf.Abs(rectCam.width) * Mathf.Abs(rectCam.height);

		StartCoroutine( CheckVisibility() );
	}

	public bool IsDungeon { get; set; }
	public GameObject GetDecal() 	{ return decal; }
	public Sprite 	  GetGateSprite() 	{ return gateSprite; }
	public Sprite 	  GetMapIconSprite() 	{ return mapIconSprite; }
	public int        GetStarsNeeded() { return starsNeeded; }
	public int        GetStarsCount () { return starsCount; }
	public int        GetGemRewardValue() { return gemRewardValue; }

	public int        GetLevelMin() 	 { return levelMin; }
	public int        GetLevelMax() 	 { return levelMax; }
	public bool       IsMeetLevelReq() { return isMeetLevelReq; }
	public bool       IsMeetStarReq () { return starsCount >= starsNeeded; }

	public void SetDecalSpawnerReference(BGDecalSpawner spawner)
	{
		spawnerRef = spawner;
	}

	/// <summary>
	/// Must run before the chunk becomes visible, because RefreshButtons reads the level range and
	/// progress set here. For example, levelStart 20 with 15 nodes gives levels 20 through 34.
	/// </summary>
	public void Init(InitParam param)
	{
		levelProgress     = param.levelProgress;

		levelMin          = param.levelStart;
		levelMax          = param.levelStart + nodes.Length-1;
		levelTotalCount   = param.levelTotalCount;

		levelReached      = levelProgress.Reached;

		// With no previous chunk name, isPrevChunkUnlocked keeps its default of true, so the first
		// chunk is never locked by this rule.
		if(!string.IsNullOrEmpty(param.prevChunkName))
		{
			if(PlayerData.inventory.Get(param.prevChunkName) > 0)
			{
				isPrevChunkUnlocked = true;
			}
			else
			{
				isPrevChunkUnlocked = false;
			}
		}
		starsCount        = levelProgress.CountStars(levelMin, levelMax);
		if(levelProgress != null)
		{
			// The level requirement counts as met once the chunk's last level has at least one
			// star.
			isMeetLevelReq    = levelProgress.GetStar(levelMax) > 0;
		}

		// Fog is only updated if it was assigned before Init is called.
		if(Fog != null)
		{
			Fog.SetStars(GetStarsCount(), GetStarsNeeded());
			Fog.SetZoneName(zoneName);
		}
	}

    public int NodeCount
    {
        get 
        {
            if (nodes != null)
                return nodes.Length;
            else
                return 0;
        }
    }

    public Transform GetNode(int index)
    {
        // An out-of-range index gives null rather than throwing.
        if (index < 0 || index >= nodes.Length)
            return null;
        return nodes[index];
    }

	public bool IsZoneUnlocked()
	{
		return IsMeetStarReq() && IsMeetLevelReq();
	}
		

	public GameObject GetComingSoonText()
	{
		return blockerComingSoonText;
	}

	public void OnButtonCloud() 
	{ 
		Game.UIMgr.Open("UIMapZoneGate");
	}

	public string GetZoneGateZodiacPath() { return zoneGateZodiacPath; }
	public Achievement.Event GetOnClearAchievementEventReport() { return onClearTrigger; }

	public void OnClickComingSoon()
	{
		Game.UIMgr.MsgBoxOK(
			new Game.UIMsgBoxOK.Param
			{
				title   = LocConfig.Instance.moreLevelsComingTitle,
				message = LocConfig.Instance.moreLevelsComingBody
			});
	}

	/// <summary>
	/// Button i shows level levelMin + i, so the list must follow the node order FillButtons
	/// created.
	/// </summary>
	public void RefreshButtons()
	{
		if(buttons.Count <= 0)
			return;

		for(int i=0; i < buttons.Count; i++)
		{
			MapButton b = buttons[i];

			if(b == null)
				continue;

			int index = i + levelMin;
			int count = levelProgress.GetStar(index);
			bool played = levelProgress.GetPlayed(index);
			// An unplayed level is passed as -1 stars, which separates it from a played level with
			// zero stars.
			if(!played)
				count = -1;

			bool isDoneDungeon = PlayerData.dungeonCompleted;

			// Nodes past the total level count stay disabled. For example, with 30 levels, index
			// 30 and above are done.
			bool isDone    = index >= levelTotalCount;
			// A level is locked if it lies beyond the highest reached level, or if the previous
			// chunk is locked. For example, with levelReached 22, level 23 is locked.
			bool isLocked  = index > levelReached || !isPrevChunkUnlocked;
			// On a dungeon chunk, a starred level stays disabled and is marked done while the
			// player data's dungeonCompleted flag is false.
			bool isClearedToday = IsDungeon && count > 0 && !isDoneDungeon;
			bool isEnabled = !isDone && !isLocked && !isClearedToday;

			b.Set(index, count, isEnabled, isLocked);
			b.SetDone(isClearedToday);
		}
	}

	/// <summary>
	/// Forcing hasChanged to true makes the first pass evaluate visibility even if the transform
	/// never moved. After that, a pass only does work when the transform has changed since the
	/// previous one.
	/// </summary>
	private IEnumerator CheckVisibility ()
	{
		yield return new WaitForSeconds(mapChunkUpdateRate);

		RectTransform rt = GetComponent<RectTransform>();
		if(rt == null)
			yield break;

		this.transform.hasChanged = true;
		bool isVisiblePrev = false;
		if(canvasGroup != null)
		{
			canvasGroup.alpha = 0f;
		}
		while ( true )
		{
			if ( !this.transform.hasChanged )
			{
				yield return new WaitForSeconds(mapChunkUpdateRate);
				continue;
			}
			
			float area              = 0f;
			bool  doesIntersect     = IsIntersectWithCamera(rt, out area);
			if ( doesIntersect && camAreaVal != 0f ) 
			{
				// The overlap is compared with the camera area. For example, a 10×6 camera gives
				// 60, and an overlap of 40 is 0.67, so the decal is shown.
				if ( area / camAreaVal > 0.5f && spawnerRef != null ) 
				{
					spawnerRef.SetActiveDecal(decal, IsZoneUnlocked(), true);
				}

				// Buttons are built only on the edge from hidden to visible, so staying in view
				// does not respawn them.
				if(!isVisiblePrev)
				{
					FillButtons();
					RefreshButtons();
					isVisiblePrev = true;
					if(canvasGroup != null)
					{
						canvasGroup.alpha = 1f;
					}
				}
			} 
			else if(isVisiblePrev)
			{
				RemoveButtons();
				isVisiblePrev = false;

				if(canvasGroup != null)
				{
					canvasGroup.alpha = 0f;
				}
			}
			// Clearing the flag here means later passes skip straight to waiting until something
			// moves the transform again.
			this.transform.hasChanged = false;
			yield return new WaitForSeconds(mapChunkUpdateRate);
		}
	}
	
	/// <summary>
	/// The top viewport y goes into yMin and the bottom into yMax, so the rectangle is inverted.
	/// IsIntersectWithCamera builds its own rectangle the same way and compares the two with
	/// allowInverse.
	/// </summary>
	private Rect GetCamWorldRect()
	{
		Vector3 BottomLeft  = Camera.main.ViewportToWorldPoint( Vector3.zero );
		Vector3 TopRight    = Camera.main.ViewportToWorldPoint( Vector3.one );
		
		return new Rect
		{
			xMin = BottomLeft.x,
			yMin = TopRight.y,
			xMax = TopRight.x,
			yMax = BottomLeft.y
		};
	}
	
	/// <summary>
	/// Takes the axis-aligned bounds of the four world corners and, on overlap, returns the
	/// intersection area. For example, a chunk spanning x 0–4, y 0–3 against a camera spanning x
	/// 2–6, y 1–5 gives right 4, left 2, top 3, bottom 1, so the area is 2×2 = 4.
	/// </summary>
	private bool IsIntersectWithCamera(RectTransform rt, out float area)
	{
		area             = 0f;
		
		Vector3[] corners = new Vector3[4];
		rt.GetWorldCorners(corners);
		
		var rt_BL        = Vector3.zero;
		var rt_TR        = Vector3.zero;
		for(int i = 0; i < corners.Length; ++i)
		{
			Vector3         corner       = corners[i];
			
			if(i == 0)
			{
				rt_BL       = corner;
				rt_TR       = corner;
			}
			else
			{
				if(rt_BL.x > corner.x) rt_BL.x = corner.x;
				if(rt_BL.y > corner.y) rt_BL.y = corner.y;
				if(rt_TR.x < corner.x) rt_TR.x = corner.x;
				if(rt_TR.y < corner.y) rt_TR.y = corner.y;
			}
		}
		
		Rect rectRT      = new Rect
		{
			xMin = rt_BL.x,	 yMin = rt_TR.y,
			xMax = rt_TR.x,	 yMax = rt_BL.y
		};
		
		bool is_overlap  = rectRT.Overlaps(rectCam, true);
		
		if(is_overlap)
		{
			Rect intersection = new Rect();
			
			float fRight	= Mathf.Min(rectRT.xMax, rectCam.xMax);
			float fLeft		= Mathf.Max(rectRT.xMin, rectCam.xMin);
			
			// Because both rectangles are inverted, yMin holds the top edge, so the lower of the
			// two tops and the higher of the two bottoms bound the intersection.
			float fTop		= Mathf.Min(rectRT.yMin, rectCam.yMin); 
			float fBottom	= Mathf.Max(rectRT.yMax, rectCam.yMax);
			
			intersection.x		= Mathf.Min(fRight, fLeft);
			intersection.y		= Mathf.Min(fTop, fBottom);
			intersection.width	= Mathf.Max(0.0f, fRight - fLeft);
			intersection.height	= Mathf.Max(0.0f, fTop - fBottom);
			area				= intersection.width * intersection.height;
		}
		
		return is_overlap;
	}
	
	/// <summary>
	/// Existing buttons are removed first so that a repeat call does not stack a second set on the
	/// nodes. A clone without a MapButton is left under its node but is not tracked.
	/// </summary>
	private void FillButtons()
	{
		if(nodes == null)
		{
			Log.Error("Please assign nodes to " + this.name);
			return;
		}
		if(buttons == null)
			return;

		RemoveButtons();

		int length = nodes.Length;
		for(int i = 0; i < length; i++)
		{
			Transform n = nodes[i];
			GameObject clone = Game.PrefabPool.Get("MapButton", true);
			if(clone == null)
				continue;
			clone.transform.SetParent(n);
			clone.transform.ResetLocal();

			MapButton button = clone.GetComponent<MapButton>();
			if(button == null)
				continue;

			buttons.Add(button);
		}
	}

	/// <summary>
	/// Every tracked button object is destroyed and the list emptied, so RefreshButtons does
	/// nothing until the next FillButtons.
	/// </summary>
	private void RemoveButtons()
	{
		foreach(MapButton b in buttons)
		{
			if(b == null)
				continue;
			
			Game.Util.Destroy(b.gameObject);
		}
		buttons.Clear();
	}

	private System.Collections.Generic.List<MapButton> buttons = new System.Collections.Generic.List<MapButton>();

	private LevelProgress levelProgress;

	private int levelReached;

	private GameObject decal;
	private Sprite mapIconSprite;
	private Sprite gateSprite;

	private BGDecalSpawner spawnerRef;

	/// <summary>
	/// Seconds between visibility passes, including the first delay after Start.
	/// </summary>
	private float			mapChunkUpdateRate	= 0.1f;	
	/// <summary>
	/// A zero camera area disables all visibility handling, which also avoids dividing by zero.
	/// </summary>
	private float           camAreaVal;
	private Rect            rectCam             = new Rect();
	private bool            isMeetLevelReq      = false;
	
	private int levelMin;
	private int levelMax;
	private int levelTotalCount;
	
	private int starsCount;
	/// <summary>
	/// Defaults to true so that a chunk whose Init gets no previous chunk name stays unlocked.
	/// </summary>
	private bool isPrevChunkUnlocked = true;
	private CanvasGroup canvasGroup;
}
