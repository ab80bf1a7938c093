/*
 * Runs the player's bubble launcher: it keeps a short queue of bubbles under parent transforms,
 * where slot 0 is the one fired and later slots wait behind it, reads drag input to aim, shoots
 * and refills the queue. Init starts InitCR, which consumes inventory boosts, subscribes to layout
 * and game events, sets the bubble budget, fills the queue and then runs UpdateCR as the input
 * loop. Each shot runs ShootCR, which waits until waitAttach is cleared by OnPostAttach or
 * OnShootDestroy, then lowers the count and calls CreateNextBubble to shift bubbles forward and
 * create new ones, coloured by GetRiggedBubble. Once ShootRemaining sets its flag, UpdateCR hands
 * over to ShootRemainingCR, which fires the leftover count automatically and then raises
 * OnBubblesEmpty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Torrobex.Game;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Slot i of the queue is bubbleParents[i]; only its first child counts as the slot's bubble, and
/// only the first shooterCount slots are used.
/// </summary>
public class Cannon : MonoBehaviour {
	//The trail. The drawer which is drawing the line whenever player dragging.
	[SerializeField]
	private TrailDrawer drawer;

	//An array of circle transform. The representation of current color and next color bubble.
	[SerializeField]
	private Transform[] circles;

	//An array of transform. Each is a parent of bubble which has been instantiated.
	[SerializeField]
	private Transform[] bubbleParents;

	//The radius of the circle of circles.
	[SerializeField]
	private float radius = 1.0f;

	//The angle limit to avoid ambiguity.
	[SerializeField]
	private float angleLimit = 12.0f;

	//The swapping sprite transform. The sprite which is rotating when we swap the bubbles.
	[SerializeField]
	private Transform swapSprite;

	//The position used as the center of circles
	[SerializeField]
	private Transform center;

	//Text showing the remaining bubble count
	[SerializeField]
	private Text textCount;

	/// <summary>
	/// When false, only a fire bubble turns to follow the aim; other bubbles keep their identity
	/// rotation.
	/// </summary>
	[SerializeField]
	private bool doRotateBubbles = true;

	/// <summary>
	/// The warning fires only when the count crosses this value from above, for example 11 to 10
	/// with the default, not on 10 to 9.
	/// </summary>
	[SerializeField]
	private int warningCount = 10;

	//SGX: extra bubbles sfx
	[SerializeField]
	private InfoClip sfxExtraBubbles;
	
	//SGX: out of bubbles warning
	[SerializeField]
	private InfoClip sfxWarning;

	/// <summary>
	/// Moved onto swapSprite's position by InitCircles.
	/// </summary>
	[SerializeField]
	private Button buttonSwap;

	/// <summary>
	/// Each button is moved onto the circle with the same index, so this array must not be longer
	/// than circles.
	/// </summary>
	[SerializeField]
	private Button[] buttonCircles;

	//------------------------------
	private BubbleType currType;
	/// <summary>
	/// Cached copy of the slot 0 bubble, refreshed by OnCurrBubbleChanged and cleared by
	/// ChangeCurrBubble.
	/// </summary>
	private Bubble currBubble;
	/// <summary>
	/// A single instance is reused and overwritten by every CreateBubble call.
	/// </summary>
	private Bubble.CreateParam createParam = new Bubble.CreateParam();
	private Animator animator;
	private Layout layout;
	private LayoutConfig layoutConfig;
	private BubbleType prevGenType;		// previous generate, to change generated bubble if bubble type is same with generated before
	/// <summary>
	/// Length of the current run of identical generated types, counting the latest one.
	/// </summary>
	private int prevGenCount;
	/// <summary>
	/// Shots left. ShootRemainingCR lets it reach -1, and CreateNextBubble refuses to work below
	/// zero.
	/// </summary>
	private int bubbleCount;
	private int bubbleMax;
	/// <summary>
	/// Counts GetRiggedBubble calls; once it reaches bubbleMax the generator uses difficulty index
	/// 4.
	/// </summary>
	private int bubbleSpawned;
	private int cheatStep = 0;
	/// <summary>
	/// Number of active queue slots: 3 with the shooter boost, otherwise 2.
	/// </summary>
	private int shooterCount = 2;
	private int bubbleExtraCount = 0;
	/// <summary>
	/// Set by ShootCR before a shot and cleared by the attach or destroy callbacks; ShootCR waits
	/// on it.
	/// </summary>
	private bool waitAttach;
	/// <summary>
	/// Checked at the top of each UpdateCR loop, so the input loop ends on the frame after
	/// ShootRemaining is called.
	/// </summary>
	private bool shootRemaining;
	/// <summary>
	/// Holds whether the last held frame aimed at a legal angle; a release shoots only if it is
	/// true.
	/// </summary>
	private bool validDirection;
	/// <summary>
	/// Used by CreateNextBubble when ignoreWell is set; InitBubbles replaces it with the layout's
	/// valid bubbles.
	/// </summary>
	private BubbleType[] normalBubbles = new BubbleType[]{BubbleType.Red, BubbleType.Green, BubbleType.Blue, BubbleType.Yellow, BubbleType.Purple};
	private UIHUD uiHUD;

	public event System.Action OnBubblesEmpty;
	public event System.Action OnNewBubble;

	/// <summary>
	/// The launch point is the slot 0 parent, the same origin UpdateCR aims from.
	/// </summary>
	public Vector3 ShootPos { get { return bubbleParents[0].transform.position; } }

	void Start() {
		// The shooter boost is consumed once per Start, before InitCircles, which needs
		// shooterCount to pick the layout.
		if (PlayerData.inventory.Get("BST_SHOOTER") > 0){
			PlayerData.inventory.Inc("BST_SHOOTER", -1);
			shooterCount = 3;
		}
		else{
			shooterCount = 2;
		}

		InitCircles ();
	}

	public void Init(Layout _layout) {
		// Started by name so the coroutine can be stopped by name as well.
		StartCoroutine("InitCR", _layout);
	}

	public void CleanUp(){
		// Destroys the waiting bubble found under each slot parent, skipping empty or missing
		// slots.
		for(int i = 0; i < bubbleParents.Length; i++){
			Transform t = bubbleParents[i];

			if( t == null ){
				continue;
			}

			Bubble b = t.GetComponentInChildren<Bubble>();
			if( b == null ){
				continue;
			}

			Bubble.DestroyBubble(b);
		}
	}

	[ContextMenu("Calculate Pos")]
	public void InitCircles() {
		Vector3 center_pos = this.center.position;

		Vector3 new_circle_0_pos = Vector3.zero;
		Vector3 new_circle_1_pos = Vector3.zero;
		Vector3 new_circle_2_pos = Vector3.zero;
		Vector3 new_swap_sprite_pos = Vector3.zero;

		// Three slots sit at 90, 180 and 270 degrees with the swap sprite at 0; two slots sit at
		// 90 and 210 degrees with the swap sprite at 330. With radius 1, 210 degrees gives an
		// offset of about (-0.87, -0.5).
		if( shooterCount == 3 ){
			new_circle_0_pos = GetFromAngleDeg(90.0f) * radius;
			// A z of -0.1 places each circle slightly in front of the center along z.
			new_circle_0_pos.z = -0.1f;
			this.circles[0].transform.position = center_pos + new_circle_0_pos;

			new_circle_1_pos = GetFromAngleDeg(180f) * radius;
			new_circle_1_pos.z = -0.1f;
			this.circles[1].transform.position = center_pos + new_circle_1_pos;

			new_circle_2_pos = GetFromAngleDeg(270f) * radius;
			new_circle_2_pos.z = -0.1f;
			this.circles[2].transform.position = center_pos + new_circle_2_pos;
			this.circles[2].gameObject.SetActive( true );

			new_swap_sprite_pos = (Vector3.right) * radius;
			new_swap_sprite_pos.z = -0.1f;
			this.swapSprite.transform.position = center_pos + new_swap_sprite_pos;

			buttonCircles[2].gameObject.SetActive( true );
		}
		else{
			new_circle_0_pos = GetFromAngleDeg(90.0f) * radius;
			new_circle_0_pos.z = -0.1f;
			this.circles[0].transform.position = center_pos + new_circle_0_pos;

			new_circle_1_pos = GetFromAngleDeg(210.0f) * radius;
			new_circle_1_pos.z = -0.1f;
			this.circles[1].transform.position = center_pos + new_circle_1_pos;

			new_swap_sprite_pos = GetFromAngleDeg(330.0f) * radius;
			new_swap_sprite_pos.z = -0.1f;
			this.swapSprite.transform.position = center_pos + new_swap_sprite_pos;

			circles[2].gameObject.SetActive( false );
			buttonCircles[2].gameObject.SetActive( false );
		}

		for( int i = 0; i < buttonCircles.Length; i++ ){
			if( buttonCircles[i] == null ){
				continue;
			}

			buttonCircles[i].transform.position = circles[i].position;
		}
		if( buttonSwap != null && swapSprite != null ){
			buttonSwap.transform.position = swapSprite.position;
		}
	}

	public Vector3 GetFromAngleDeg(float deg)
	{
		// Converts an angle to a unit vector in the XY plane, for example 90 degrees to (0, 1, 0).
		float rad = Mathf.Deg2Rad * deg;

		float posX = Mathf.Cos(rad);
		float posY = Mathf.Sin(rad);

		return new Vector3(posX, posY, 0.0f);
	}

	private IEnumerator InitCR(Layout _layout){
		GameObject goHUD = GameObject.Find("UIHUD");
		if( goHUD != null ){
			uiHUD = goHUD.GetComponent<UIHUD>();
		}

		if(PlayerData.inventory.Get("BST_LINE") > 0){
			PlayerData.inventory.Inc("BST_LINE", -1);
			// This reads the TrailDrawer on this object through GetComponent, not the serialized
			// drawer field.
			TrailDrawer td = GetComponent<TrailDrawer>();
			if( td != null ){
				td.tFromBounce = 1.0f;
			}
		}

		if (PlayerData.inventory.Get ("BST_MOVES") > 0) {
			PlayerData.inventory.Inc ("BST_MOVES", -1);

			if( GlobalConfig.Instance != null ){
				// Only recorded here; the bubbles are added by AddExtraBubblesCR after the queue
				// has been filled.
				bubbleExtraCount = GlobalConfig.Instance.boostMovesBubbleCount;
			}
		}


		waitAttach = false;
		shootRemaining = false;

		// Waits one frame before reading the Animator and the layout.
		yield return null;

		animator = GetComponent<Animator>();

		layout = _layout;
		if (layout != null) {
			layout.OnBubblesReduced += OnBubblesReduced;
			layout.OnPostAttach += OnPostAttach;
			// Overwrites any value given earlier through SetLayoutConfig.
			layoutConfig = layout.GetLayoutConfig ();
		}

		if (GSBubbleShoot.Instance != null) {
			GSBubbleShoot.Instance.OnBoostPicked += OnBoostPicked;
			GSBubbleShoot.Instance.OnWinSequence += OnWinSequence;
		}

		InitBubbles();
		yield return null;
		// fireEvent is false, so filling the queue at the start does not raise OnNewBubble.
		CreateNextBubble (false, false);
		yield return null;
		if (bubbleExtraCount > 0) {
			StartCoroutine(AddExtraBubblesCR (false));
		}

		StartCoroutine("UpdateCR");
	}

	private void InitBubbles(){
		if( layoutConfig != null ){
			bubbleCount = layoutConfig.bubbleCount;
			// bubbleMax keeps the starting budget, which GetRiggedBubble compares with
			// bubbleSpawned.
			bubbleMax = bubbleCount;

			bubbleSpawned = 0;

			normalBubbles = layoutConfig.GetValidBubbles();
		}

		UpdateAnimatorBubbleCount();
		UpdateTextCount();
	}

	private void UpdateAnimatorBubbleCount(){
		if( animator == null ){
			return;
		}

		// The previous parameter value is read before it is overwritten, so the warning can be
		// raised on the crossing only.
		int gPrev = animator.GetInteger("bubbleCount");
		animator.SetInteger("bubbleCount", bubbleCount);


		if( bubbleCount <= warningCount && gPrev > warningCount ){
			if( uiHUD != null ){
				uiHUD.ToggleBoostMove(true);
			}

			AudioMgrSGX.Instance.PlaySFX( sfxWarning, 1.0f );
		}
	}

	private IEnumerator AddExtraBubblesCR(bool createNext = false){
		// Adds one bubble every 0.1 seconds with a sound; the animator count and the warning check
		// run once, after the last one.
		for(int i = 0; i < bubbleExtraCount; ++i){
			bubbleCount++;
			UpdateTextCount();

			AudioMgrSGX.Instance.PlaySFX( sfxExtraBubbles, 1.0f );
			yield return new WaitForSeconds(0.1f);
		}
		bubbleExtraCount = 0;

		UpdateAnimatorBubbleCount();
		if (createNext) {
			CreateNextBubble (false, true);
		}

		if( uiHUD != null ){
			uiHUD.ToggleBoostsInteractable( true );
		}
	}

	private IEnumerator UpdateCR(){
		// This axis points right, so Vector3.Angle gives 0 when aiming right, 90 straight up and
		// 180 left.
		Vector3 up = new Vector3 (1.0f, 0.0f, 0.0f);

		while (!shootRemaining) {
			yield return null;

			// Input is ignored while another UI layer covers the HUD.
			if( !Torrobex.Game.UIMgr.IsTopLayerUI("UIHUD") ){
				continue;
			}

			Vector3 world = GetMousePos();
			Vector3 origin = bubbleParents[0].position;
			world.z = 0.0f;
			origin.z = 0.0f;
			Vector3 direction = world - origin;
			// Flipping a pointer below the launcher keeps direction in the upper half plane, so
			// the angle stays between 0 and 180.
			if (world.y < origin.y) {
				direction *= -1.0f;
			}

			if (Torrobex.Game.InputMgr.GetMouseButtonUp(0)) {
				if( currBubble != null && currBubble.type != BubbleType.BstFire ){
					currBubble.SetRotation(Quaternion.identity);
				}

				drawer.Reset ();
				if (validDirection) {					
					//can shoot
					yield return StartCoroutine ("ShootCR", direction);
				}
				validDirection = false;
			} else if (Torrobex.Game.InputMgr.GetMouseButtonDown(0)) {
				drawer.Reset ();
				validDirection = false;
			} else if (Torrobex.Game.InputMgr.GetMouseButton(0)) {
				float angle = Vector3.Angle (up, direction);

				bool isOverUI = false;
				// With angleLimit 12, aims from 12 to 168 degrees are accepted and flatter ones
				// are rejected.
				bool isValidAngle = angle >= angleLimit && angle <= 180.0f - angleLimit;

				//do not draw when touch is on UI
				EventSystem es = EventSystem.current;
				// Only touches are checked against the UI; mouse input is not tested here.
				if (Input.touchCount > 0) {
					if (es.IsPointerOverGameObject(Input.GetTouch(0).fingerId)) {
						isOverUI = true;
					}
				}

				if( isValidAngle && !isOverUI ){
					bool isFire = currBubble != null && currBubble.type == BubbleType.BstFire;
					if( currBubble != null ){
						if( doRotateBubbles || isFire ){
							// Subtracting 90 makes straight up a zero rotation; an aim of 120
							// degrees turns the bubble by 30.
							currBubble.SetRotation(Quaternion.Euler(0, 0, angle - 90.0f));
						}
					}
					drawer.DrawLine (origin, origin + direction, currType);
					validDirection = true;
				}
				else{
					
					if( currBubble != null && currBubble.type != BubbleType.BstFire ){
						currBubble.SetRotation(Quaternion.identity);
					}

					drawer.Reset ();
					validDirection = false;
				}
			}
		}

		if(shootRemaining) {
			StartCoroutine("ShootRemainingCR");
		}
	}

	private IEnumerator ShootCR(Vector3 direction){
		if( bubbleParents[0].childCount <= 0 ){
			yield break;
		}

		if( uiHUD != null ){
			uiHUD.ToggleBoostsInteractable( false );
		}

		// The shot bubble is the first child of slot 0; the destroy handler is added after Shoot
		// is called.
		Transform t = bubbleParents[0].GetChild(0);
		if( t != null ){
			Bubble b = t.GetComponent<Bubble>();
			if( b != null ){
				waitAttach = true;
				b.Shoot(direction);
				b.OnShootDestroy += OnShootDestroy;

			}
		}
		EventMgr.Send(EventType.OnBubbleShoot, null);

		AchievementsMgr.Report(Achievement.Event.ShootBubble, 1, AchievementsMgr.ReportType.Increment);

		//do not reduce bubble count if there is snake
		if( !NemesisUtil.IsActive() ){
			bubbleCount--;
		}

		// Released by OnPostAttach from the layout or by OnShootDestroy, whichever comes first.
		while (waitAttach) {
			yield return null;
		}

		if( bubbleCount <= 0 ){
			if( OnBubblesEmpty != null ){
				OnBubblesEmpty();
			}
		}

		UpdateAnimatorBubbleCount();
		UpdateTextCount();
		// Runs after the count update so the new bubbles match the remaining budget.
		CreateNextBubble (false, true);

		if( uiHUD != null ){
			uiHUD.ToggleBoostsInteractable( bubbleCount > 0 );
		}
	}

	private void CreateNextBubble(bool ignoreWell = false, bool fireEvent = true){
		if( BubbleConfig.Instance == null ){
			return;
		}

		if( layout == null ){
			return;
		}

		// Guards the -1 state left by ShootRemainingCR.
		if( bubbleCount < 0 ){
			return;
		}

		BubbleType type;
		bool created = false;

		// An empty slot 0 after a shot pulls the waiting bubbles forward first.
		if( bubbleParents[0].childCount == 0 ){
			TransferNextToCurr();
		}

		if( bubbleParents[0].childCount == 0  && bubbleCount >= 1 ){
			if( ignoreWell ){
				type = normalBubbles.Random();
			}
			else{
				type = GetRiggedBubble();
			}

			CreateBubble(bubbleParents[0], type);
			OnCurrBubbleChanged();
			created = true;
		}

		for( int i = 1; i < shooterCount; i++ ){
			// A slot is filled only while the count covers it: with a count of 2 and three slots,
			// slots 0 and 1 are filled and slot 2 stays empty.
			if( bubbleParents[i].childCount == 0  && bubbleCount >= 1 + i){
				if( ignoreWell ){
					type = normalBubbles.Random();
				}
				else{
					type = GetRiggedBubble();
				}

				CreateBubble(bubbleParents[i], type);
				created = true;
			}
		}

		if( fireEvent && OnNewBubble != null && created ){
			OnNewBubble();
		}
	}

	//function to transfer next bubble to be current bubble
	private void TransferNextToCurr(){
		bool transferred = false;

		// Ascending order moves slot 1 into slot 0 before slot 2 moves into slot 1, so each bubble
		// advances one place.
		for( int i = 1; i < shooterCount; i++ ){
			if( bubbleParents[i].childCount > 0 ){
				Transform t = bubbleParents[i].GetChild(0);
				t.SetParent( bubbleParents[i-1] );
				t.ResetLocal();
				transferred = true;
			}
		}

		if( transferred ){
			OnCurrBubbleChanged();
		}
	}

	private void CreateBubble(Transform parent, BubbleType type){
		createParam.type = type;
		createParam.parent = parent;
		createParam.localPos = Vector3.zero;
		GameObject go = Bubble.Create(createParam);

		if( go != null ){
			Bubble b = go.GetComponent<Bubble>();
			if(b != null){
				b.AnimatorSetTrigger("Appear");
			}
		}
	}

	private Vector3 GetMousePos(){
		// The screen point is passed with z 0; UpdateCR flattens z afterwards.
		Vector2 screenPos = (Vector2) Torrobex.Game.InputMgr.mousePosition;
		return Camera.main.ScreenToWorldPoint(screenPos);
	}

	private void OnPostAttach(){
		waitAttach = false;
	}

	private void OnShootDestroy(){
		waitAttach = false;

		if (GSBubbleShoot.Instance != null) {
			GSBubbleShoot.Instance.OnPostAttach ();
		}

		// currType still refers to the bubble that was fired, because the next one is not created
		// until ShootCR resumes.
		if (currType == BubbleType.BstFire && layout != null) {
			layout.OnFireBubbleDone ();
		}
	}

	private void OnBubblesReduced(int popped, int detached){
		//sanity check, if level is already win
		if (layout.IsLevelWin())
			return;

		//combination of bubbleType in layout with boost bubble type
		BubbleType[] act = layout.GetUniqueTypes ();
		BubbleType[] boostTypes = GameUtilSGX.GetBoostBubbleTypes ();

		// A queued colour stays valid while the board still holds it or it is a boost type. If the
		// board's last red bubble is popped, a red bubble waiting in slot 0 or 1 is destroyed and
		// replaced.
		BubbleType[] actwBoost = act.Concat(boostTypes).ToArray();

		int count = actwBoost.Length;
		if (count <= 0) {	//SGX uses boost bubble, count could be 0 if negative
			return;
		}

		bool dirty = false;

		if (bubbleParents[0].childCount > 0) {
			Transform t = bubbleParents [0].GetChild (0);
			Bubble b = t.GetComponent<Bubble> ();

			//sanity check: if the bubble is already deleted
			if (DeleteInvalidBubble (b, actwBoost)) {
				dirty = true;
			}
		}

		// Only slots 0 and 1 are checked here.
		if (bubbleParents[1].childCount > 0) {
			Transform t = bubbleParents [1].GetChild (0);
			Bubble b = t.GetComponent<Bubble> ();

			//sanity check: if the bubble is already deleted
			if (DeleteInvalidBubble (b, actwBoost)) {
				dirty = true;
			}
		}

		if( dirty ){
			// Refills any emptied slots, using the generator and raising OnNewBubble.
			CreateNextBubble ();
		}
	}

	private bool DeleteInvalidBubble(Bubble b, BubbleType[] types){
		//sanity check: if the bubble is already deleted
		if (b == null) {
			return false;
		}

		bool exist = false;
		foreach (BubbleType t in types) {
			if (b.type == t) {
				exist = true;
			}
		}

		if(exist){
			return false;
		}

		// Detaching first makes the slot read as empty at once, because Destroy takes effect at
		// the end of the frame.
		b.transform.SetParent ( null );
		Destroy ( b.gameObject );
		return true;
	}

	public void disableCannon() {
		gameObject.SetActive (false);
		bubbleCount = 0;
	}

	public void UpdateTextCount(int bubbleCountArg = int.MinValue) {
		if( textCount != null ){
			// int.MinValue means no argument and shows bubbleCount; any negative argument is shown
			// as 0.
			if( bubbleCountArg == int.MinValue ){
				textCount.text = bubbleCount.ToString();
			}
			else{
				if( bubbleCountArg < 0 ){
					textCount.text = 0.ToString();
				}
				else{
					textCount.text = bubbleCountArg.ToString();
				}
			}
		}
	}

	//used on DEBUG only
	//called by FlyingBubble.cs when boost power is used
	public BubbleType GetCurrentType() {
		return currType;
	}

	//used by test script
	public int GetBubbleCount() {
		return bubbleCount;
	}

	public void OnBoostPicked( BubbleType t ){
		ChangeCurrBubble(t);
	}

	public void OnWinSequence( bool inProgress ){
		if( animator == null ){
			return;
		}

		// Sets IsWin to true whatever inProgress holds.
		animator.SetBool("IsWin", true);
	}

	//----------------
	public void ShootRemaining(){
		shootRemaining = true;
	}

	private IEnumerator ShootRemainingCR(){
		// Runs bubbleCount + 1 times: starting at 3 it fires at counts 3, 2, 1 and 0 and stops at
		// -1, when CreateNextBubble no longer refills.
		while( bubbleCount >= 0 ){
			if( bubbleParents[0].childCount > 0 ){
				Transform t = bubbleParents[0].GetChild(0);
				Bubble b = t.GetComponent<Bubble>();
				if( b != null ){
					b.ShootRandom();
				}
			}

			yield return new WaitForSeconds(0.1f);
			bubbleCount--;

			if( bubbleCount < 0 ){
				UpdateTextCount( 0 );
			}
			else{
				UpdateTextCount();
			}

			// ignoreWell is true, so these bubbles take random valid colours and leave the
			// generator's counters alone.
			CreateNextBubble(true, true);
			yield return new WaitForSeconds(0.1f);

		}
		//notify win
		if (OnBubblesEmpty != null) {	//if null, object probably destroyed or event already fired (case: win before no bubble)
			OnBubblesEmpty ();
		}
		// Cleared after the event, so IsShootRemainingDone stays false until the sequence has
		// fully ended.
		shootRemaining = false;
	}

	public void OnSwap(){
		if( bubbleParents[0].childCount <= 0 ){
			return;
		}

		if( bubbleParents[1].childCount <= 0 ){
			return;
		}

		// Rotates the queue one place: slot 0 goes to the last slot and every other slot moves
		// down one.
		Transform[] ts = new Transform[shooterCount];

		for( int i = 0; i < shooterCount; i++ ){
			if( i >= bubbleParents.Length ){
				continue;
			}

			if( bubbleParents[i] == null ){
				continue;
			}

			// SetParent adds a child at the end of the sibling list, so child 0 is still the
			// slot's own bubble even after slot 0's bubble has been moved in. With three slots and
			// slot 2 empty, slot 0's bubble passes through slot 2 into slot 1, giving a plain
			// swap.
			ts[i] = bubbleParents[i].GetChild (0);
			if( ts[i] == null ){
				continue;
			}

			int idx = i-1;
			if( idx < 0 ){
				idx += shooterCount;
			}
			idx = idx % shooterCount;

			if( idx >= bubbleParents.Length ){
				continue;
			}

			if( bubbleParents[idx] == null ){
				continue;
			}

			ts[i].SetParent( bubbleParents[idx] );
			ts[i].ResetLocal();
		}

		if( animator != null ){
			animator.SetTrigger ("Swap");
		}

		OnCurrBubbleChanged();
	}

	public void OnSwapThird(){
		// With three slots, two rotations amount to one rotation the other way: slot 2's bubble
		// becomes current and the old current moves to slot 1.
		OnSwap();
		OnSwap();
	}

	public bool IsShootRemainingDone(){
		//only win when shoot remaining is done and there is no more bubble in cannon
		if (shootRemaining) {
			return false;
		}
		if (bubbleCount > 0) {
			return false;
		}
		// Bubble.count must also be zero before the sequence counts as done.
		if (Bubble.count > 0) {
			return false;
		}

		return true;
	}

	//call this when swappings or bubblecount become 0
	//need to update the fireball reference for the trail color
	//function to call when current bubble is created, destroyed, and when animation is triggered
	public void OnCurrBubbleChanged(){
		//called from animation events, which can occur after level ends
		if (bubbleParents [0] == null) {
			return;
		}

		if( bubbleParents [0].childCount <= 0 ){
			return;
		}

		Transform t = bubbleParents [0].GetChild (0);
		if( t == null ){
			return;
		}

		Bubble b = t.GetComponent<Bubble> ();
		if( b == null ){
			return;
		}

		// Caches the type and bubble that aiming, trail colour and the fire callback rely on.
		currType = b.type;
		currBubble = b;

		if( drawer != null ){
			drawer.SetBubbleType (currType);
		}

		currBubble.SetRotateTarget ( currBubble.transform );
	}

	//method to refill bubble count per number
	public void RefillBubbles(int count){
		// Adds to the count and refills the queue before the text and animator update; the warning
		// check sees the new total.
		bubbleCount += count;

		CreateNextBubble (false, true);

		UpdateTextCount ();
		UpdateAnimatorBubbleCount();


		if( uiHUD != null ){
			uiHUD.ToggleBoostsInteractable( true );
		}
	}

	//method when bubble color is changed
	public void ChangeCurrBubble( BubbleType t ){
		if( bubbleParents == null ){
			return;
		}

		if( bubbleParents.Length < 1 ){
			return;
		}

		Transform parent = bubbleParents [0];
		if (parent == null) {
			return;
		}

		//no child
		if (parent.childCount <= 0) {
			return;
		}

		GameObject go = parent.GetChild (0).gameObject;
		if (go == null) {
			return;
		}

		// Clearing the cache and detaching the old bubble leave slot 0 empty, so the new bubble
		// becomes child 0 and OnCurrBubbleChanged picks it up.
		currType = BubbleType.Null;
		currBubble = null;

		go.SetActive (false);
		go.transform.SetParent (null);

		Bubble b = go.GetComponent<Bubble> ();

		//replace with the picked bubble
		CreateBubble (parent, t);
		OnCurrBubbleChanged ();

		if (b != null) {
			//play particle, and item pooling
			Bubble.DestroyBubble (b);
		} else {
			Destroy( go );
		}
	}

	//method of generating bubbles
	public BubbleType GetRiggedBubble() {
		if( GSBubbleShoot.Instance == null ){
			return BubbleType.Null;
		}

		if( layout == null ){
			return BubbleType.Null;
		}

		if (layout.stats == null) {
			return BubbleType.Null;
		}

		LayoutStats stats = layout.stats;
		if( stats == null || stats.IsEmpty() ){
			// Falls back to the remaining statistics when the main set is empty.
			stats = layout.statsRemaining;
		}

		if( stats == null ){
			return BubbleType.Null;
		}

		List<ValWeight<BubbleType>> vws = new List<ValWeight<BubbleType>>();
		stats.FillValWeightSet (ref vws);

		// The sort puts the lightest weights first, so the ramp weight for position i goes by
		// rank, not by colour.
		vws.Sort ((ValWeight<BubbleType> a, ValWeight<BubbleType> b) => {
			if(a.weight == b.weight){
				return 0;
			}
			if(a.weight < b.weight){
				return -1;
			}
			return 1;
		});

		StringBuilder sbDebug = new StringBuilder ();

		int rampIdx = 4;
		// Index 4 is used outside dungeons when difficulty is disabled, once the spawn count has
		// reached the starting budget, and whenever NemesisUtil.IsActive is true.
		int diffIndex = PlayerData.DiffCurr;

		if(!PlayerData.IsDungeonActive ){
			if( !DiffConfig.Instance.isEnabled ){
				diffIndex = 4;
			}
			else{
				if( bubbleSpawned >= bubbleMax ){
					diffIndex = 4;
				}
			}
		}

    		if( NemesisUtil.IsActive() ){
			diffIndex = 4;
		}

		rampIdx = DiffConfig.Instance.diffs [diffIndex].GetRandom ();
		sbDebug.Append ("masterDiff:").Append (diffIndex).Append ("; ");
		sbDebug.Append ("curveDiff:").Append (rampIdx).Append ("; ");

		for( int i = 0; i < vws.Count; i++ ){
			// Types with zero weight stay at zero, so a colour with no weight is never generated.
			if( vws [i].weight > 0 ) {
				vws [i].weight = DiffConfig.Instance.GetRampWt (rampIdx, i);				
				if (prevGenType == vws [i].val) {
					uint minval = vws [i].weight;
					// Damps repeats of the last type: weight 15 becomes 15 - min(14, 10) = 5 and
					// weight 4 becomes 1; after a run of two it drops to 1.
					if (prevGenCount >= 2) {
						minval = 1;
					} else {
						minval -= (uint)Mathf.Min (minval - 1, 10);
					}
					vws [i].weight = minval;
				}
			}
			sbDebug.Append(vws[i].val).Append(":").Append(vws[i].weight).Append("; ");
		}

		BubbleType created = vws.GetRandom();
		sbDebug.Append("Spawn:").Append(created);

		// Resetting to 0 and then adding one makes prevGenCount the length of the current run.
		if (prevGenType != created) {
			prevGenCount = 0;
		}

		prevGenType = created;
		prevGenCount++;
		bubbleSpawned++;

		return created;
	}


	// use this only for debugging
	public void OnBuyMoves(){
		// Adds ten bubbles and then refills the queue through AddExtraBubblesCR.
		bubbleExtraCount += 10;
		StartCoroutine (AddExtraBubblesCR (true));
	}

	public void SetLayoutConfig( LayoutConfig lc ){
		layoutConfig = lc;
	}
}
