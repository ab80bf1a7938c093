/*
 * Draws an aiming trail by placing a pool of prefab instances along a path from the sling start
 * toward the aim, bent once at a wall. Each DrawLine call moves the pool off-screen and advances a
 * looping phase. It then builds one or two segments with a wall raycast, finds where the path
 * first overlaps a bubble, and spaces the dots evenly in the path parameter t, shifted by the
 * phase so they scroll. Start must run first to fill the pool and read the bubble radius.
 */
using UnityEngine;
using Torrobex.Game;

//============================================================================
// TrailDrawer - Draws bubble trails based on user's sling position
//============================================================================
public class TrailDrawer : MonoBehaviour
{
    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private int count;
    private GameObject[] pool;

    private float currTime = 0;
    [SerializeField]
    private float speed = 0.1f;
    [SerializeField]
    private float posZ = 1.0f;
    /// <summary>
    /// On a bounced path, dots are shown only up to this much t past the bounce point.
    /// </summary>
    public float tFromBounce = 0.1f;

    private RaycastHit2D[] raycastResult = new RaycastHit2D[1];
    private float bubbleRadius = 0.5f;
    /// <summary>
    /// Trail length in world units; t runs from 0 to 1 over this distance whether or not the path
    /// bounces.
    /// </summary>
    private float maxMagnitude = 10f;

    public class Line
    {
        public float tStart = 0;
        public float tEnd = 0;
        public Vector3 posStart;
        public Vector3 posEnd;
    }

    /// <summary>
    /// Two reused segments; the second matters only when the first ends before t = 1.
    /// </summary>
    private Line[] lines = new Line[] { new Line(), new Line() };
    private Vector3 offScreen = new Vector3(-100, -100, 0);

    private void Start()
    {
        pool = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            pool[i] = PrefabPool.Get(prefab.name, true);
            if (pool[i] == null) continue;

            pool[i].transform.SetParent(transform);
            pool[i].transform.position = offScreen;
            pool[i].SetActive(true);
        }

        if (BubbleConfig.Instance != null)
        {
            bubbleRadius = BubbleConfig.Instance.bubbleSize.x * 0.5f;
        }
    }

    public void Reset()
    {
        foreach (GameObject go in pool)
        {
            if (go == null) continue;
            go.transform.position = offScreen;
        }
    }

    public void SetBubbleType(BubbleType type)
    {
        if (!Bubble.IsNormalBubble(type))
            return;

        foreach (GameObject go in pool)
        {
            if (go == null) continue;
            Animator anim = go.GetComponent<Animator>();
            if (anim != null)
                anim.SetTrigger(type.ToString());
        }
    }

    public void DrawLine(Vector3 start, Vector3 end, BubbleType type)
    {
        Reset();
        int mask = LayerMask.GetMask("Bubble");
        start.z = end.z = posZ;

        // Keeps the phase at most 1, e.g. 0.95 plus 0.1 becomes 0.05 after the wrap.
        currTime += Time.deltaTime * speed;
        while (currTime > 1)
        {
            currTime--;
        }

        // Ignore boucing line if fire bubble.
        bool canBounce = (type != BubbleType.BstFire);
        ComputeLineSegments(start, end, canBounce);

        // Initialize tToHitBubble to max.
        float tToHitBubble = 2;

        float deltaT = (1.0f / (count));
        // Samples from t = 1 down to 3/count and keeps the lowest t that overlaps a bubble as the
        // cutoff. If nothing is hit, the cutoff stays at 2, past every dot.
        for (int i = 0; i < count - 2; i++)
        {
            float totalTByIter = 1 - deltaT * i;
            Vector3 posByIter = GetPos(totalTByIter);

            // If hits something, discard the line segments after that.
            if (Physics2D.OverlapCircle(posByIter, bubbleRadius * 1.2f, mask))
            {
                if (totalTByIter < tToHitBubble)
                    tToHitBubble = totalTByIter;
            }
        }

        for (int i = 0; i < count; i++)
        {
            if (pool[i] == null) continue;

            // Adds the phase and wraps values above 1, so every dot shifts by the same offset each
            // frame.
            float totalT = (deltaT * i + currTime);

            for (; totalT > 1; totalT--) { }

            if (totalT > tToHitBubble) continue;

            if (!IsSingleSegment() && totalT >= lines[1].tStart + tFromBounce) continue;

            pool[i].transform.position = GetPos(totalT);
        }
    }

    private Vector3 GetPos(float t)
    {
        if (IsSingleSegment())
        {
            return Vector3.Lerp(lines[0].posStart, lines[0].posEnd, t);
        }
        else
        {
            // Detect position in one segment.
            if (t <= lines[0].tEnd)
            {
                // Rescales t to the segment, e.g. a tEnd of 0.4 and a t of 0.2 give a point 50%
                // along the first line.
                float pct = t / lines[0].tEnd;
                return Vector3.Lerp(lines[0].posStart, lines[0].posEnd, pct);
            }
                // Detect position in the other.
            else
            {
                float pct = (t - lines[1].tStart) / (lines[1].tEnd - lines[1].tStart);
                return Vector3.Lerp(lines[1].posStart, lines[1].posEnd, pct);
            }
        }
    }

    private void ComputeLineSegments(Vector3 start, Vector3 end, bool canBounce = true)
    {
        int mask = LayerMask.GetMask("Wall");
        Vector3 vec = end - start;
        vec.z = 0;
        vec.Normalize();

        lines[0].tStart = 0;
        lines[0].tEnd = 1;
        lines[0].posStart = start;

        // Set it temporarily, so end is recalculated each Draw loop.
        lines[0].posEnd = start + vec * maxMagnitude;

        // A fire bubble keeps one straight segment of full length.
        if (!canBounce) return;

        // Raycast for intersection, and use hit position as the first line's end + second line's start.
        if (Physics2D.RaycastNonAlloc(start, vec, raycastResult, maxMagnitude, mask) > 0)
        {
            // Shorten it up by radius, so touching the wall won't be rendered as bounce.
            lines[0].posEnd = start + vec * (raycastResult[0].distance - bubbleRadius);

            lines[1].posStart = lines[0].posEnd;
            float len = (lines[0].posEnd - lines[0].posStart).magnitude;
            float len1 = (maxMagnitude - len);
            // Mirrors only the horizontal direction, treating the wall as vertical; the second
            // line gets the remaining length, so both together total maxMagnitude.
            vec.x = -vec.x;
            lines[1].posEnd = lines[1].posStart + vec * len1;

            // Generate the translation value.
            lines[0].tEnd = len / maxMagnitude;
            // A hit at 4 units with radius 0.5 gives len 3.5, so the split falls at t = 0.35 of a
            // 10-unit trail.
            lines[1].tStart = lines[0].tEnd;
            lines[1].tEnd = 1;
        }

        // For debug.
        Debug.DrawLine(lines[0].posStart, lines[0].posEnd);
        if (lines[0].tEnd < 1)
            Debug.DrawLine(lines[1].posStart, lines[1].posEnd);
    }

    private bool IsSingleSegment()
    {
        // A first segment ending at t = 1 means no bounce; lines[1] may still hold values from an
        // earlier frame, which GetPos then ignores.
        return Mathf.Approximately(lines[0].tEnd, 1);
    }
}
