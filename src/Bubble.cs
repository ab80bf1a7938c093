using System;
using UnityEngine;

/// <summary>
/// One bubble: in a cannon slot, flying after a shot, on the grid, or falling after a drop.
/// A shot flies straight, bounces off "Wall" colliders and hands itself to Layout.AttachBubble on
/// touching a grid bubble or the ceiling.
/// </summary>
[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class Bubble : MonoBehaviour
{
	[Serializable]
	public class CreateParam
	{
		public Transform parent;
		public Vector3 localPos;
		public BubbleType type;
		public BubbleOverlay overlay;
	}

	// Bubbles flying or falling; countFly counts the shot ones only.
	public static int count;
	public static int countFly;
	public static Vector3 ceilingPos;
	public static float bubbleRadius = 0.32f;
	public static GameObject[] animalVariants;
	public static BubbleType[] validBubbles;

	public BubbleType type;
	public BubbleOverlay overlay;

	[SerializeField] private float speed = 15f;
	[SerializeField] private float fallTime = 3f;
	[SerializeField] private int bholeTurns = 3;

	public event Action<Bubble> OnHitByFire;
	public event Action<Bubble> OnBHoleCollapse;
	public event Action<Bubble> OnBBotSpawn;
	public event Action<Bubble> OnBubbleShift;
	public event Action OnShootDestroy;

	public GridElem Elem { get; set; }
	public Vector2 Velocity { get { return velocity; } }

	private enum State { Idle, Fly, Fall }

	private State state = State.Idle;
	private Vector2 velocity;
	private bool popOnHit;
	private float fallTimer;
	private int turns;
	private Transform rotateTarget;
	private Layout layout;
	private Animator animator;
	private Rigidbody2D rb;
	private Collider2D coll;

	void Awake()
	{
		animator = GetComponent<Animator>();
		rb = GetComponent<Rigidbody2D>();
		rb.isKinematic = true;
		CircleCollider2D circle = GetComponent<CircleCollider2D>();
		circle.radius = bubbleRadius;
		coll = circle;
	}

	void OnDestroy()
	{
		SetState(State.Idle);
	}

	void Update()
	{
		if (state == State.Fly)
		{
			Fly(Time.deltaTime);
		}
		else if (state == State.Fall)
		{
			fallTimer += Time.deltaTime;
			if (fallTimer >= fallTime)
			{
				DestroyBubble(this);
			}
		}
	}

	public static GameObject Create(CreateParam param)
	{
		BubbleConfig bc = BubbleConfig.Instance;
		if (bc == null)
		{
			return null;
		}

		GameObject prefab = bc.GetPrefab((int)param.type);
		if (prefab == null)
		{
			prefab = bc.bubbleBase;
		}
		if (prefab == null)
		{
			return null;
		}

		GameObject go = Instantiate<GameObject>(prefab);
		go.transform.SetParent(param.parent, false);
		go.transform.localPosition = param.localPos;
		// Only bubbles on the grid are on the "Bubble" layer that shots and aim lines test.
		go.layer = param.parent.GetComponentInParent<Layout>() != null ? LayerMask.NameToLayer("Bubble") : 0;

		Bubble b = go.GetComponent<Bubble>();
		if (b != null)
		{
			b.type = param.type;
			b.overlay = param.overlay;
		}

		if (animalVariants != null && animalVariants.Length > 0 && IsNormalBubble(param.type))
		{
			GameObject animal = Instantiate<GameObject>(animalVariants.Random());
			animal.transform.SetParent(go.transform, false);
		}
		return go;
	}

	public static void DestroyBubble(Bubble bubble)
	{
		// Off at once so casts in this frame no longer find it; the object goes at the end of the frame.
		bubble.coll.enabled = false;
		Destroy(bubble.gameObject);
	}

	public static bool IsNormalBubble(BubbleType t)
	{
		return t >= BubbleType.Red && t <= BubbleType.Purple;
	}

	public void Shoot(Vector3 dir)
	{
		dir.z = 0f;
		velocity = (Vector2)dir.normalized * speed;
		transform.SetParent(null);
		gameObject.layer = 0;
		layout = FindObjectOfType<Layout>();
		SetState(State.Fly);
		PlaySFX(BubbleSFXEvent.Shoot);
	}

	/// <summary>
	/// Leftover bubbles after a win: shot upward at random and popped where they land.
	/// </summary>
	public void ShootRandom()
	{
		popOnHit = true;
		float rad = UnityEngine.Random.Range(30f, 150f) * Mathf.Deg2Rad;
		Shoot(new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f));
	}

	public void SetRotation(Quaternion rot)
	{
		Transform t = rotateTarget != null ? rotateTarget : transform;
		t.rotation = rot;
	}

	public void SetRotateTarget(Transform t)
	{
		rotateTarget = t;
	}

	public void AnimatorSetTrigger(string trigger)
	{
		if (animator != null)
		{
			animator.SetTrigger(trigger);
		}
	}

	public void AnimatorSetTrigger(int hash)
	{
		if (animator != null)
		{
			animator.SetTrigger(hash);
		}
	}

	public void Pop(bool playSFX)
	{
		if (playSFX)
		{
			PlaySFX(BubbleSFXEvent.Pop);
		}
		AnimatorSetTrigger("Pop");
		DestroyBubble(this);
	}

	/// <summary>
	/// Leaves the grid and falls on the "BubbleFree" layer, where the buckets count it.
	/// </summary>
	public void Detach()
	{
		transform.SetParent(null);
		gameObject.layer = LayerMask.NameToLayer("BubbleFree");
		rb.isKinematic = false;
		rb.velocity = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0f, 2f));
		fallTimer = 0f;
		SetState(State.Fall);
		PlaySFX(BubbleSFXEvent.Drop);

		if (type == BubbleType.Box && GSBubbleShoot.Instance != null)
		{
			GSBubbleShoot.Instance.SetBoxDropped();
		}
	}

	/// <summary>
	/// A special bubble becomes a plain colour; every bubble loses its overlay.
	/// </summary>
	public void Neutralize()
	{
		if (!IsNormalBubble(type))
		{
			type = validBubbles.Random();
		}
		RemoveOverlay();
	}

	public void RemoveOverlay()
	{
		overlay = BubbleOverlay.Null;
	}

	public void Bounce()
	{
		AnimatorSetTrigger("Bounce");
	}

	/// <summary>
	/// Called on every grid bubble when the cannon loads a new bubble.
	/// </summary>
	public void OnEndTurn()
	{
		if (type == BubbleType.BBot && OnBBotSpawn != null)
		{
			OnBBotSpawn(this);
		}
		else if (type == BubbleType.BHole && ++turns >= bholeTurns && OnBHoleCollapse != null)
		{
			OnBHoleCollapse(this);
		}

		if (overlay == BubbleOverlay.Shift && IsNormalBubble(type))
		{
			int i = Array.IndexOf(validBubbles, type);
			type = validBubbles[(i + 1) % validBubbles.Length];
			if (OnBubbleShift != null)
			{
				OnBubbleShift(this);
			}
		}
	}

	public bool PopIfHitWall()
	{
		if (Physics2D.OverlapCircle(transform.position, bubbleRadius, LayerMask.GetMask("Wall", "Floor")) == null)
		{
			return false;
		}
		Pop(true);
		return true;
	}

	private void SetState(State s)
	{
		if (state == State.Fly)
		{
			countFly--;
		}
		if (state != State.Idle)
		{
			count--;
		}
		state = s;
		if (state == State.Fly)
		{
			countFly++;
		}
		if (state != State.Idle)
		{
			count++;
		}
	}

	/// <summary>
	/// Moves in steps of a quarter bubble so that no contact is skipped.
	/// </summary>
	private void Fly(float dt)
	{
		Vector3 pos = transform.position;
		Vector2 step = velocity * dt;
		int n = 1 + (int)(step.magnitude / (bubbleRadius * 0.5f));
		int maskWall = LayerMask.GetMask("Wall");

		for (int i = 0; i < n; i++)
		{
			pos += (Vector3)(step / n);
			transform.position = pos;

			Collider2D wall = Physics2D.OverlapCircle(pos, bubbleRadius, maskWall);
			if (wall != null)
			{
				if (type == BubbleType.BstFire)
				{
					ShootDestroy();
					return;
				}
				// Turn away from the wall the bubble touches.
				float away = wall.transform.position.x > pos.x ? -1f : 1f;
				if (velocity.x * away < 0f)
				{
					velocity.x = -velocity.x;
					step.x = -step.x;
					PlaySFX(BubbleSFXEvent.Bounce);
				}
			}

			if (type == BubbleType.BstFire)
			{
				if (pos.y >= ceilingPos.y)
				{
					ShootDestroy();
					return;
				}
				BurnBubbleAt(pos);
				continue;
			}

			if (pos.y >= ceilingPos.y ||
				Physics2D.OverlapCircle(pos, bubbleRadius * 0.8f, LayerMask.GetMask("Bubble")) != null)
			{
				Land();
				return;
			}
		}
	}

	private void BurnBubbleAt(Vector3 pos)
	{
		Collider2D c = Physics2D.OverlapCircle(pos, bubbleRadius * 0.8f, LayerMask.GetMask("Bubble"));
		if (c == null)
		{
			return;
		}

		Bubble other = c.GetComponent<Bubble>();
		if (other != null && other.OnHitByFire != null)
		{
			other.OnHitByFire(other);
		}
	}

	private void Land()
	{
		SetState(State.Idle);

		if (popOnHit)
		{
			Pop(true);
			return;
		}

		gameObject.layer = LayerMask.NameToLayer("Bubble");
		PlaySFX(BubbleSFXEvent.Attach);
		layout.AttachBubble(gameObject);
	}

	private void ShootDestroy()
	{
		SetState(State.Idle);
		if (OnShootDestroy != null)
		{
			OnShootDestroy();
		}
		DestroyBubble(this);
	}

	private void PlaySFX(BubbleSFXEvent e)
	{
		AudioClip clip = null;
		BubbleSFXOverride sfxOverride = GetComponent<BubbleSFXOverride>();
		if (sfxOverride != null && sfxOverride.sfx != null)
		{
			foreach (BubbleSFX s in sfxOverride.sfx)
			{
				if (s.eventType == e)
				{
					clip = s.clip;
				}
			}
		}

		if (clip == null && BubbleConfig.Instance != null)
		{
			clip = BubbleConfig.Instance.GetClip((int)e);
		}

		if (clip != null && AudioMgrSGX.Instance != null)
		{
			AudioMgrSGX.Instance.PlaySFX(clip);
		}
	}
}
