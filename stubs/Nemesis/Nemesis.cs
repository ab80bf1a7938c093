// Stand-in for the Nemesis multiplayer match SDK: a local match against an opponent whose score a
// run sets (SetOpponentScore); the match starts the frame after clientLoaded and ends once the
// player has finished and the opponent has finished or the time is up. The platform's launch is
// read from the environment: NEMESIS_MODE (MULTIPLAYER: a duel, PRACTICE; unset: the game on its
// own) and NEMESIS_OPPONENT_SCORE (the opponent's score, sent when the match starts).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Nemesis
{
	public enum DTYPE { NONE, DEBUGPREVIEW }
	public enum Loglevel { INFO, DEBUG }

	public static Nemesis instance = new Nemesis();
	public DTYPE DEBUGTYPE = DTYPE.NONE;

	public static event Action OnGameJoined;
	public static event Action OnGameCanPrepare;
	public static event Action<int> OnGameStarted;
	public static event Action OnOpponentStateChanged;
	public static event Action OnGameOver;
	/// <summary>The frame after the game hooks this, the launch's mode is set (which raises it).</summary>
	public static event Action OnGameModeChanged { add { onGameModeChanged += value; Later(Launch); } remove { onGameModeChanged -= value; } }
	private static Action onGameModeChanged;
	public static event Action OnPlayerPressedReady;
	public static event Action OnOpponentPressedReady;
	public static event Action<string> OnMessageArrived;
	public static event Action OnGameFailed;
	public static event Action OnServerDisconnected;
	public static event Action OnServerReconnectStarted;
	public static event Action OnServerReconnectDone;
	public static event Action OnServerReconnectFailed;

	private static bool matchRunning;
	private static float matchStartTime;

	private class MatchHolder : MonoBehaviour { }

	public static class Data
	{
		public enum NemesisGameMode { UNSET, SINGLEPLAYER, MULTIPLAYER, PRACTICE }

		public class PlayersData
		{
			public int userID;
			public int score;
			/// <summary>1 won, 2 draw, 0 lost or not decided.</summary>
			public int isWon;
			public string nick;
			public bool IsFinished;
		}

		private static NemesisGameMode gameMode = NemesisGameMode.SINGLEPLAYER;
		/// <summary>The game runs on its own (single player) unless a run picks another mode.</summary>
		public static NemesisGameMode GameMode
		{
			get { return gameMode; }
			set
			{
				if (gameMode == value)
					return;
				gameMode = value;
				if (onGameModeChanged != null) onGameModeChanged();
			}
		}

		public static bool GameIsRunning;
		/// <summary>Match length in seconds.</summary>
		public static int GameTime = 60;
		public static int RandomSeed;
		public static bool IsRandomSeedArrived;

		public static float RemainingTimeRaw
		{
			get { return matchRunning ? Mathf.Max(0f, GameTime - (Time.time - matchStartTime)) : 0f; }
		}

		private static readonly PlayersData[] players = {
			new PlayersData { userID = 1, nick = "Player" },
			new PlayersData { userID = 2, nick = "Opponent" } };

		public static PlayersData getPlayersData(int idx)
		{
			return players[idx];
		}

		public static IEnumerable<PlayersData> getAllPlayersData
		{
			get { return players; }
		}
	}

	public static void Log(string message, Loglevel level)
	{
		Debug.Log("Nemesis " + level + ": " + message);
	}

	public static int getPlayerScore(int idx)
	{
		return Data.getPlayersData(idx).score;
	}

	public static void addScoreDelta(int delta)
	{
		Data.getPlayersData(0).score += delta;
	}

	/// <summary>The platform's launch: its mode, and for a duel the game it joined (the names).</summary>
	private static void Launch()
	{
		string mode = Environment.GetEnvironmentVariable("NEMESIS_MODE");
		if (!string.IsNullOrEmpty(mode)) Data.GameMode = (Data.NemesisGameMode)Enum.Parse(typeof(Data.NemesisGameMode), mode, true);
		if (Data.GameMode == Data.NemesisGameMode.MULTIPLAYER && OnGameJoined != null) OnGameJoined();
	}

	/// <summary>The client has loaded the level: a new match starts the next frame.</summary>
	public static void clientLoaded()
	{
		foreach (Data.PlayersData p in Data.getAllPlayersData)
		{
			p.score = 0;
			p.isWon = 0;
			p.IsFinished = false;
		}
		Later(StartMatch);
	}

	// The SDK answers a frame later.
	private static void Later(Action action)
	{
		GameObject go = new GameObject("[Nemesis]");
		UnityEngine.Object.DontDestroyOnLoad(go);
		go.AddComponent<MatchHolder>().StartCoroutine(LaterCR(go, action));
	}

	private static IEnumerator LaterCR(GameObject go, Action action)
	{
		yield return null;
		action();
		UnityEngine.Object.Destroy(go);
	}

	private static void StartMatch()
	{
		Data.RandomSeed = UnityEngine.Random.Range(0, int.MaxValue);
		Data.IsRandomSeedArrived = true;
		if (OnGameCanPrepare != null) OnGameCanPrepare();
		if (OnPlayerPressedReady != null) OnPlayerPressedReady();
		if (OnOpponentPressedReady != null) OnOpponentPressedReady();
		matchRunning = true;
		matchStartTime = Time.time;
		Log("match started, " + Data.GameTime + "s", Loglevel.INFO);
		if (OnGameStarted != null) OnGameStarted(0);
		string opponentScore = Environment.GetEnvironmentVariable("NEMESIS_OPPONENT_SCORE");
		if (!string.IsNullOrEmpty(opponentScore)) SetOpponentScore(int.Parse(opponentScore), false);
	}

	/// <summary>What the opponent's client would send: its score and whether it has finished.</summary>
	public static void SetOpponentScore(int score, bool finished)
	{
		Data.PlayersData opponent = Data.getPlayersData(1);
		opponent.score = score;
		opponent.IsFinished = finished;
		if (OnOpponentStateChanged != null) OnOpponentStateChanged();
		TryEndMatch();
	}

	public static void playerFinishedTheGame()
	{
		Data.getPlayersData(0).IsFinished = true;
		TryEndMatch();
	}

	private static void TryEndMatch()
	{
		if (!matchRunning || !Data.getPlayersData(0).IsFinished)
			return;
		if (!Data.getPlayersData(1).IsFinished && Data.RemainingTimeRaw > 0f)
			return;
		matchRunning = false;
		Data.PlayersData me = Data.getPlayersData(0), opponent = Data.getPlayersData(1);
		me.isWon = me.score > opponent.score ? 1 : me.score == opponent.score ? 2 : 0;
		opponent.isWon = opponent.score > me.score ? 1 : me.isWon == 2 ? 2 : 0;
		Log("match over " + me.score + " - " + opponent.score, Loglevel.INFO);
		if (OnGameOver != null) OnGameOver();
	}
}
