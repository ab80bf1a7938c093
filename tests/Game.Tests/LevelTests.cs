using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests : World
{
	const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

	static Layout Board { get { return Object.FindObjectOfType<Layout>(); } }
	static Cannon Gun { get { return Object.FindObjectOfType<Cannon>(); } }
	static LayoutGrid Grid { get { return (LayoutGrid)typeof(Layout).GetField("grid", Hidden).GetValue(Board); } }

	// On the map with the level current, Level Select opened as the map's click on it does, then Play,
	// until the cannon takes aim.
	static void PlayFromMap(int level)
	{
		Random.InitState(7);
		UITitle.IsDone = false;
		StandIn.LoadScene("Title");
		StandIn.Step(60);
		PlayerData.levelProgress.Current = level;
		UIMgr.Open("UILevelSelect").GetComponent<UILevelSelect>().OnPlay();
		StandIn.Step(90);
	}

	static Vector3 Cell(int x, int y)
	{
		return Board.transform.TransformPoint((Vector3)typeof(Layout).GetMethod("GridToLocalPos", Hidden).Invoke(Board, new object[] { x, y }));
	}

	// Press, hold and release the pointer at a world point; the turn then plays out.
	static Bubble ShootAt(Vector3 world, int frames = 90)
	{
		Bubble shot = Gun.transform.Find("Circle0/Slot").GetComponentInChildren<Bubble>();
		Vector2 screen = Camera.main.WorldToScreenPoint(world);
		StandIn.SetPointer(screen, true);
		StandIn.Step(2);
		StandIn.SetPointer(screen, false);
		StandIn.Step(frames);
		return shot;
	}

	// Loads a colour into the cannon as a boost pick does, then shoots it at a cell.
	static void ShootColourAt(BubbleType type, int x, int y)
	{
		Gun.ChangeCurrBubble(type);
		ShootAt(Cell(x, y));
	}

	// The free cell beside the board where the cannon's colour joins the biggest (or smallest) group.
	static Vector3 CellForGroup(bool biggest)
	{
		LayoutGrid g = Grid;
		BubbleType c = Gun.GetCurrentType();
		var best = (x: 0, y: 0, size: biggest ? 0 : int.MaxValue);
		for (int y = 1; y < 30; y++)
			for (int x = 0; x < g.Width - y % 2; x++)
				if (g.Get(x, y) == BubbleType.Null && g.GetNeighborsAlloc(x, y).Any(n => n.t != BubbleType.Null)) {
					var group = new HashSet<(int, int)> { (x, y) };
					var todo = new Queue<(int, int)>(group);
					while (todo.Count > 0) {
						var (cx, cy) = todo.Dequeue();
						foreach (GridElem n in g.GetNeighborsAlloc(cx, cy))
							if (n.t == c && group.Add((n.x, n.y))) todo.Enqueue((n.x, n.y));
					}
					if (biggest ? group.Count >= best.size : group.Count < best.size) best = (x, y, group.Count);
				}
		return Cell(best.x, best.y);
	}

	// Each shot joins the cannon's colour to the biggest group it can reach, until the goal is met:
	// level 1 pops all, level 3 (boxTutLevel) pops six of the top row and finds its box.
	[Theory]
	[InlineData(0, false)]
	[InlineData(2, true)]
	public void ALevelIsWonByShotsAndTheMapRecordsItsStars(int level, bool boxFound)
	{
		PlayFromMap(level);
		for (int shot = 0; shot < 10 && !UIMgr.IsOpen("UIResultsWin"); shot++)
		{
			ShootAt(CellForGroup(true));
		}
		Assert.True(UIMgr.IsOpen("UIResultsWin"));
		int score = GSBubbleShoot.Instance.Score;
		int stars = LevelsConfig.GetLayout(level).scoreStar.Count(s => score >= s);
		GameObject[] shown = (GameObject[])typeof(ThreeStars).GetField("stars", Hidden).GetValue(Object.FindObjectOfType<UIResultsWin>().GetComponentInChildren<ThreeStars>());
		Assert.Equal((3, stars), (shown.Length, shown.Count(s => s.activeSelf)));

		Object.FindObjectOfType<UIResultsWin>().OnContinue();
		StandIn.Step(30);
		Assert.Equal(boxFound, UIMgr.IsOpen("UIMysteryBoxFound"));
		if (boxFound)
		{
			Object.FindObjectOfType<UIMysteryBoxFound>().OnButtonOK();
			StandIn.Step(30);
		}
		Assert.Equal("Map", StandIn.ActiveScene);
		Assert.Equal(stars, PlayerData.GetLevelStar(level));
		Assert.Equal(level + 1, PlayerData.levelProgress.Current);
	}

	// Winning the fourth level shows the bomb bubble (levelUnlock 4) for a while, then the results.
	[Fact]
	public void WinningTheLevelBeforeAStoreUnlockShowsTheUnlockedBubble()
	{
		PlayFromMap(3);
		GSBubbleShoot.Instance.CheatWin();
		for (int i = 0; i < 300 && !UIMgr.IsOpen("UIBubbleUnlocked"); i++) StandIn.Step();
		StandIn.Step();
		Text name = Object.FindObjectOfType<UIBubbleUnlocked>().GetComponentInChildren<Text>();
		Assert.Equal(I2LocUtil.Get(StoreConfig.Instance.GetItem("BST_BOMB").locName), name.text);
		StandIn.Step(90);
		Assert.False(UIMgr.IsOpen("UIBubbleUnlocked"));
		Assert.True(UIMgr.IsOpen("UIResultsWin"));
	}

	// Winning the fourth level moves the player to the fifth, which reports "Reach level 5" once.
	[Fact]
	public void ReachingLevelFiveFromTheMapReportsItsAchievementOnce()
	{
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.IO.TextWriter stdout = System.Console.Out;
		System.Console.SetOut(log);
		try {
			PlayFromMap(3);
			GSBubbleShoot.Instance.CheatWin();
			for (int i = 0; i < 400 && !UIMgr.IsOpen("UIResultsWin"); i++) StandIn.Step();
			Object.FindObjectOfType<UIResultsWin>().OnContinue();
			StandIn.Step(30);
			Object.FindObjectOfType<UISignChooser>().OnPickSign("Leo");   // the level's horoscope quest asks a new player's sign
			StandIn.Step(60);
			Object.FindObjectOfType<UIHoroscope>().GetComponent<UIHelper>().OnButtonClose();
			StandIn.Step(60);
		} finally {
			System.Console.SetOut(stdout);
		}
		Assert.Equal(("Map", 4), (StandIn.ActiveScene, PlayerData.levelProgress.Current));
		Assert.Single(log.ToString().Split('\n'), l => l.Contains("Social.ReportProgress ach_reach_level_"));
		Assert.Contains("Social.ReportProgress ach_reach_level_5 100", log.ToString());
	}

	[Fact]
	public void RunningOutOfBubblesLosesAndOpensRevive()
	{
		PlayFromMap(0);
		int shots = GSBubbleShoot.Instance.GetBubblesLeft();
		for (int shot = 0; shot < shots; shot++)
		{
			ShootAt(CellForGroup(false), 45);
		}
		StandIn.Step(90);

		Assert.True(UIMgr.IsOpen("UIRevive"));
		Assert.Equal(0, PlayerData.GetLevelStar(0));
		Assert.Equal(0, PlayerData.levelProgress.Current);
	}

	[Fact]
	public void ThreeOfAColourPopButTwoStay()
	{
		PlayFromMap(0);
		// (5,4) hangs under two blues, (5,5) under (5,4) only; (4,5) makes three.
		ShootColourAt(BubbleType.Red, 5, 4);
		ShootColourAt(BubbleType.Red, 5, 5);
		Assert.Equal(BubbleType.Red, Grid.Get(5, 4));
		Assert.Equal(BubbleType.Red, Grid.Get(5, 5));
		Assert.Equal(0, GSBubbleShoot.Instance.Score);

		ShootColourAt(BubbleType.Red, 4, 5);
		Assert.Equal(new[] { BubbleType.Null, BubbleType.Null, BubbleType.Null, BubbleType.Blue }, new[] { Grid.Get(5, 4), Grid.Get(5, 5), Grid.Get(4, 5), Grid.Get(5, 3) });
		Assert.True(GSBubbleShoot.Instance.Score > 0);
	}

	[Fact]
	public void BubblesLeftHangingFallIntoTheBucketsAndScore()
	{
		PlayFromMap(0);
		// A blue hung under a lone red; the red then pops with the red cluster and the blue falls.
		ShootColourAt(BubbleType.Red, 5, 4);
		ShootColourAt(BubbleType.Blue, 5, 5);
		Bubble blue = Board.GetComponentsInChildren<Bubble>().Single(b => b.Elem.x == 5 && b.Elem.y == 5);
		Gun.ChangeCurrBubble(BubbleType.Red);
		ShootAt(Cell(4, 4), 25);
		int popScore = GSBubbleShoot.Instance.Score;
		Assert.Equal(BubbleType.Null, Grid.Get(5, 5));
		Assert.Null(blue.transform.parent);

		StandIn.Step(60);
		int bucketScore = GSBubbleShoot.Instance.Score - popScore;
		Assert.True(bucketScore > 0 && bucketScore % 50 == 0);
	}

	[Fact]
	public void AShotBouncesOffTheSideWallOntoTheBoard()
	{
		PlayFromMap(0);
		Bubble shot = ShootAt(Gun.ShootPos + new Vector3(-3.3f, 4f, 0f), 0);
		var vx = new List<float>();
		for (int i = 0; i < 60 && shot.transform.parent != Board.transform; i++)
		{
			StandIn.Step();
			vx.Add(shot.Velocity.x);
		}
		Assert.True(vx[0] < 0f && vx[vx.Count - 1] > 0f);
		Assert.Same(Board.transform, shot.transform.parent);
	}

	// angleLimit is 12 degrees: flatter aims are refused; an aim below the cannon shoots the other way up.
	[Theory]
	[InlineData(-3.3f, 0.5f, false)]
	[InlineData(3.3f, 0.5f, false)]
	[InlineData(-3.3f, 1f, true)]
	[InlineData(1f, -3f, true)]
	public void AnAimFlatterThanTheLimitDoesNotShoot(float dx, float dy, bool shoots)
	{
		PlayFromMap(0);
		int left = GSBubbleShoot.Instance.GetBubblesLeft();
		ShootAt(Gun.ShootPos + new Vector3(dx, dy, 0f));
		Assert.Equal(shoots ? left - 1 : left, GSBubbleShoot.Instance.GetBubblesLeft());
	}

	[Fact]
	public void SwapBringsTheNextBubbleForward()
	{
		PlayFromMap(0);
		Bubble next = Gun.transform.Find("Circle1/Slot").GetComponentInChildren<Bubble>();
		Gun.OnSwap();
		Assert.Same(next, Gun.transform.Find("Circle0/Slot").GetComponentInChildren<Bubble>());
		Assert.Equal(next.type, Gun.GetCurrentType());
	}

	[Theory]
	[InlineData(0f, 0f, 5, 0)]
	[InlineData(-0.2f, -0.5f, 4, 1)]
	[InlineData(-9f, 1f, 0, 0)]
	[InlineData(9f, -0.55f, 9, 1)]
	public void WorldPositionSnapsToItsGridCell(float dx, float dy, int x, int y)
	{
		PlayFromMap(0);
		Vector3 local = Board.transform.InverseTransformPoint(Board.transform.position + new Vector3(dx, dy, 0f));
		object[] args = { local, 0, 0 };
		typeof(Layout).GetMethod("LocalPosToGrid", Hidden).Invoke(Board, args);
		Assert.Equal((x, y), ((int)args[1], (int)args[2]));
	}

	// Level 4 asks to drop one ghost: the purple dropped with the first reds does not count.
	// Level 5 turns round a pivot ghost, saved once its six cells are clear: the reds' side is not enough.
	[Theory]
	[InlineData(3, BubbleType.Red, 7, 2, 8, 2, BubbleType.Red, 3, 2)]
	[InlineData(4, BubbleType.Red, 9, 12, 10, 10, BubbleType.Blue, 10, 13)]
	public void AGoalIsMetOnlyByTheBubblesItNames(int level, BubbleType first, int x, int y, int clearedX, int clearedY, BubbleType last, int lastX, int lastY)
	{
		PlayFromMap(level);
		ShootColourAt(first, x, y);
		Assert.Equal(BubbleType.Null, Grid.Get(clearedX, clearedY));
		Assert.Equal("0", Board.GetGoalProgressParam1());
		Assert.False(Board.IsLevelWin());

		ShootColourAt(last, lastX, lastY);
		StandIn.Step(300);
		Assert.True(UIMgr.IsOpen("UIResultsWin"));
	}
}
