/*
 * Connects the Nemesis match service to the bubble-shooter game state. Start keeps one persistent
 * controller and subscribes its handlers to the Nemesis events. A practice mode change, or a
 * server-ready start signal, sets the running flag and starts timeTick. timeTick updates gameTime
 * once per second and copies it to GSBubbleShoot until the flag clears. The Score setter reports
 * each change to Nemesis as a delta, and the game-over handlers clear the running flag and log the
 * result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NemesisGameController : MonoBehaviour
{

	// one time init of this gameObject, attach this gameobject to the root of the scene
	public GameObject playerPrefab; 
	/// <summary>
	/// Set when the Score setter reports a delta, and cleared when multiplayer time runs out.
	/// </summary>
	[System.NonSerialized] private bool scoreChanged = false;
	private int scoreDelta;
	/// <summary>
	/// These ready flags are set by the Nemesis ready callbacks and printed by DisplayState.
	/// </summary>
	bool isOpponentReady = false;
	bool isPlayerReady = false;
	bool isServerReady = false;
	[HideInInspector]public bool opponentFinished = false;
	/// <summary>
	/// Keeps the timeTick loop going and gates the Score setter.
	/// </summary>
	bool isGameRunning = false;
	[HideInInspector] public string myName = "";
	[HideInInspector] public string opponentName = "";
	[HideInInspector] public int score;
	[HideInInspector] public int opponentscore =0;
	/// <summary>
	/// Seconds left in the match. TextPulse reads it to start its countdown animation at 10 or less
	/// and its sound at 5 or less.
	/// </summary>
	[HideInInspector] public int gameTime;
	public int[] levelList;
	int prevScoreSendTime = 0;

	GameObject Player;
	private static NemesisGameController instance;
	
	public static NemesisGameController Instance{
		get{return instance;}
	}

	void Start () 
	{
		//Make sure there is only this gamecontroller is present in the scene
		if (instance == null) {
			instance = this;
			// Keeps the controller, and with it the event subscriptions, alive across scene loads.
			DontDestroyOnLoad (instance);
		} else {
			// A duplicate controller returns before subscribing, so each Nemesis event reaches
			// only the first controller.
			Destroy (this.gameObject);
			return;
		}

        Nemesis.OnGameJoined += OnGameJoined;
        Nemesis.OnGameCanPrepare += OnGameCanPrepare;
        Nemesis.OnGameStarted += OnGameStart;
        Nemesis.OnOpponentStateChanged += OnOpponentStateChanged;
        Nemesis.OnGameOver += OnGameOver;
        Nemesis.OnGameModeChanged += OnGameModeChanged;
        Nemesis.OnPlayerPressedReady += OnPlayerReadyPressed;
        Nemesis.OnOpponentPressedReady += OnOpponentReadyPressed;
        Nemesis.OnMessageArrived += OnMessageArrived;
		Nemesis.OnGameFailed += OnGameFailed;
		Nemesis.OnServerDisconnected += OnServerDisconnected;
		Nemesis.OnServerReconnectStarted += OnServerReconnectStarted;
		Nemesis.OnServerReconnectDone += OnServerReconnectDone;
		Nemesis.OnServerReconnectFailed += OnServerReconnectFailed;
	}

	/// <summary>
	/// In practice mode it counts the local gameTime down by one per tick and quits the application
	/// when it reaches exactly zero. In multiplayer it takes the server's remaining time rounded to
	/// whole seconds, for example 4.6 becomes 5, and at zero or below it stops the loop and shows
	/// the results unless the level is already finished.
	/// </summary>
	IEnumerator timeTick(){
		while (isGameRunning) {		
			switch(Nemesis.Data.GameMode){
			case Nemesis.Data.NemesisGameMode.PRACTICE:
				gameTime--;
				if(gameTime == 0){					
					Nemesis.Data.GameIsRunning = false;
					Application.Quit();
				}
				break;
			case Nemesis.Data.NemesisGameMode.MULTIPLAYER:
				gameTime = Mathf.RoundToInt(Nemesis.Data.RemainingTimeRaw);
				if (gameTime <= 0){
					scoreChanged = false;
					if (Nemesis.instance.DEBUGTYPE == Nemesis.DTYPE.DEBUGPREVIEW) {
						gameOver();
					}

					isGameRunning = false;
					if(!GSBubbleShoot.Instance.HasFinishedLevel()){
						GSBubbleShoot.Instance.ShowNemesisResults();
					}
				}
				break;
			
			}
			// The game scene object may not exist yet, so the time is only copied when it does.
			if(GSBubbleShoot.Instance != null){
				GSBubbleShoot.Instance.GSGameTime = gameTime;
			}
			// The loop condition is checked after each one-second wait, so clearing isGameRunning
			// stops the ticks within about a second.
			yield return new WaitForSeconds(1);	
		}
	}

	void gameOver(){
		isGameRunning = false;
		Nemesis.Data.GameIsRunning = isGameRunning;

		setEndscreen("---------------Game Over-----------------");
	}


	void OnLevelWasLoaded(int level){
	}

	void spawnSinglePlayer(){
		//let the App know that the game has started.
		isGameRunning = true;
		Nemesis.Data.GameIsRunning = isGameRunning;

		StartCoroutine(timeTick());
	}

	void spawnMultiPlayer(){
		//let the App know that the game has started.
		isGameRunning = true;
		Nemesis.Data.GameIsRunning = isGameRunning;

		// Multiplayer starts from the server's game time, while practice keeps whatever gameTime
		// already holds.
		gameTime = Nemesis.Data.GameTime;

		StartCoroutine(timeTick());
	}

	void setEndscreen(string result){

		Debug.Log (result);
	}

	public void OnOpponentReadyPressed(){
		Debug.Log ("notify opponent ready");
		isOpponentReady = true;
	}
	public void DisplayState()
	{
		Debug.Log ("opp: " + isOpponentReady + 
			"\nplayer: " + isPlayerReady +
			"\nserver: " + isServerReady +
			"\noppfin: " + opponentFinished);
	}

	public void OnGameFailed()
	{
		Debug.Log("On Game Failed");
	}

	public void OnServerDisconnected()
	{
		Debug.Log("Server Disconnected");
	}

	public void OnServerReconnectStarted()
	{
		Debug.Log("Server Reconnect Started");
	}

	public void OnServerReconnectDone()
	{
		Debug.Log("Server Reconnect Done");
	}

	public void OnServerReconnectFailed()
	{
		Debug.Log("Server Reconnect Failed");
	}

	/// <summary>
	/// Index 1 is the opponent and index 0 is the local player, the same indices OnGameJoined uses.
	/// </summary>
	public void OnOpponentStateChanged(){
		Debug.Log("notify OnOpponentStateChanged, score received");
		opponentscore = Nemesis.getPlayerScore(1);
		// Nothing in this class sets this flag back to false once it is true.
		if(Nemesis.Data.getPlayersData(1).IsFinished){
			opponentFinished = true;
		}

		GSBubbleShoot.Instance.OpponentScore = opponentscore;

	}

	public void OnGameStart(int ready){
		Debug.Log("notify OnServerReady " + ready);
		// Only a ready value of 0 starts the match; any other value is just logged.
		if(ready == 0){
			isServerReady = true;
			GSBubbleShoot.Instance.SetStartSeqOver();
			GSBubbleShoot.Instance.ShowLevelIntro();
			spawnMultiPlayer();
		}

	}

	public void OnGameOver (){
		// general list !! otherwise we would have to differ whether we're single or multiplayer (when having opponentquit e.g.)
		List<int> userids = new List<int>();
		List<int> userscores = new List<int>();
		List<int> userwons = new List<int>();
		foreach (Nemesis.Data.PlayersData playerData in Nemesis.Data.getAllPlayersData) {
			userids.Add(playerData.userID);
			userscores.Add(playerData.score);
			userwons.Add(playerData.isWon);
		}
		OnGameOver(userids, userscores, userwons);
	}

	/// <summary>
	/// The result comes from player 0's isWon in Nemesis.Data: 1 means a win, 2 a draw, and any
	/// other value a loss.
	/// </summary>
	public void OnGameOver(List<int> userids, List<int> userscores, List<int> userwons){
		Debug.Log("notify OnGameOver");

		string result = "You Lost";
		switch (Nemesis.Data.getPlayersData (0).isWon) {
		case 1:
			result = "You won!";
			break;
		case 2:
			result = "Draw";
			break;
		}
		isGameRunning = false;
		Nemesis.Data.GameIsRunning = isGameRunning;
		setEndscreen (result);
		
	}

	public void OnGameCanPrepare(){
		// In preview debug mode the server seed is faked with a random integer from 0 to 29,
		// because Range excludes its upper bound for ints.
		if (Nemesis.instance.DEBUGTYPE == Nemesis.DTYPE.DEBUGPREVIEW) {
			Nemesis.Data.IsRandomSeedArrived = true;
			Nemesis.Data.RandomSeed = UnityEngine.Random.Range (0, 30);
		}
	}

	public void OnGameModeChanged(){
		Debug.Log ("notify OnGameModeChanged");
		switch (Nemesis.Data.GameMode) {
		case Nemesis.Data.NemesisGameMode.SINGLEPLAYER:
			break;
		case Nemesis.Data.NemesisGameMode.MULTIPLAYER:
			break;
		// Only practice starts play on a mode change; multiplayer waits for OnGameStart.
		case Nemesis.Data.NemesisGameMode.PRACTICE:
			spawnSinglePlayer();
			break;
		}
	}

	public void OnPlayerReadyPressed(){
		Nemesis.Log("notify OnPlayerReadyPressed",  Nemesis.Loglevel.INFO);
		isPlayerReady = true;
	}

	public void OnGameJoined(){
		Nemesis.Log("notify OnGameJoined", Nemesis.Loglevel.INFO);
		myName = Nemesis.Data.getPlayersData(0).nick;
		opponentName = Nemesis.Data.getPlayersData(1).nick;
	}


	public void OnMessageArrived(string message){
		Nemesis.Log ("Message arrived: " + message,  Nemesis.Loglevel.DEBUG);
	}


	public void OnServerConnectionLost(){
		setEndscreen ("Connection lost");
	}

	public int Score{
		get{ 
			// With no instance the getter returns 0.
			if(instance != null ){
				
				return instance.score;
				}
			else{
				return 0;
			}

		}
		set{
			// Changes made while the game is not running are dropped entirely. Otherwise the
			// difference is sent, for example 120 to 150 sends +30, before the new score is
			// stored.
			if (instance != null && isGameRunning) {
                instance.scoreChanged = true;
                instance.scoreDelta = value - score;
                Nemesis.addScoreDelta (instance.scoreDelta);

                instance.score = value;
			}
		}
	}
}
