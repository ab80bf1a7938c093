using UnityEngine;

using Altitude;

//============================================================================
// LayoutPivot - Layout arranged around a pivot bubble.
//============================================================================
public class LayoutPivot : Layout
{
    private GridElem pivot = new GridElem();

    protected override bool NeedToAddForce()
    {
        return true;
    }

    protected override bool AdjustYPos()
    {
        return false;
    }

    protected override void InitGrid()
    {
        if (layoutConfig == null) return;

        BubbleConfig cfg = BubbleConfig.Instance;
        if (cfg == null) return;

        // Always initialize the grid to a fixed size.
        int w = 21, h = 21;

        // Adjust the grid height dynamically to match the pivot's position.

        pivot = layoutConfig.grid.GetPivot();
        // An odd-row pivot gets two extra rows so the centre row lands on the same parity after
        // CopyPivot; h of 23 gives a middle row of 11.
        if (pivot.a == BubbleAttr.Pivot && pivot.y % 2 == 1)
        {
            h += 2;
        }

        grid = new LayoutGrid(w, h);
        grid.CopyPivot(layoutConfig.grid);

        // The per-cell arrays are sized from the new grid, so they must be rebuilt after the grid
        // is replaced.
        int total = grid.Width * grid.Height;
        bubbles = new Bubble[total];
        isAttachedSet = new bool[total];
        isProcessedSet = new bool[total];

        // Read again from the copied grid because the pivot's coordinates changed when it was
        // centred.
        pivot = grid.GetPivot();
    }

    protected override void InitSizes()
    {
        // Center the layout based on pivot, instead of grid.
        base.InitSizes();

        // Readjust start Y position to put PIVOT in the center of screen.
        int h = grid.Height / 2;
        start.y = bubbleHeight * h;

        // The pivot bubble won't be visible initially, so find it's local position relatively to Layout center.
        Vector3 pos = GridToLocalPos(pivot.x, pivot.y);

        // Then use that to readjust the start position.
        Vector3 center = transform.localPosition;
        start.x += (center.x - pos.x);
    }

    protected override void Update()
    {
        base.Update();

        // Skip update if attacher is busy.
        if (isAttaching == true) return;

        // Skip update if layout stopped.
        if (rb2D == null) return;
        if (rb2D.IsAwake() == false) return;

        for (int index = 0; index < bubbles.Length; index++)
        {
            Bubble bubble = bubbles[index];
            if (bubble == null) continue;
            
            // Bubbles that reach the wall are removed from both the bubble array and the grid so
            // the win check sees them as gone.
            if (bubble.PopIfHitWall())
            {
                bubbles[index] = null;

                // Update the grid to Null.
                int x = 0, y = 0;
                grid.IndexToGrid(index, out x, out y);
                grid.Set(BubbleType.Null, x, y);
            }
        }
    }

    /// <summary>
    /// The level is won once all six cells around the pivot are empty; off-grid neighbours already
    /// count as empty.
    /// </summary>
    public override bool IsLevelWin()
    {
        if (layoutConfig == null) return false;
        if (grid == null) return false;

        // Derive the level win condition from pivot.
        bool isWin = true;
        GridElem[] neighbors = grid.GetNeighbors(pivot.x, pivot.y);
        foreach (GridElem elem in neighbors)
        {
            if (elem.t != BubbleType.Null)
            {
                isWin = false;
                break;
            }
        }
        return isWin;
    }
}
