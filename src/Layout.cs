/*
 * Builds a hexagonal bubble grid from a LayoutConfig when the level starts, creates a Bubble for
 * each filled cell, and snaps fired bubbles into empty cells. Each attach then runs as one
 * coroutine chain: bounce the neighbours, pop matching clusters of three or more, drop bubbles no
 * longer connected to the grid's fixed or pivot cells, process bombs and overlays, slide the whole
 * layout toward bubbleLimit, and finish in OnEndTurn. The LayoutGrid (types and overlays) and the
 * bubbles array share one index space, and every pop, detach, attach and spawn updates both.
 * Scoring uses a streak that rises once per scoring turn and resets when an attach makes no match.
 * UpdateStats estimates which bubbles the player can reach by casting a fan of aim lines from
 * ShootPos, each with one wall bounce.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MMLog = Altitude.Log;

/// <summary>
/// Two virtual hooks set behaviour that varies by mode: NeedToAddForce (off by default) and
/// AdjustYPos (on by default), along with the other virtual Init and position methods.
/// </summary>
public class Layout : MonoBehaviour
{
  [SerializeField]
  private float forceMult = 10f;
  [SerializeField]
  private Transform bubbleLimit;
  [SerializeField]
  private Transform ceilingLimit;
  public ObjectPool scoreFXPool;

  /// <summary>
  /// The aim fan runs from 20 up to 158 degrees in 2-degree steps, which gives 70 directions; 90
  /// degrees points straight up.
  /// </summary>
  private const int ANGLE_START = 20;
  private const int ANGLE_END = 160;

  protected Vector2 bubbleSize;
  protected Vector2 bubbleSizeHalf;
  protected Vector2 bubbleSpace;
  /// <summary>
  /// Vertical distance between row centres, before bubbleSpace.y is added; set in InitSizes.
  /// </summary>
  protected float bubbleHeight;
  protected float totalWidth;
  /// <summary>
  /// Local position of cell (0,0). Every other cell is offset from it rightwards by column and
  /// downwards by row.
  /// </summary>
  protected Vector2 start;
  /// <summary>
  /// Ratio of row pitch to bubble height in a tight hex packing.
  /// </summary>
  protected float hexSpaceY = Mathf.Sqrt(3f) / 2f;
  protected float ut;
  protected float uu;
  /// <summary>
  /// Pool of concrete types drawn from when a cell is Random or when a BBot spawns a bubble.
  /// </summary>
  protected BubbleType[] validRandomBubbles;
  protected Rigidbody2D rb2D;

  protected LayoutConfig layoutConfig;
  protected LayoutGrid grid;
  /// <summary>
  /// Bubble objects indexed with the same grid.GetIndex values as the LayoutGrid. A null entry
  /// means no live bubble, even if the grid cell still holds a type.
  /// </summary>
  protected Bubble[] bubbles;
  /// <summary>
  /// Filled by the last FindAndDetachOrphans: true for cells reachable from a fixed or pivot cell.
  /// UpdateStatsRemaining reads it again later.
  /// </summary>
  protected bool[] isAttachedSet;
  /// <summary>
  /// Visited flags for the recursive flood fill, so that each cell expands its neighbours at most
  /// once.
  /// </summary>
  protected bool[] isProcessedSet;
  /// <summary>
  /// True from the start of AttachBubbleCR until OnEndTurn finishes, and reset early only if the
  /// snap fails.
  /// </summary>
  protected bool isAttaching = false;

  private bool scoreStreakAdded;
  /// <summary>
  /// Starts at -1 so the first scoring turn raises it to 0 and pays the base score scoreStreakStart
  /// per pop. scoreStreakAdded limits the rise to one step per turn.
  /// </summary>
  private int scoreStreak = -1;
  private int scoreStreakInc;
  private int scoreStreakStart;

  /// <summary>
  /// Cell of the most recently attached bubble. CheckForMatch, BounceAttachedBubbleCR and
  /// ProcessSpecialBubblesCR all work outward from it.
  /// </summary>
  private int attachedX = -1;
  private int attachedY = -1;
  /// <summary>
  /// Per-turn counts reported through OnBubblesReduced and cleared by ResetVarsAfterTurn.
  /// </summary>
  private int detachedCount = 0;
  private int poppedCount = 0;
  private int levelNumber;
  /// <summary>
  /// Number of occupied row-0 cells once InitBubbles has finished. GetTopRowPopped measures against
  /// it.
  /// </summary>
  private int topRowBubbleC = 0;
  /// <summary>
  /// Running count of detached bubbles whose type equals layoutConfig.dropBubbleType. It is not
  /// part of the per-turn reset.
  /// </summary>
  private int dropBubbleC = 0;

  /// <summary>
  /// Cells popped during this turn. ProcessSpecialBubblesCR checks their neighbours for overlays,
  /// and OnEndTurn clears the list.
  /// </summary>
  protected List<GridElem> poppedBubblesSet = new List<GridElem>();
  /// <summary>
  /// Queue of bombs and overlaid cells waiting to be resolved in order by ProcessSpecialBubblesCR.
  /// </summary>
  private List<GridElem> specialList = new List<GridElem>();
  /// <summary>
  /// BounceLine objects created from grid cells. Their cells are cleared to Null, and
  /// AdjustWellYPosCR destroys each one once it reaches bubbleLimit.
  /// </summary>
  private List<BounceLine> bounceLines = new List<BounceLine>();

  /// <summary>
  /// Raised at the end of each turn with (poppedCount, detachedCount).
  /// </summary>
  public System.Action<int, int> OnBubblesReduced;
  public System.Action OnPostAttach;
  /// <summary>
  /// stats counts the bubble types reachable along the aim fan, plus same-type neighbours of those
  /// bubbles. statsRemaining counts the types of all cells attached in the last connectivity pass.
  /// </summary>
  public LayoutStats stats = new LayoutStats();
  public LayoutStats statsRemaining = new LayoutStats();
  /// <summary>
  /// When true, an attach pushes rb2D, and a BBot spawn rejects cells that overlap a floor, cannon
  /// or wall collider.
  /// </summary>
  protected virtual bool NeedToAddForce()
  {
    return false;
  }

  /// <summary>
  /// Returning false makes AdjustWellYPosCR end at once, so the layout never moves vertically.
  /// </summary>
  protected virtual bool AdjustYPos()
  {
    return true;
  }

  /// <summary>
  /// Origin of the aim fan in UpdateStats. It should be set before LevelStartCR computes the first
  /// stats.
  /// </summary>
  public Vector3 ShootPos {get; set;}

  public int LevelNumber
  {
    get
    {
      return levelNumber;
    }
    set
    {
      levelNumber = value;
    }
  }

  /// <summary>
  /// The order matters. InitGrid needs layoutConfig, so SetLayoutConfig must be called before
  /// Start. InitSizes needs grid.Width, and InitBubbles needs the sizes to place bubbles. If no
  /// grid was built, nothing else is set up and the start sequence never runs.
  /// </summary>
  private void Start()
  {
    // reset defaults
    Bubble.count = 0;
    // These Bubble counters are static, so each new layout resets them for the level.
    Bubble.countFly = 0;
    Bubble.ceilingPos = ceilingLimit.position;

    if (BubbleConfig.Instance != null)
    {
      Bubble.bubbleRadius = BubbleConfig.Instance.bubbleSize.x * 0.5f;
    }

    // init static vars
    layerWall = LayerMask.GetMask("Wall");
    // The layer masks are static, so every Layout shares them.
    layerBubble = LayerMask.GetMask("Bubble");
    layerFloor = LayerMask.GetMask("Floor");
    layerCannon = LayerMask.GetMask("Cannon");

    // Fills the shared static direction list that UpdateStats sweeps.
    InitAccTestDirs();
    InitScoreStreak();
    InitGrid();

    if (grid == null)
    {
      MMLog.Warning("Something wrong with grid data");
      return;
    }

    InitSizes();
    InitBGM();
    InitBubbles();
    stats.Clear();
    rb2D = GetComponent<Rigidbody2D>();
    // Started by name, so the string must match the coroutine method exactly.
    StartCoroutine("LevelStartCR");
  }

  protected virtual void Update()
  {
  }

  /// <summary>
  /// Editor-only view of the grid: one small sphere per cell, coloured by type. Types without a
  /// case keep the previous sphere's colour.
  /// </summary>
  public void OnDrawGizmos()
  {
    if ( grid == null )
    {
      return;
    }

    Vector3 origWorldPos = transform.position;

    for (int y = 0; y < grid.Height; y++)
    {
      for (int x = 0; x < grid.Width; x++)
      {
        // Odd rows are shifted half a bubble right and hold one cell fewer, so their last column
        // is skipped.
        if (y % 2 == 1 && x >= grid.Width - 1)
        {
          break;
        }

        Vector3 localBubblePos = GridToLocalPos(x, y);
        BubbleType t = grid.Get(x, y);

        switch (t)
        {
          case BubbleType.Null:
            Gizmos.color = Color.black;
            break;
          case BubbleType.Random:
            Gizmos.color = Color.grey;
            break;
          case BubbleType.Red:
            Gizmos.color = Color.red;
            break;
          case BubbleType.Green:
            Gizmos.color = Color.green;
            break;
          case BubbleType.Blue:
            Gizmos.color = Color.blue;
            break;
          case BubbleType.Yellow:
            Gizmos.color = Color.yellow;
            break;
          case BubbleType.Purple:
            Gizmos.color = Color.magenta;
            break;
        }

        Gizmos.DrawSphere(origWorldPos + localBubblePos, 0.1f);
      }
    }
  }

  /// <summary>
  /// Entry point for a fired bubble that has landed. The whole attach turn runs as a coroutine, and
  /// a null object is ignored.
  /// </summary>
  public void AttachBubble(GameObject go)
  {
    if (go == null)
    {
      return;
    }

    StartCoroutine("AttachBubbleCR", go);
  }

  /// <summary>
  /// Current goal progress as a string. For PopTopCount the value is capped at the target: with
  /// target 5 and 7 top cells popped it returns "5". For SaveGhost it reports IsLevelWin as "1" or
  /// "0".
  /// </summary>
  public string GetGoalProgressParam1()
  {
    if (layoutConfig == null)
    {
      return string.Empty;
    }

    switch (layoutConfig.levelType)
    {
      case LevelType.PopAll:
        return GetTotalRemaining().ToString();
      case LevelType.PopTopCount:
        int c = Mathf.Min(layoutConfig.popTopCountValue, GetTopRowPopped());
        return c.ToString();
      case LevelType.DropBubbleType:
        return dropBubbleC.ToString();
      case LevelType.SaveGhost:
        return IsLevelWin()? "1" : "0";
    }

    return string.Empty;
  }

  /// <summary>
  /// Goal target as a string, shown beside GetGoalProgressParam1. PopAll has no target and returns
  /// an empty string.
  /// </summary>
  public string GetGoalProgressParam2()
  {
    if (layoutConfig == null)
    {
      return string.Empty;
    }

    switch(layoutConfig.levelType)
    {
      case LevelType.PopTopCount:
        return layoutConfig.popTopCountValue.ToString();
      case LevelType.DropBubbleType:
        return layoutConfig.dropBubbleCount.ToString();
      case LevelType.SaveGhost:
        return "1";
    }

    return string.Empty;
  }

  /// <summary>
  /// Ends a turn in which no bubble attached: waits a frame, then runs the orphan search, special
  /// processing and layout adjustment before OnEndTurn.
  /// </summary>
  public void OnFireBubbleDone()
  {
    StartCoroutine("FireBubbleDoneCR");
  }

  /// <summary>
  /// Clears the board directly without PopBubbleAt, so no score, pop count or popped-cell record is
  /// produced.
  /// </summary>
  public void PopAllBubbles()
  {
    for (int i = 0; i < bubbles.Length; i++)
    {
      if (bubbles[i] == null)
      {
        continue;
      }

      bubbles[i].Pop(true);
      bubbles[i] = null;
    }

    grid.Reset();
  }

  public void DetachAllBubbles()
  {
    for (int i = 0; i < bubbles.Length; i++)
    {
      if (bubbles[i] == null)
      {
        continue;
      }

      // Box bubbles are popped rather than dropped; every other type falls through Detach.
      if (bubbles[i].type == BubbleType.Box)
      {
        bubbles[i].Pop(true);
      }
      else
      {
        bubbles[i].Detach();
      }
      bubbles[i] = null;
    }

    grid.Reset();
  }

  public BubbleType[] GetUniqueTypes()
  {
    if (grid == null)
    {
      return null;
    }

    return grid.GetUniqueTypes();
  }

  /// <summary>
  /// Win checks per level type. SaveGhost and any other type return false here.
  /// </summary>
  public virtual bool IsLevelWin()
  {
    if ( layoutConfig == null )
    {
      return false;
    }

    if ( grid == null )
    {
      return false;
    }

    if (layoutConfig.levelType == LevelType.PopAll )
    {
      return GetTotalRemaining() <= 0;
    }
    else if ( layoutConfig.levelType == LevelType.PopTopCount )
    {
      return GetTopRowPopped() >= layoutConfig.popTopCountValue;
    }
    else if (layoutConfig.levelType == LevelType.DropBubbleType)
    {
      return dropBubbleC >= layoutConfig.dropBubbleCount;
    }

    return false;
  }

  public void SetLayoutConfig(LayoutConfig lc)
  {
    layoutConfig = lc;
  }

  public LayoutConfig GetLayoutConfig()
  {
    return layoutConfig;
  }

  /// <summary>
  /// Bombs hit by a fired bubble are queued rather than popped, so ProcessSpecialBubblesCR explodes
  /// them later in the turn. Every other bubble is popped with score.
  /// </summary>
  public void OnBubbleHitByFire(Bubble bubble)
  {
    if (bubble.type == BubbleType.Bomb ||
        bubble.type == BubbleType.BombC )
    {
      int x = -1, y = -1;

      if ( GetBubbleXY( bubble, out x, out y ) )
      {
        specialList.Add(new GridElem(bubble.type, x, y));
      }
    }
    else
    {
      PopBubble(bubble);
    }
  }

  /// <summary>
  /// Pops the collapsing bubble and re-runs the connectivity pass at once, so anything that hung
  /// only from it falls.
  /// </summary>
  public void OnBHoleCollapse(Bubble bubble)
  {
    PopBubble(bubble);
    FindAndDetachOrphans();
  }

  /// <summary>
  /// Finds the shifted bubble's index by reference and writes the bubble's current type into that
  /// cell, keeping the grid's type in step. The overlay is left as it is.
  /// </summary>
  public void OnBubbleShift(Bubble bubble)
  {
    if (bubble == null)
    {
      return;
    }

    for (int i = 0; i < bubbles.Length; i++)
    {
      if (bubbles[i] != bubble)
      {
        continue;
      }

      int x = -1, y = -1;
      grid.IndexToGrid(i, out x, out y);
      grid.Set( bubble.type, x, y );
      break;
    }
  }

  /// <summary>
  /// Destroys every bubble object but leaves the grid contents untouched.
  /// </summary>
  public void DestroyAllBubbles()
  {
    for (int i = 0, c = bubbles.Length; i < c; i++)
    {
      if (bubbles[i] == null)
      {
        continue;
      }

      Bubble.DestroyBubble(bubbles[i]);
      bubbles[i] = null;
    }
  }

  public void BubblesEndTurn()
  {
    for (int i = 0, c = bubbles.Length; i < c; i++)
    {
      Bubble bubble = bubbles[i];

      if (bubble != null)
      {
        bubble.OnEndTurn();
      }
    }
  }

  /// <summary>
  /// Neutralizes bubbles in the rings around the source; the ring count comes from GlobalConfig, or
  /// is 1 without it. For each one the grid takes the bubble's type after Neutralize and loses its
  /// overlay.
  /// </summary>
  public void Neutralize(int sourceX, int sourceY)
  {
    int level = 1;
    if (GlobalConfig.Instance != null)
    {
      level = GlobalConfig.Instance.boostNeutralLevels;
    }

    List<GridElem> neighbors = new List<GridElem>();
    grid.GetNeighbors(ref neighbors, sourceX, sourceY, level);

    foreach (GridElem e in neighbors)
    {
      int i = grid.GetIndex(e.x, e.y);

      if (i < 0 || i >= bubbles.Length )
      {
        continue;
      }

      if (bubbles[i] == null)
      {
        continue;
      }

      bubbles[i].Neutralize();
      grid.Set(bubbles[i].type, i);
      grid.SetO(BubbleOverlay.Null, i);
    }
  }

  /// <summary>
  /// Defaults: base 10 and step 5. Three scoring turns in a row then pay 10, 15 and 20 points per
  /// popped bubble.
  /// </summary>
  protected virtual void InitScoreStreak()
  {
    scoreStreak = -1;
    scoreStreakInc = 5;
    scoreStreakStart = 10;

    if (GlobalConfig.Instance != null)
    {
      scoreStreakInc = GlobalConfig.Instance.scoreStreakInc;
      scoreStreakStart = GlobalConfig.Instance.scoreStreakStart;
    }
  }

  /// <summary>
  /// Example: bubbleSize.x 1, bubbleSpace.x 0 and Width 10 give totalWidth 10 and start.x = 0.5 - 5
  /// = -4.5. Row-0 centres then run from -4.5 to 4.5, centred on the local origin.
  /// </summary>
  protected virtual void InitSizes()
  {
    BubbleConfig bc = BubbleConfig.Instance;

    if (bc == null)
    {
      return;
    }

    bubbleSize = bc.bubbleSize;
    bubbleSizeHalf = bubbleSize * 0.5f;
    bubbleSpace = bc.bubbleSpace;
    // Dividing by sqrt(3)/2 and multiplying by 0.75 equals multiplying by sqrt(3)/2. A bubble
    // height of 1 gives a row pitch of about 0.866.
    bubbleHeight = bubbleSize.y / hexSpaceY * 0.75f;
    totalWidth = (bubbleSize.x + bubbleSpace.x) * grid.Width;
    start.x = bubbleSizeHalf.x - (totalWidth * 0.5f);
    start.y = 0f;
  }

  /// <summary>
  /// Walks every cell, decodes its raw value into a type and an overlay, settles Box and Random
  /// cells into concrete types, creates the Bubble, and hooks up the events the layout handles.
  /// </summary>
  protected virtual void InitBubbles()
  {
    BubbleConfig bc = BubbleConfig.Instance;

    if (bc == null)
    {
      MMLog.Warning("Bubble Config is missing");
      return;
    }

    GlobalConfig gc = GlobalConfig.Instance;

    if (gc == null)
    {
      MMLog.Warning("Global Config is missing");
      return;
    }

    if ( layoutConfig != null )
    {
      validRandomBubbles = layoutConfig.GetValidBubbles();
    }

    Bubble.animalVariants = GetAnimalVariants();
    Bubble.validBubbles = validRandomBubbles;

    Bubble.CreateParam bp = new Bubble.CreateParam();
    bp.parent = transform;

    for (int y = 0; y < grid.Height; y++)
    {
      for (int x = 0; x < grid.Width; x++)
      {
        int i = grid.GetIndex(x, y);

        if (i < 0)
        {
          continue;
        }

        int val = grid.GetRaw(i);
        BubbleType type = LayoutGrid.GetBubbleType(val);

        if (type == BubbleType.Null)
        {
          continue;
        }

        // Box cells survive only by chance, as a percent. With boxChance 30 the threshold is 0.3,
        // so a roll of 0.5 turns the box into a Random bubble. The level numbered boxTutLevel - 1
        // forces 100 on its first play, and NemesisUtil.IsActive() always removes boxes.
        if (type == BubbleType.Box)
        {
          float boxChance = gc.boxChanceDefault;

          if (layoutConfig.boxChanceOverride > 0)
          {
            boxChance = layoutConfig.boxChanceOverride;
          }

          if (levelNumber == gc.boxTutLevel - 1 &&
              !PlayerData.GetLevelPlayed(levelNumber))
          {
            boxChance = 100f;
          }

          boxChance *= 0.01f;
          float chance = UnityEngine.Random.Range(0f, 1f);

          if (NemesisUtil.IsActive() || boxChance < chance)
          {
            type = BubbleType.Random;
          }
          else
          {
            // Incremented once per box cell that is kept, not once per level.
            Torrobex.Game.SwrveHelper.Instance.boxLevels++;
          }
        }

        // Random cells are written back to the grid as the chosen concrete type, so later matching
        // sees a real type.
        if (type == BubbleType.Random)
        {
          BubbleType rType = validRandomBubbles.Random();
          grid.Set(rType, x, y);
          type = rType;
        }

        Vector3 pos = GridToLocalPos(x, y);
        bp.localPos = pos;
        bp.type = type;
        bp.overlay = LayoutGrid.GetBubbleOverlay(val);

        GameObject go = Bubble.Create(bp);

        if (go == null)
        {
          // Creation failed, so the cell is cleared to keep the grid and the bubbles array
          // consistent.
          MMLog.Warning("Cannot create bubble. Param:\n{0}", JsonUtility.ToJson(bp));
          grid.Set( BubbleType.Null, x, y );
          continue;
        }

        // A bounce line occupies no grid cell: the cell is set to Null and the object is kept for
        // AdjustWellYPosCR.
        BounceLine bl = go.GetComponent<BounceLine>();

        if ( bl != null)
        {
          grid.Set( BubbleType.Null, x, y );
          bounceLines.Add(bl);
        }

        Bubble bubble = go.GetComponent<Bubble>();

        if ( bubble != null )
        {
          bubbles[i] = bubble;
          bubble.OnHitByFire += OnBubbleHitByFire;
          // Elem caches the cell so GetBubbleXY can find this bubble without scanning the whole
          // array.
          bubble.Elem = new GridElem(val, x, y);

          if (type == BubbleType.BHole)
          {
            bubble.OnBHoleCollapse += OnBHoleCollapse;
          }
          else if (type == BubbleType.BBot)
          {
            bubble.OnBBotSpawn += OnBBotSpawn;
          }

          // Only bubbles with the Shift overlay report shifts back to keep the grid type in step.
          if ( bp.overlay == BubbleOverlay.Shift )
          {
            bubble.OnBubbleShift += OnBubbleShift;
          }
        }
      }
    }

    // Counted after Random resolution and bounce-line clearing, so it is the real number of
    // occupied top cells.
    for (int x = 0; x < grid.Width; x++)
    {
      if (grid.Get(x, 0) != BubbleType.Null)
      {
        topRowBubbleC++;
      }
    }
  }

  protected virtual GameObject[] GetAnimalVariants()
  {
    if (layoutConfig == null)
    {
      return null;
    }

    BGConfig cfg = layoutConfig.GetBGConfig();

    if (cfg == null)
    {
      return null;
    }

    return cfg.animalVariants;
  }

  /// <summary>
  /// Sets the level's background music. A missing config, clip or audio manager skips it without
  /// error.
  /// </summary>
  protected virtual void InitBGM()
  {
    if ( layoutConfig == null )
    {
      return;
    }

    BGConfig cfg = layoutConfig.GetBGConfig();

    if ( cfg == null )
    {
      return;
    }

    if (cfg.bgMusic == null )
    {
      return;
    }

    if ( AudioMgrSGX.Instance == null )
    {
      return;
    }

    AudioMgrSGX.Instance.SetBGMusic(cfg.bgMusic, true);
  }

  /// <summary>
  /// The grid takes its width from the config and a fixed height of 100 rows. The per-cell arrays
  /// match: a width of 10 gives 1000 entries each.
  /// </summary>
  protected virtual void InitGrid()
  {
    if ( layoutConfig == null )
    {
      MMLog.Warning("layoutConfig is null");
      return;
    }

    BubbleConfig bc = BubbleConfig.Instance;

    if ( bc == null )
    {
      return;
    }

    grid = new LayoutGrid(layoutConfig.Width, 100);
    grid.Copy(layoutConfig.grid);

    // create bubbles array. should be done during instantiation
    int c = grid.Width * grid.Height;
    bubbles = new Bubble[c];
    isAttachedSet = new bool[c];
    isProcessedSet = new bool[c];
    bounceLines.Clear();
  }

  /// <summary>
  /// Inverse of GridToLocalPos. Rows grow downward, so y is negated. Example with size 1, no
  /// spacing, start (-4.5, 0) and pitch 0.866: (-3.9, -0.9) gives fy -1.04 and row 1. The odd-row
  /// offset of 0.5 then gives fx 0.1 and column 0. Results are clamped into the grid.
  /// </summary>
  protected virtual void LocalPosToGrid(Vector3 pos, out int x, out int y)
  {
    float fy = (pos.y - start.y) / (bubbleHeight + bubbleSpace.y);
    y = (int)Mathf.Round(-fy);

    if ( y < 0 )
    {
      y = 0;
    }

    float bXOffset = y % 2 == 0 ? 0f : bubbleSizeHalf.x;
    float fx = (pos.x - start.x - bXOffset) / (bubbleSize.x + bubbleSpace.x);
    x = (int)Mathf.Round(fx);

    if ( x < 0 )
    {
      x = 0;
    }

    int xMax = grid.Width - 1;

    // Odd rows have one fewer column, so their highest valid x is Width - 2.
    if (y % 2 == 1)
    {
      xMax = grid.Width - 2;
    }

    if (x > xMax)
    {
      x = xMax;
    }
  }

  /// <summary>
  /// Example with the same sizes: cell (2,1) gives x = -4.5 + 0.5 + 2 = -2.0 and y = -0.866.
  /// </summary>
  protected virtual Vector3 GridToLocalPos(int x, int y)
  {
    float bXOffset = y % 2 == 0 ? 0f : bubbleSizeHalf.x;

    Vector3 pos = Vector3.zero;
    pos.x = (start.x + bXOffset) + (x * (bubbleSize.x + bubbleSpace.x));
    pos.y = (start.y - (y * (bubbleHeight + bubbleSpace.y)));

    return pos;
  }

  /// <summary>
  /// Recursive flood fill from a reached cell. Each non-empty neighbour is marked attached and
  /// expanded, and isProcessedSet stops cycles. The recursion can go as deep as the largest
  /// connected cluster.
  /// </summary>
  protected virtual void AttachedSetFillNeighbors(GridElem start)
  {
    int i = grid.GetIndex(start.x, start.y);
    if (i < 0)
    {
      return;
    }

    if (isProcessedSet[i])
    {
      return;
    }

    isProcessedSet[i] = true;
    // The neighbour array is requested as a new allocation per call, since each recursion level
    // still iterates its own array.
    GridElem[] neighbors = grid.GetNeighborsAlloc(start.x, start.y);

    foreach (GridElem e in neighbors)
    {
      int index = grid.GetIndex(e.x, e.y);
      if (index < 0)
      {
        continue;
      }

      if (e.t == BubbleType.Null)
      {
        continue;
      }

      isAttachedSet[index] = true;
      AttachedSetFillNeighbors(e);
    }
  }

  /// <summary>
  /// Runs both at the start of an attach and at the end of every turn, so per-turn counts never
  /// leak between turns.
  /// </summary>
  private void ResetVarsAfterTurn()
  {
    detachedCount = 0;
    poppedCount = 0;
    scoreStreakAdded = false;
    specialList.Clear();
  }

  /// <summary>
  /// Resolves the attached cell. BstBomb pops normal bubbles within its ring range plus itself and
  /// counts as a match. BstRainbow tries a match for every normal type. BstNeutral pops itself,
  /// neutralizes its surroundings and returns false, which resets the streak. Any other type uses
  /// the ordinary cluster match.
  /// </summary>
  private bool CheckForMatch()
  {
    BubbleType type = grid.Get(attachedX, attachedY);

    if (type == BubbleType.BstBomb)
    {
      int level = 1;

      if (GlobalConfig.Instance != null)
      {
        level = GlobalConfig.Instance.boostBombLevels;
      }

      List<GridElem> neighbors = new List<GridElem>();
      grid.GetNeighbors( ref neighbors, attachedX, attachedY, level );

      foreach (GridElem e in neighbors)
      {
        if (!Bubble.IsNormalBubble(e.t))
        {
          continue;
        }

        PopBubbleAt(e.x, e.y);
      }

      PopBubbleAt(attachedX, attachedY);
      return true;
    }

    if (type == BubbleType.BstRainbow)
    {
      // rainbow boost goes in all directions!
      bool found = false;
      // Enumerates every BubbleType value, and the filter below keeps only the normal colours.
      System.Array bTypes = System.Enum.GetValues(typeof(BubbleType));

      foreach (BubbleType bt in bTypes)
      {
        if (!Bubble.IsNormalBubble(bt))
        {
          continue;
        }

        // Each colour is tried from the rainbow's cell. Matching compares neighbours against the
        // passed colour rather than the cell's own type, so the rainbow joins any colour. Once a
        // match pops the rainbow's cell, later colours still work from its coordinates.
        if (CheckForMatch(new GridElem(bt, attachedX, attachedY)))
        {
          found = true;
        }
      }

      // Makes sure the rainbow is gone even if no colour matched; if already popped, this does
      // nothing.
      PopBubbleAt(attachedX, attachedY);
      return found;
    }

    if (type == BubbleType.BstNeutral)
    {
      PopBubbleAt(attachedX, attachedY);
      Neutralize(attachedX, attachedY);
      return false;
    }

    return CheckForMatch(new GridElem(type, attachedX, attachedY));
  }

  /// <summary>
  /// Breadth-first growth of a same-type cluster. The list is extended while it is being iterated,
  /// so every added cell is expanded too. Three or more cells, counting the start, pop them all;
  /// two or fewer pop nothing.
  /// </summary>
  private bool CheckForMatch(GridElem start)
  {
    List<GridElem> matchingSet = new List<GridElem>();
    matchingSet.Add(start);

    // I made matchingSet a list because it might add more during loop
    // (done by CheckForMatchingNeighbors)
    for (int i = 0; i < matchingSet.Count; i++)
    {
      CheckMatchingNeighbors(matchingSet[i], matchingSet);
    }

    if (matchingSet.Count < 3)
    {
      return false;
    }

    foreach (GridElem e in matchingSet)
    {
      PopBubbleAt(e.x, e.y);
    }

    return true;
  }

  /// <summary>
  /// Adds unvisited neighbours whose type equals elem.t. Neighbours with any overlay other than
  /// Null, Locked or Shift are skipped, so those overlays block a match from spreading.
  /// </summary>
  private bool CheckMatchingNeighbors(GridElem elem, List<GridElem> set)
  {
    bool added = false;
    List<GridElem> sameNeighbors = new List<GridElem>();

    GridElem[] neighbors = grid.GetNeighbors(elem.x, elem.y);

    foreach (GridElem n in neighbors)
    {
      if (n.o != BubbleOverlay.Null &&
          n.o != BubbleOverlay.Locked &&
          n.o != BubbleOverlay.Shift)
      {
        continue;
      }

      if (n.t == elem.t)
      {
        sameNeighbors.Add(n);
      }
    }

    foreach (GridElem e in sameNeighbors)
    {
      if (e.t == BubbleType.Null)
      {
        continue;
      }

      if (IsInSet(set, e.x, e.y))
      {
        continue;
      }

      set.Add(new GridElem(e.t, e.x, e.y));
      added = true;
    }

    return added;
  }

  /// <summary>
  /// Linear search by coordinates, so growing a cluster is quadratic in its size.
  /// </summary>
  private bool IsInSet(List<GridElem> set, int x, int y)
  {
    foreach (GridElem e in set)
    {
      if (e.x == x && e.y == y)
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// All three steps are needed, in this order: clear the flags, flood from the fixed or pivot
  /// cells, then detach every cell left unmarked.
  /// </summary>
  private void FindAndDetachOrphans()
  {
    AttachedSetReset();
    AttachedSetFillRoot();
    DetachOrphans();
  }

  private void AttachedSetReset()
  {
    for (int i = 0; i < isAttachedSet.Length; i++)
    {
      isAttachedSet[i] = false;
    }

    for (int i = 0; i < isProcessedSet.Length; i++)
    {
      isProcessedSet[i] = false;
    }
  }

  /// <summary>
  /// Marks each non-empty fixed or pivot cell and floods out from it. If the grid returns no pivot
  /// list, nothing is marked, and DetachOrphans then detaches every bubble that is not locked.
  /// </summary>
  private void AttachedSetFillRoot()
  {
    // get level pivots
    List<GridElem> pivots = grid.GetFixedOrPivotSet();

    if (pivots == null)
    {
      return;
    }

    foreach (GridElem e in pivots)
    {
      if (e.t == BubbleType.Null)
      {
        continue;
      }

      int i = grid.GetIndex(e.x, e.y);
      isAttachedSet[i] = true;
      AttachedSetFillNeighbors(e);
    }
  }

  private void DetachOrphans()
  {
    for (int i = 0; i < isAttachedSet.Length; i++)
    {
      if (isAttachedSet[i])
      {
        continue;
      }

      DetachBubbleIndex(i);
    }
  }

  /// <summary>
  /// Bombs are queued to explode instead of falling. Locked bubbles stay unless dropLocked is set,
  /// which only AdjustWellYPosCR passes. Other bubbles are cleared from the grid, detached and
  /// counted. The drop-goal counter also counts queued bombs of the target type, but not locked
  /// bubbles that stay.
  /// </summary>
  private void DetachBubbleIndex(int i, bool dropLocked = false)
  {
    int x = -1, y = -1;
    grid.IndexToGrid(i, out x, out y);

    if ( grid.Get(x, y) == BubbleType.Null )
    {
      return;
    }

    if (bubbles[i] == null)
    {
      return;
    }

    BubbleType bubbleType = bubbles[i].type;
    BubbleOverlay bubbleOverlay = bubbles[i].overlay;

    if (bubbleType == BubbleType.Bomb || 
        bubbleType == BubbleType.BombC)
    {
      specialList.Add(new GridElem(bubbleType, x, y));
    }
    else
    {
      if (bubbleOverlay == BubbleOverlay.Locked && !dropLocked)
      {
        return;
      }

      grid.Set(BubbleType.Null, x, y);
      bubbles[i].Detach();
      detachedCount++;
      bubbles[i] = null;
    }

    if (layoutConfig.levelType == LevelType.DropBubbleType &&
        layoutConfig.dropBubbleType == bubbleType)
    {
      dropBubbleC++;
    }
  }

  /// <summary>
  /// Fast path: the cached Elem is used if that cell still holds the same type. Otherwise the
  /// bubbles array is scanned by reference. Returns false with (-1,-1) when the bubble is not in
  /// the layout.
  /// </summary>
  private bool GetBubbleXY( Bubble bubble, out int outX, out int outY )
  {
    outX = -1;
    outY = -1;

    if ( bubble == null )
    {
      return false;
    }

    // try me
    if ( bubble.Elem != null && bubble.Elem.t == grid.Get(bubble.Elem.x, bubble.Elem.y ) )
    {
      outX = bubble.Elem.x;
      outY = bubble.Elem.y;
      return true;
    }

    // loop through whole grid
    for (int i = 0; i < bubbles.Length; i++)
    {
      if ( bubbles[i] != bubble )
      {
        continue;
      }

      int x = -1, y = -1;
      grid.IndexToGrid(i, out x, out y);
      outX = x;
      outY = y;
      return true;
    }

    return false;
  }

  private void PopBubble(Bubble bubble)
  {
    int x = -1, y = -1;

    if ( GetBubbleXY( bubble, out x, out y ) )
    {
      PopBubbleAt(x, y);
    }
  }

  /// <summary>
  /// The only scored removal path. The first pop in a turn advances the streak. Each pop then adds
  /// scoreStreakStart + streak * scoreStreakInc, shows the value on a pooled popup, and clears both
  /// the grid cell and the array slot.
  /// </summary>
  private void PopBubbleAt(int x, int y)
  {
    if (grid == null || bubbles == null)
    {
      return;
    }

    int i = grid.GetIndex(x, y);

    if ( i < 0 || i >= bubbles.Length )
    {
      return;
    }

    if (bubbles[i] == null)
    {
      return;
    }

    if (!scoreStreakAdded)
    {
      scoreStreak++;
      scoreStreakAdded = true;
    }

    int score = scoreStreakStart + (scoreStreak * scoreStreakInc);
    GSBubbleShoot.Instance.Score += score;

    if (scoreFXPool != null)
    {
      GameObject scoreFX = scoreFXPool.Get();

      if (scoreFX != null)
      {
        scoreFX.transform.position = bubbles[i].transform.position;
        scoreFX.SetActive(true);
        UnityEngine.UI.Text text = scoreFX.GetComponentInChildren<UnityEngine.UI.Text>();

        if (text != null)
        {
          text.text = score.ToString();
        }
      }
    }

    bubbles[i].Pop(true);
    bubbles[i] = null;
    poppedCount++;
    grid.Set(BubbleType.Null, x, y);
    // Recorded so ProcessSpecialBubblesCR can check this cell's neighbours for overlays once the
    // matching is done.
    poppedBubblesSet.Add(new GridElem(0, x, y));
  }

  /// <summary>
  /// Counts every live bubble object of any type, so boxes and other special types keep PopAll from
  /// being won.
  /// </summary>
  private int GetTotalRemaining()
  {
    int c = 0;

    for (int i = 0; i < bubbles.Length; i++)
    {
      if ( bubbles[i] == null )
      {
        continue;
      }

      c++;
    }

    return c;
  }

  /// <summary>
  /// Treats indices below grid.Width as the top row and counts live bubbles there. With 8 top
  /// bubbles at start and 3 left, it returns 5.
  /// </summary>
  private int GetTopRowPopped()
  {
    int c = 0;

    for (int i = 0; i < bubbles.Length; i++)
    {
      if ( bubbles[i] == null )
      {
        continue;
      }

      if (i >= grid.Width)
      {
        break;
      }

      c++;
    }

    return topRowBubbleC - c;
  }

  /// <summary>
  /// Maps the level number to a tutorial event name and sends it through the helper singleton, but
  /// only when the helper exists and reports ready. Levels without a case only log, using
  /// levelNumber + 1.
  /// </summary>
  private void SendSwrveTutorialEvent(int levelNumber)
  {
    if ( Torrobex.Game.SwrveHelper.Instance == null ||
         !Torrobex.Game.SwrveHelper.Instance.IsReady )
    {
      return;
    }

    string suffix = string.Empty;

    switch ( levelNumber )
    {
      case 1:
        suffix = "Bounce";
        break;
      case 2:
        suffix = "Sun";
        break;
      case 3:
        suffix = "Swap";
        break;
      case 4:
        suffix = "Hold";
        break;
      case 5:
        suffix = "Mystery";
        break;
      case 8:
        suffix = "Bomb";
        break;
      default:
        MMLog.Debug("No popup tutorial tracking for Lv " + (levelNumber + 1));
        break;
    }

    if ( !string.IsNullOrEmpty( suffix ) )
    {
      Torrobex.Game.SwrveHelper.Instance.NamedEvent("Tutorial." + suffix);
    }
  }

  /// <summary>
  /// Each effect is a fresh instance of the configured prefab, not a pooled one. Nothing is spawned
  /// if the prefab is unset.
  /// </summary>
  private void SpawnBombClearFX(Vector3 pos)
  {
    GameObject prefab = EffectsConfig.Instance.bombClearFX;

    if (prefab == null)
    {
      return;
    }

    GameObject go = GameObject.Instantiate<GameObject>(prefab);
    go.transform.position = pos;
    go.SetActive(true);
  }

  private void SpawnBombCClearFX(Vector3 pos)
  {
    MMLog.Debug(MMLog.Func());
    GameObject prefab = EffectsConfig.Instance.bombCClearFX;
    
    if (prefab == null)
    {
      return;
    }

    GameObject go = GameObject.Instantiate<GameObject>(prefab);
    go.transform.position = pos;
    go.SetActive(true);
  }

  /// <summary>
  /// The grid overlay is cleared even when no bubble object is present at that cell.
  /// </summary>
  private void RemoveOverlay(GridElem e)
  {
    grid.SetO(BubbleOverlay.Null, e.x, e.y);

    int i = grid.GetIndex(e.x, e.y);

    if (i < 0 || i >= bubbles.Length)
    {
      return;
    }

    if (bubbles[i] == null)
    {
      return;
    }

    bubbles[i].RemoveOverlay();
  }

  /// <summary>
  /// OnPostAttach listeners run before the stats are rebuilt. OnBubblesReduced sees this turn's
  /// counts before ResetVarsAfterTurn clears them.
  /// </summary>
  private void OnEndTurn()
  {
    if (OnPostAttach != null)
    {
      OnPostAttach();
    }

    UpdateStats();
    UpdateStatsRemaining();

    if (OnBubblesReduced != null)
    {
      OnBubblesReduced(poppedCount, detachedCount);
    }

    isAttaching = false;
    poppedBubblesSet.Clear();
    ResetVarsAfterTurn();
  }

  /// <summary>
  /// One leg of an aim path: the straight shot, or its bounce off a wall.
  /// </summary>
  private class Line
  {
    public Vector2 start;
    public Vector2 end;
  }
 
  private Line[] accTestLines = new Line[2];
  private List<GridElem> accTestHits = new List<GridElem>();
  /// <summary>
  /// Shared hit buffer for both the wall raycast and the bubble linecast. Only the first entry is
  /// read.
  /// </summary>
  private static RaycastHit2D[] raycastResult = new RaycastHit2D[2];
  /// <summary>
  /// Filled lazily from BubbleConfig on the first call to ComputeLineSegments.
  /// </summary>
  private static float bubbleRadius = 0f;
  private static int layerWall = 0;
  private static int layerBubble = 0;
  private static int layerFloor = 0;
  private static int layerCannon = 0;
  private static int triggerAppear = Animator.StringToHash("Appear");
  private static List<Vector2> accTestDirs = new List<Vector2>();

  /// <summary>
  /// Appends a unit vector for each fan angle, measured from +x, to the shared static list.
  /// </summary>
  private void InitAccTestDirs()
  {
    for (int angle = ANGLE_START; angle < ANGLE_END; angle += 2)
    {
      float angleRad = (float)angle * Mathf.Deg2Rad;
      accTestDirs.Add(new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad)));
    }
  }

  /// <summary>
  /// For each fan direction, builds a two-leg path starting one row pitch from ShootPos and records
  /// the first bubble hit. Each distinct hit counts its own type plus each same-type neighbour.
  /// Neighbours later in the hit list are skipped here, because they are counted on their own turn
  /// of the loop.
  /// </summary>
  private void UpdateStats()
  {
    if (stats == null)
    {
      return;
    }

    stats.Clear();
    accTestHits.Clear();

    // create bubble line
    if (accTestLines[0] == null)
    {
      accTestLines[0] = new Line();
    }

    if (accTestLines[1] == null)
    {
      accTestLines[1] = new Line();
    }

    // create check vectors
    int x = -1, y = -1;

    for (int j = 0, f = accTestDirs.Count; j < f; j++)
    {
      Vector2 dir = accTestDirs[j];
      Vector2 origin = (Vector2)ShootPos + (dir * bubbleHeight);
      ComputeLineSegments(origin, dir, accTestLines);

      for (int i = 0, c = accTestLines.Length; i < c; i++)
      {
        Line l = accTestLines[i];
        // Only the bubble layer is tested, so walls and other objects never stop the aim line
        // here.
        int r = Physics2D.LinecastNonAlloc(l.start, l.end, raycastResult, layerBubble);

        if (r <= 0)
        {
          continue;
        }

        if (raycastResult[0].collider == null)
        {
          continue;
        }

        Bubble b = raycastResult[0].collider.GetComponent<Bubble>();

        if ( b == null )
        {
          continue;
        }

        x = -1;
        y = -1;

        if (!GetBubbleXY( b, out x, out y) )
        {
          continue;
        }

        // Once a bubble is hit, searching this direction stops whether or not the hit is new, so
        // the bounce leg is only used when the first leg hits nothing.
        if (accTestHits.Exists(e => e.x == x && e.y == y))
        {
          break;
        }

        GridElem ge = new GridElem(b.type, b.overlay, x, y);
        accTestHits.Add(ge);
        break;
      }
    }

    for (int i = 0; i < accTestHits.Count; i++)
    {
      GridElem e = accTestHits[i];
      stats.Increment(e.t, 1);
      GridElem[] neighbors = grid.GetNeighbors(e.x, e.y);

      foreach (GridElem n in neighbors)
      {
        bool found = false;

        for (int j = i + 1; j < accTestHits.Count; j++)
        {
          GridElem h = accTestHits[j];

          if (h.x == n.x && h.y == n.y)
          {
            found = true;
            break;
          }
        }

        if (found)
        {
          continue;
        }

        if (n.o != BubbleOverlay.Null &&
            n.o != BubbleOverlay.Locked &&
            n.o != BubbleOverlay.Shift)
        {
          continue;
        }

        if (n.t == e.t)
        {
          stats.Increment(n.t, 1);
        }
      }
    }
  }

  /// <summary>
  /// Counts grid types over the cells marked attached by the most recent connectivity pass.
  /// </summary>
  private void UpdateStatsRemaining()
  {
    if ( statsRemaining == null )
    {
      return;
    }

    statsRemaining.Clear();

    for (int i = 0, c = isAttachedSet.Length; i < c; i++)
    {
      if (!isAttachedSet[i])
      {
        continue;
      }

      BubbleType t = grid.Get(i);
      statsRemaining.Increment(t, 1);
    }
  }

  /// <summary>
  /// Picks a spawn cell next to a bubble reachable by aim, starting from a random hit and wrapping
  /// around: with 5 hits and a start of 3 the order is 3, 4, 0, 1, 2. If none works, it tries an
  /// empty neighbour of grid.GetLast(). The new bubble gets a random valid type and an Appear
  /// trigger.
  /// </summary>
  private void OnBBotSpawn(Bubble bubbleBot)
  {
    int startIdx = UnityEngine.Random.Range(0, accTestHits.Count);
    int idx = 0;
    bool found = false;
    GridElem e = new GridElem();

    for (; !found && idx < accTestHits.Count; idx++)
    {
      int i = (startIdx + idx) % accTestHits.Count;
      GridElem emptyNeighbor = GetRandomEmptyNeighbor(accTestHits[i]);

      if ( emptyNeighbor.x >= 0 && emptyNeighbor.y >= 0 )
      {
        // With physics on, a cell overlapping a floor, cannon or wall collider within 1.1 bubble
        // radii is rejected.
        if (NeedToAddForce())
        {
          // check if another rigidbody is here
          Vector3 gridToLocalPos = GridToLocalPos(emptyNeighbor.x, emptyNeighbor.y);
          Vector3 worldPos = transform.TransformPoint(gridToLocalPos);
          Collider2D col = Physics2D.OverlapCircle(worldPos, bubbleRadius * 1.1f,
            layerFloor | layerCannon | layerWall);

          if (col == null)
          {
            found = true;
            e = emptyNeighbor;
          }
        }
        else
        {
          found = true;
          e = emptyNeighbor;
        }
      }
    }

    if (!found)
    {
      GridElem l = grid.GetLast();

      if (l.x >= 0 && l.y >= 0)
      {
        GridElem emptyL = GetRandomEmptyNeighbor(l);

        if (emptyL.x >= 0 && emptyL.y >= 0)
        {
          found = true;
          e = emptyL;
        }
      }
    }

    if (!found)
    {
      MMLog.Error("Uh oh! I dont know where to spawn!");
      return;
    }

    if (found)
    {
      int x = e.x;
      int y = e.y;
      Bubble.CreateParam bcp =  new Bubble.CreateParam();

      Vector3 localPos = GridToLocalPos(x, y);
      bcp.parent = transform;
      bcp.localPos = localPos;
      bcp.type = validRandomBubbles.Random();
      bcp.overlay = BubbleOverlay.Null;
      GameObject bubbleGO = Bubble.Create(bcp);

      if (bubbleGO == null)
      {
        MMLog.Warning("Cannot create bubble. Param:\n{0}", JsonUtility.ToJson(bcp));
        return;
      }
      
      grid.Set(bcp.type, x, y);
      Bubble bubble = bubbleGO.GetComponent<Bubble>();

      if (bubble != null)
      {
        int i = grid.GetIndex(x, y);
        bubbles[i] = bubble;
        bubble.OnHitByFire += OnBubbleHitByFire;
        bubble.Elem = new GridElem(bcp.type, x, y);
        bubble.AnimatorSetTrigger(triggerAppear);
      }
    }
  }

  /// <summary>
  /// Scans the neighbours from a random offset and returns the first empty cell that has a valid
  /// index. If there is none, it returns a Null element at (-1,-1).
  /// </summary>
  private GridElem GetRandomEmptyNeighbor(GridElem elem)
  {
    GridElem[] neighbors = grid.GetNeighbors(elem);
    int neighborsC = neighbors.Length;
    int idx = UnityEngine.Random.Range(0, neighborsC);

    for (int i = 0; i < neighborsC; i++)
    {
      GridElem e = neighbors[(idx + i) % neighborsC];

      if (e.t != BubbleType.Null)
      {
        continue;
      }

      int index = grid.GetIndex(e.x, e.y);

      if (index < 0)
      {
        continue;
      }

      return e;
    }

    return new GridElem(BubbleType.Null, -1, -1);
  }

  /// <summary>
  /// Settles the layout position first so the first stats match the final layout. In single player
  /// it then shows the goal popup, and on a first play with a tutorial sprite path, the tutorial
  /// popup, waiting each frame until each closes. Only single player and practice modes call
  /// SetStartSeqOver here.
  /// </summary>
  private IEnumerator LevelStartCR()
  {
    yield return StartCoroutine("AdjustWellYPosCR");

    UpdateStats();

    if (NemesisUtil.IsSinglePlayer() ||
        NemesisUtil.IsPractice() )
    {
      if ( NemesisUtil.IsSinglePlayer() )
      {
        yield return null;
        Torrobex.Game.UIMgr.Open("UILevelGoal");

        yield return null;
        while (Torrobex.Game.UIMgr.IsOpen("UILevelGoal"))
        {
          yield return null;
        }

        yield return null;

        if (!PlayerData.GetLevelPlayed(levelNumber) &&
            !string.IsNullOrEmpty(layoutConfig.tutorialSpritePath))
        {
          // The sprite is loaded only to check that the resource exists; the popup itself is
          // opened by name.
          Sprite sprite = Resources.Load<Sprite>(layoutConfig.tutorialSpritePath);

          if (sprite != null)
          {
            SendSwrveTutorialEvent(levelNumber);          
            Torrobex.Game.UIMgr.Open("UITutorialPopUp");

            yield return null;
            while (Torrobex.Game.UIMgr.IsOpen("UITutorialPopUp"))
            {
              yield return null;
            }
          }
        }
      }

      GSBubbleShoot.Instance.SetStartSeqOver();
    }
  }

  /// <summary>
  /// Finds the lowest row holding an unlocked bubble and moves the layout so that row's bottom edge
  /// reaches bubbleLimit, never going below ceilingLimit. The move runs at adjustWellYSpeed units
  /// per second. Example: bottom edge at -5 with a limit of -3 means moving up 2, which at 4
  /// units/s and 0.02 s per frame takes 25 frames.
  /// </summary>
  private IEnumerator AdjustWellYPosCR()
  {
    if (!AdjustYPos())
    {
      yield break;
    }

    if (bubbleLimit == null || ceilingLimit == null)
    {
      yield break;
    }

    List<GridElem> locked = new List<GridElem>();
    float limitY = bubbleLimit.position.y;
    float ceilingY = ceilingLimit.position.y;
    float diffY = 0f;
    Vector3 pos = transform.position;

    int gridBottomY = -1;

    for (int y = 0; y < grid.Height; y++)
    {
      for (int x = 0; x < grid.Width; x++)
      {
        int mask = grid.GetRaw(x, y);
        BubbleType type = LayoutGrid.GetBubbleType(mask);
        BubbleOverlay overlay = LayoutGrid.GetBubbleOverlay(mask);

        if (type == BubbleType.Null)
        {
          continue;
        }

        if (overlay == BubbleOverlay.Locked)
        {
          locked.Add(new GridElem(type, overlay, x, y));
          continue;
        }

        // Rows are scanned top to bottom, so this ends as the lowest row with an unlocked bubble.
        // If none exists it stays -1, and the target is taken one row pitch above row 0.
        gridBottomY = y;
      }
    }

    Vector3 posBottom = GridToLocalPos(0, gridBottomY);
    posBottom.y -= bubbleSizeHalf.y;
    posBottom = transform.TransformPoint(posBottom);
    diffY = limitY - posBottom.y;

    float speed = GlobalConfig.Instance.adjustWellYSpeed;
    Vector3 posNew = pos;
    posNew.y += diffY;

    if (posNew.y < ceilingY)
    {
      posNew.y = ceilingY;
    }

    bool isDone = false;

    while (!isDone)
    {
      float diff = posNew.y - pos.y;
      float dir = posNew.y > pos.y? 1f : -1f;
      float delta = speed * Time.deltaTime;

      // The last step is cut to the exact remaining distance, so the layout lands on the target
      // without overshoot and the loop ends.
      if (Mathf.Abs(diff) < delta)
      {
        delta = Mathf.Abs(diff);
        isDone = true;
      }

      pos.y += delta * dir;
      transform.position = pos;

      // Locked bubbles and bounce lines are only removed while the layout moves down toward the
      // limit.
      if (dir < 0f)
      {
        for (int i = 0; i < locked.Count; i++)
        {
          GridElem g = locked[i];

          if (g == null)
          {
            continue;
          }

          Vector3 posLocked = GridToLocalPos(g.x, g.y);
          posLocked = transform.TransformPoint(posLocked);

          if (posLocked.y <= limitY)
          {
            DetachBubbleIndex(grid.GetIndex(g.x, g.y), true);
            // Cleared from the list so that a locked cell is dropped only once.
            locked[i] = null;
          }
        }

        bool foundBounce = true;

        // The scan restarts after each removal, since the list cannot be changed while a foreach
        // walks it.
        while (foundBounce)
        {
          BounceLine line = null;
          foundBounce = false;

          foreach (BounceLine bl in bounceLines)
          {
            if (bl.transform.position.y <= limitY)
            {
              line = bl;
              foundBounce = true;
              break;
            }
          }

          if (foundBounce)
          {
            bounceLines.Remove(line);
            Torrobex.Game.Util.Destroy(line.gameObject);
          }
        }
      }

      yield return null;
    }
  }

  /// <summary>
  /// Waits a frame before running the end-of-turn chain, which otherwise matches the tail of
  /// AttachBubbleCR.
  /// </summary>
  private IEnumerator FireBubbleDoneCR()
  {
    yield return null;

    FindAndDetachOrphans();
    yield return StartCoroutine("ProcessSpecialBubblesCR");
    yield return StartCoroutine("AdjustWellYPosCR");

    OnEndTurn();
  }

  /// <summary>
  /// Snaps the landed bubble into the grid and registers it. It then bounces the neighbours,
  /// matches, drops orphans, processes specials and adjusts the layout, in that order, before
  /// OnEndTurn. Each stage waits for the previous coroutine to finish.
  /// </summary>
  private IEnumerator AttachBubbleCR(GameObject go)
  {
    ResetVarsAfterTurn();
    isAttaching = true;

    go.transform.SetParent(transform);
    Vector2 velocity = Vector2.zero;
    Vector2 forcePos = go.transform.position;
    Rigidbody2D rb = go.GetComponent<Rigidbody2D>();

    if (rb != null)
    {
      // Physics is switched off so the bubble stays in its snapped cell.
      rb.Sleep();
      rb.isKinematic = true;
    }

    BubbleType type = BubbleType.Null;
    Bubble bubble = go.GetComponent<Bubble>();

    if ( bubble != null )
    {
      type = bubble.type;
      velocity = bubble.Velocity;
    }

    int x = 0;
    int y = 0;
    Vector3 localPos = go.transform.localPosition;
    bool isEmptySpace = false;

    // If the nearest cell is taken, the probe moves down one row pitch and tries again until it
    // finds an empty cell.
    while (!isEmptySpace)
    {
      LocalPosToGrid(localPos, out x, out y);
      isEmptySpace = grid.Get(x, y) == BubbleType.Null;

      if (!isEmptySpace)
      {
        localPos.y -= bubbleHeight;
      }
    }

    if (x < 0 || y < 0)
    {
      MMLog.Warning("Cannot attach to grid");
      MMLog.Warning("x = {0}, y = {1}", x, y);
      isAttaching = false;
      yield break;
    }

    localPos = GridToLocalPos(x, y);
    go.transform.localPosition = localPos;
    int index = grid.GetIndex(x, y);

    if( index >= 0 )
    {
      bubbles[index] = bubble;
      bubble.OnHitByFire += OnBubbleHitByFire;
    }
    
    grid.Set(type, x, y);
    attachedX = x;
    attachedY = y;
    bubble.Elem = new GridElem(type, x, y);

    // The push keeps only the direction of the bubble's velocity, scaled to forceMult, and is
    // applied at the point where the bubble arrived.
    if (NeedToAddForce() && rb2D != null)
    {
      velocity = velocity.normalized * forceMult;
      rb2D.AddForceAtPosition(velocity, forcePos);
    }

    yield return StartCoroutine("BounceAttachedBubbleCR");

    if (CheckForMatch())
    {
      yield return null;
      FindAndDetachOrphans();
    }
    else
    {
      // No match this turn, so the streak restarts and the next scoring turn pays only the base
      // score.
      scoreStreak = -1;
    }

    yield return StartCoroutine("ProcessSpecialBubblesCR");
    yield return StartCoroutine("AdjustWellYPosCR");

    OnEndTurn();
  }

  /// <summary>
  /// Slot 0 holds the attached cell and slots 1 to 6 hold up to six hex neighbours, with -1 for
  /// empty ones. Every live bubble found is bounced, then the coroutine waits 0.1 s.
  /// </summary>
  private IEnumerator BounceAttachedBubbleCR()
  {
    int[] indices = new int[6 + 1];
    indices[0] = grid.GetIndex(attachedX, attachedY);

    GridElem[] neighbors = grid.GetNeighbors(attachedX, attachedY);

    for (int i = 0, N = neighbors.Length; i < N; i++)
    {
      indices[i + 1] = -1;
      GridElem e = neighbors[i];

      if (e.t == BubbleType.Null)
      {
        continue;
      }

      indices[i + 1] = grid.GetIndex(e.x, e.y);
    }

    foreach (int i in indices)
    {
      if (i < 0)
      {
        continue;
      }

      if (i >= bubbles.Length)
      {
        continue;
      }

      if (bubbles[i] == null)
      {
        continue;
      }

      bubbles[i].Bounce();
    }

    yield return new WaitForSeconds(0.1f);
  }

  /// <summary>
  /// Queues special neighbours of the attached cell: overlays other than Null, Locked or Shift, and
  /// non-normal types. It also queues overlaid, non-bomb neighbours of every popped cell. It then
  /// works the queue first to last; bomb coroutines can add entries while it runs, so chain
  /// reactions resolve in this same pass.
  /// </summary>
  private IEnumerator ProcessSpecialBubblesCR()
  {
    GridElem[] neighbors = grid.GetNeighbors(attachedX, attachedY);

    for (int i = 0, N = neighbors.Length; i < N; i++)
    {
      GridElem e = neighbors[i];

      if (e.o != BubbleOverlay.Null &&
          e.o != BubbleOverlay.Locked &&
          e.o != BubbleOverlay.Shift )
      {
        specialList.Add(new GridElem(e));
        continue;
      }

      if (!Bubble.IsNormalBubble(e.t))
      {
        specialList.Add(new GridElem(e));
      }
    }

    foreach (GridElem popped in poppedBubblesSet)
    {
      neighbors = grid.GetNeighbors(popped);

      foreach (GridElem n in neighbors)
      {
        if (n.o == BubbleOverlay.Null)
        {
          continue;
        }

        if (n.t == BubbleType.Bomb)
        {
          continue;
        }

        if (n.t == BubbleType.BombC)
        {
          continue;
        }

        specialList.Add(new GridElem(n));
      }
    }

    if (specialList.Count <= 0)
    {
      yield break;
    }

    while (specialList.Count > 0)
    {
      GridElem e = specialList[0];

      // Skips entries whose cell changed type after being queued, for example one already popped
      // or dropped.
      if (grid.Get(e.x, e.y) != e.t)
      {
        specialList.RemoveAt(0);
        continue;
      }

      if ( e != null )
      {
        if (e.o == BubbleOverlay.Fog ||
            e.o == BubbleOverlay.Ice)
        {
          RemoveOverlay(e);
        }
        else if (e.t == BubbleType.Bomb)
        {
          yield return StartCoroutine("ProcessBombCR", e);
        }
        else if (e.t == BubbleType.BombC)
        {
          yield return StartCoroutine("ProcessBombCCR", e);
        }
      }

      specialList.RemoveAt(0);
    }
  }

  /// <summary>
  /// Clears the bomb's whole row. Normal bubbles, the bomb's own cell and other bombs are popped
  /// with score, and overlays on their neighbours are removed. Any other bubble is detached, and
  /// locked ones stay. The effect appears at x 0 at the row's height, then the connectivity pass
  /// runs and the coroutine waits 0.5 s.
  /// </summary>
  private IEnumerator ProcessBombCR(GridElem e)
  {
    bool normals = true;
    Vector3 fxPos = Vector3.zero;

    for (int x = 0; x < grid.Width; x++)
    {
      bool isPop = false;
      bool isNormal = (Bubble.IsNormalBubble(grid.Get(x, e.y)) == normals);
      bool isSame = x == e.x;
      BubbleType type = grid.Get(x, e.y);
      bool isBomb = type == BubbleType.Bomb || type == BubbleType.BombC;
      
      if (isNormal || isSame || isBomb )
      {
        isPop = true;
      }

      int i = grid.GetIndex(x, e.y);

      if (i < 0 || i >= bubbles.Length)
      {
        continue;
      }

      if (bubbles[i] == null)
      {
        continue;
      }

      fxPos = bubbles[i].transform.position;

      if ( isPop )
      {
        PopBubbleAt(x, e.y);
        GridElem[] neighbors = grid.GetNeighbors(x, e.y);

        foreach (GridElem n in neighbors)
        {
          if (n.o == BubbleOverlay.Null)
          {
            continue;
          }

          RemoveOverlay(n);
        }
      }
      else
      {
        DetachBubbleIndex(i);
      }
    }

    fxPos.x = 0f;

    if (e.t == BubbleType.Bomb)
    {
      SpawnBombClearFX(fxPos);
    }
    else if (e.t == BubbleType.BombC)
    {
      SpawnBombCClearFX(fxPos);
    }

    yield return null;
    FindAndDetachOrphans();
    yield return new WaitForSeconds(0.5f);
  }

  /// <summary>
  /// Same rules as ProcessBombCR, applied to the bomb cell plus all cells within bubbleBombCLevels
  /// rings. It stops at once if the bomb's cell is already empty, and the effect uses the bomb's
  /// height with x set to 0.
  /// </summary>
  private IEnumerator ProcessBombCCR(GridElem bomb)
  {
    bool normals = true;

    if (grid.Get(bomb.x, bomb.y) == BubbleType.Null)
    {
      yield break;
    }

    Vector3 fxPos = Vector3.zero;
    int levels = GlobalConfig.Instance.bubbleBombCLevels;

    List<GridElem> neighbors = new List<GridElem>();
    neighbors.Add(bomb);    
    grid.GetNeighbors(ref neighbors, bomb.x, bomb.y, levels);

    foreach (GridElem e in neighbors)
    {
      bool isPop = false;
      bool isNormal = (Bubble.IsNormalBubble(grid.Get(e.x, e.y)) == normals);
      bool isSame = (bomb.x == e.x && bomb.y == e.y);
      BubbleType type = grid.Get(e.x, e.y);
      bool isBomb = type == BubbleType.Bomb || type == BubbleType.BombC;

      if (isNormal || isSame || isBomb )
      {
        isPop = true;
      }

      int i = grid.GetIndex(e.x, e.y);

      if (i < 0 || i >= bubbles.Length)
      {
        continue;
      }

      if (bubbles[i] == null)
      {
        continue;
      }

      if (isSame)
      {
        fxPos = bubbles[i].transform.position;
      }

      if ( isPop )
      {
        PopBubbleAt(e.x, e.y);
        GridElem[] n = grid.GetNeighborsAlloc(e.x, e.y);

        foreach (GridElem ne in n)
        {
          if (ne.o == BubbleOverlay.Null)
          {
            continue;
          }

          RemoveOverlay(ne);
        }
      }
      else
      {
        DetachBubbleIndex(i);
      }
    }

    fxPos.x = 0f;
    SpawnBombCClearFX(fxPos);

    yield return null;
    FindAndDetachOrphans();
    yield return new WaitForSeconds(0.5f);
  }

  /// <summary>
  /// Builds a 20-unit aim path. With no wall hit, leg 0 runs the full length and leg 1 has zero
  /// length. After a wall hit, leg 0 stops one bubble radius short and leg 1 continues for the
  /// remaining length with x mirrored. Example: dir (0.6, 0.8), wall at 5 and radius 0.5 give leg 0
  /// of 4.5 and leg 1 of 15.5 along (-0.6, 0.8).
  /// </summary>
  private static void ComputeLineSegments(Vector2 start, Vector2 dir, Line[] lines)
  {
    if (lines.Length < 2)
    {
      MMLog.Warning("Cannot have less than 2 elements to lines");
      return;
    }

    if (bubbleRadius == 0f && BubbleConfig.Instance != null)
    {
      bubbleRadius = BubbleConfig.Instance.bubbleSize.x * 0.5f;
    }

    // reset result
    dir.Normalize();
    lines[0].start = start;
    lines[0].end = start + (dir * 20f);
    lines[1].start = lines[0].end;
    lines[1].end = lines[0].end;
    int r = Physics2D.RaycastNonAlloc(start, dir, raycastResult, 20f, layerWall);

    if (r > 0)
    {
      lines[0].end = start + (dir * (raycastResult[0].distance - bubbleRadius));
      lines[1].start = lines[0].end;
      float len = (lines[0].end - lines[0].start).magnitude;
      float remLen = 20f - len;
      dir.x = -dir.x;
      lines[1].end = lines[1].start + (dir * remLen);
    }
  }
}
