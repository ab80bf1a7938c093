using UnityEngine;
using System.Text;
using System.Collections.Generic;

using Altitude;

/// <summary>
/// One cell on the hex grid: the packed mask holds type in bits 0-7, overlay in bits 8-11 and
/// attribute in bits 12-15.
/// </summary>
public class GridElem
{
    public int x;
    public int y;
    public int mask;

    public GridElem() { }

    public GridElem(GridElem src)
    {
        x = src.x;
        y = src.y;
        mask = src.mask;
    }

    public GridElem(int _mask, int _x, int _y)
    {
        mask = _mask;
        x = _x;
        y = _y;
    }

    public GridElem(BubbleType _t, int _x, int _y)
    {
        x = _x;
        y = _y;
        mask = (int)_t;
    }

    public GridElem(BubbleType _t, BubbleOverlay _o, int _x, int _y)
    {
        x = _x;
        y = _y;
        // Overlay is shifted into bits 8-11, so a type above 255 would spill into the overlay
        // bits.
        mask = (int)_t | ((int)_o << 8);
    }

    public BubbleType t
    {
        get
        {
            return LayoutGrid.GetBubbleType(mask);
        }
        set
        {
            LayoutGrid.SetBubbleType(ref mask, value);
        }
    }

    public BubbleOverlay o
    {
        get
        {
            return LayoutGrid.GetBubbleOverlay(mask);
        }
        set
        {
            LayoutGrid.SetBubbleOverlay(ref mask, value);
        }
    }

    public BubbleAttr a
    {
        get
        {
            return LayoutGrid.GetBubbleAttr(mask);
        }
        set
        {
            LayoutGrid.SetBubbleAttr(ref mask, value);
        }
    }

    public void SetXY(int _x, int _y)
    {
        x = _x;
        y = _y;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("type:").Append(t).Append(", ");
        sb.Append("(").Append(x).Append(",").Append(y).Append(")");
        return sb.ToString();
    }
}

[System.Serializable]
public class LayoutGrid
{
    [SerializeField]
    private int width;
    [SerializeField]
    private int height;
    [SerializeField]
    private int[] grid;

    /// <summary>
    /// Shared buffer reused by GetNeighbors; callers must copy out what they need before the next
    /// call overwrites it.
    /// </summary>
    private GridElem[] neighborsHolder = new GridElem[6];

    public LayoutGrid(int w, int h)
    {
        width = w;
        height = h;
        grid = new int[w * h];

        neighborsHolder = new GridElem[6];
        for (int i = 0; i < neighborsHolder.Length; i++)
            neighborsHolder[i] = new GridElem();
    }

    public int Width { get { return width; } }
    public int Height { get { return height; } }

    /// <summary>
    /// Width and height can drift from the array length after editor changes, so the array is
    /// rebuilt to match.
    /// </summary>
    public void OnValidate()
    {
        // Repair width & height after changing the Hierarchy window.
        if (grid.Length != width * height)
        {
            // The inspector has already stored the new size while the cells keep the old one: the
            // old width is taken from the length where the height divides it, else the old height.
            int w = width, h = height;
            if (h > 0 && grid.Length % h == 0) width = grid.Length / h;
            else if (w > 0) height = grid.Length / w;
            Resize(w, h);
        }
    }

    /// <summary>
    /// Rows are copied one by one so cells keep their (x, y) when width changes; growing from 11x5
    /// to 13x5 puts cell (2,1) at index 15 instead of 13.
    /// </summary>
    public void Resize(int w, int h)
    {
        int[] newgrid = new int[w * h];
        for (int i = 0; i < height && i < h; i++)
        {
            for (int j = 0; j < width && j < w; j++)
            {
                // Starting index is independent of width.
                int dstIdx = i * w + j;

                // Clip the layout for odd rows.
                if (i % 2 == 1 && j >= width - 1)
                {
                    newgrid[dstIdx] = 0;
                    break;
                }

                // Source index, in the old width.
                int srcIdx = GetIndex(j, i);
                newgrid[dstIdx] = grid[srcIdx];
            }
        }
        grid = newgrid;
        width = w;
        height = h;
    }

    /// <summary>
    /// Copies only the overlap of both grids; anything outside it ends up empty.
    /// </summary>
    public void Copy(LayoutGrid src)
    {
        int w = Mathf.Min(src.Width, Width);
        int h = Mathf.Min(src.Height, Height);

        // Clear the current grid first to emulate "assignment" semantic.
        for (int i = 0; i < grid.Length; i++) grid[i] = 0;

        for (int i = 0; i < h; i++)
        {
            for (int j = 0; j < w; j++)
            {
                // Clip the layout for odd rows.
                if (i % 2 == 1 && j >= w - 1) break;

                int dstIdx = GetIndex(j, i);
                int srcIdx = src.GetIndex(j, i);
                grid[dstIdx] = src.grid[srcIdx];
            }
        }
    }

	// Copy the grid so that the pivot is centered on the LHS layout.
    public void CopyPivot(LayoutGrid src)
    {
        GridElem pivot = src.GetPivot();
        if (pivot.a != BubbleAttr.Pivot)
        {
            Copy(src);
            return;
        }

        // Offsets move the pivot to the middle cell; for a 21x21 target and a pivot at (4,3) the
        // offset is (6,7).
        int w = width / 2;
        int h = height / 2;
        int pivotX = pivot.x;
        int pivotY = pivot.y;
        int offsetX = w - pivotX;
        int offsetY = h - pivotY;

        // Clear the current grid first, as Copy does.
        for (int i = 0; i < grid.Length; i++) grid[i] = 0;

        for (int i = 0; i < src.Height; i++)
        {
            for (int j = 0; j < src.Width; j++)
            {
                int srcIdx = src.GetIndex(j, i);
                int dstIdx = GetIndex(j + offsetX, i + offsetY);
                // Cells that land outside either grid, or on a clipped odd-row slot, are dropped.
                if (srcIdx < 0 || dstIdx < 0) continue;
                grid[dstIdx] = src.grid[srcIdx];
            }
        }
    }

    /// <summary>
    /// Returns -1 for any cell off the grid or in the missing last column of an odd row; callers
    /// rely on that rather than on exceptions.
    /// </summary>
    public int GetIndex(int x, int y)
    {
        // Double check for out of boundaries.
        if (x < 0 || x >= width) return -1;
        if (y < 0 || y >= height) return -1;

        // Clip the layout for odd rows.
        if (y % 2 == 1 && x >= width - 1) return -1;

        // Directly correlate the index with row (y) since every odd row is re-layout.
        int idx = y * width + x;
        if (idx >= grid.Length) return -1;
        return idx;
    }

    /// <summary>
    /// Both outputs are -1 for an index outside the array; x alone is -1 for the unused last slot
    /// of an odd row.
    /// </summary>
    public void IndexToGrid(int index, out int x, out int y)
    {
        x = y = -1;
        if (index < 0 || index >= grid.Length) return;

        // Derive y by dividing the index with width.
        y = index / width;

        // Derive x by reversing the math.
        x = index % width;

        // Clip the layout for odd rows.
        if ((y % 2 == 1) && (x == width - 1)) x = -1;
    }

    /// <summary>
    /// Off-grid reads give 0, which is treated as an empty cell.
    /// </summary>
    public int GetRaw(int x, int y)
    {
        int index = GetIndex(x, y);
        if (index < 0) return 0;
        return grid[index];
    }

    public int GetRaw(int index)
    {
        // Double check for out of boundaries.
        if (index < 0) return 0;
        if (index >= grid.Length) return 0;

        return grid[index];
    }

    public BubbleType Get(int x, int y)
    {
        return GetBubbleType(GetRaw(x, y));
    }

    public BubbleType Get(int index)
    {
        return GetBubbleType(GetRaw(index));
    }

    public void Set(BubbleType t, int x, int y)
    {
        int index = GetIndex(x, y);
        Set(t, index);
    }

    public void Set(BubbleType t, int index)
    {
        // Double check for out of boundaries.
        if (index < 0 || index >= grid.Length) return;

        SetBubbleType(ref grid[index], t);
    }

    public BubbleOverlay GetO(int x, int y)
    {
        return GetBubbleOverlay(GetRaw(x, y));
    }

    public BubbleOverlay GetO(int index)
    {
        return GetBubbleOverlay(GetRaw(index));
    }

    public void SetO(BubbleOverlay o, int x, int y)
    {
        int index = GetIndex(x, y);
        SetO(o, index);
    }

    public void SetO(BubbleOverlay o, int index)
    {
        // Double check for out of boundaries.
        if (index < 0 || index >= grid.Length) return;

        SetBubbleOverlay(ref grid[index], o);
    }

    public BubbleAttr GetAttr(int x, int y)
    {
        return GetBubbleAttr(GetRaw(x, y));
    }

    public BubbleAttr GetAttr(int index)
    {
        return GetBubbleAttr(GetRaw(index));
    }

    public void SetAttr(BubbleAttr a, int x, int y)
    {
        int index = GetIndex(x, y);

        // Double check for out of boundaries.
        if (index < 0 || index >= grid.Length) return;

        SetBubbleAttr(ref grid[index], a);

        // There can only be 1 pivot in a layout.
        // If it's a new pivot, the old one must be cleared out.
        if (a == BubbleAttr.Pivot)
        {
            for (int i = 0; i < grid.Length; i++)
            {
                if (i == index) continue;
                SetBubbleAttr(ref grid[i], BubbleAttr.Null);
            }
        }

        // Likewise, if a bubble is set to be fixed, there can't be a pivot.
        else if (a == BubbleAttr.Fixed)
        {
            // Only the first pivot found is cleared, which relies on there being at most one.
            for (int i = 0; i < grid.Length; i++)
            {
                if (GetBubbleAttr(grid[i]) != BubbleAttr.Pivot) continue;
                SetBubbleAttr(ref grid[i], BubbleAttr.Null);
                break;
            }
        }
    }

    public void Reset()
    {
        Fill(BubbleType.Null);
    }

    public void Fill(BubbleType type)
    {
        for (int i = 0; i < grid.Length; i++)
        {
            grid[i] = (int)type;
        }
    }

    //========================================================================
    // Neighbor's position relatives to (x,y) in row index, for even row.
    //   -1 0 1
    // -1 - 0 -
    //   -1 - 0

    // Neighbor's position relatives to (x,y) in row index, for odd row.
    //   -1 0 1
    // -1 - 0 -
    //   - 0 1
    //========================================================================
    public GridElem[] GetNeighbors(GridElem e)
    {
        return GetNeighbors(e.x, e.y);
    }

    public GridElem[] GetNeighbors(int x, int y)
    {
        // A grid that Unity deserialized skipped the sized constructor, which fills the holder.
        if (neighborsHolder == null || neighborsHolder[0] == null)
        {
            neighborsHolder = new GridElem[6];
            for (int i = 0; i < neighborsHolder.Length; i++)
                neighborsHolder[i] = new GridElem();
        }
        // An odd row is shifted half a cell right, so its diagonal neighbours sit at x and x+1
        // instead of x-1 and x.
        neighborsHolder[0].SetXY(x - 1, y);
        neighborsHolder[1].SetXY(x + 1, y);
        if (y % 2 == 1)
        {
            neighborsHolder[2].SetXY(x, y - 1);
            neighborsHolder[3].SetXY(x + 1, y - 1);
            neighborsHolder[4].SetXY(x, y + 1);
            neighborsHolder[5].SetXY(x + 1, y + 1);
        }
        else
        {
            neighborsHolder[2].SetXY(x - 1, y - 1);
            neighborsHolder[3].SetXY(x, y - 1);
            neighborsHolder[4].SetXY(x - 1, y + 1);
            neighborsHolder[5].SetXY(x, y + 1);
        }

        for (int i = 0; i < neighborsHolder.Length; i++)
        {
            GridElem e = neighborsHolder[i];
            e.t = Get(e.x, e.y);
            e.o = GetO(e.x, e.y);
        }
        return neighborsHolder;
    }

    // Same as GetNeighbors, but will allocate new memory.
    // Intended for random generation.
    public GridElem[] GetNeighborsAlloc(int x, int y)
    {
        GridElem[] neighborsHolder = new GridElem[6];
        for (int i = 0; i < 6; i++)
            neighborsHolder[i] = new GridElem();

        neighborsHolder[0].SetXY(x - 1, y);
        neighborsHolder[1].SetXY(x + 1, y);
        if (y % 2 == 1)
        {
            neighborsHolder[2].SetXY(x, y - 1);
            neighborsHolder[3].SetXY(x + 1, y - 1);
            neighborsHolder[4].SetXY(x, y + 1);
            neighborsHolder[5].SetXY(x + 1, y + 1);
        }
        else
        {
            neighborsHolder[2].SetXY(x - 1, y - 1);
            neighborsHolder[3].SetXY(x, y - 1);
            neighborsHolder[4].SetXY(x - 1, y + 1);
            neighborsHolder[5].SetXY(x, y + 1);
        }

        for (int i = 0; i < neighborsHolder.Length; i++)
        {
            GridElem e = neighborsHolder[i];
            e.t = Get(e.x, e.y);
            e.o = GetO(e.x, e.y);
        }
        return neighborsHolder;
    }

    /// <summary>
    /// Collects every cell within the given number of steps, checking duplicates with a linear
    /// search, so the cost grows quickly as levels rise.
    /// </summary>
    public void GetNeighbors(ref List<GridElem> all, int x, int y, int levels)
    {
        if (levels <= 0) return;
        GridElem[] neighbors = GetNeighborsAlloc(x, y);
        foreach (GridElem elem in neighbors)
        {
            // Don't add duplicates.
            if (all.Find(e => (e.x == elem.x && e.y == elem.y)) == null)
            {
                all.Add(new GridElem(elem.t, elem.x, elem.y));
            }
            // Recursion also runs from cells already collected and from off-grid cells, so their
            // neighbours are visited again.
            GetNeighbors(ref all, elem.x, elem.y, levels - 1);
        }
    }

    public BubbleType[] GetUniqueTypes()
    {
        if (grid == null) return null;

        System.Array arr = System.Enum.GetValues(typeof(BubbleType));
        int count = arr.Length;
        if (count == 0) return null;

        // Count the color number in the layout.
        bool[] count_each = new bool[count];
        foreach (int mask in grid)
        {
            // Only the low 8 bits are read so overlay and attribute bits do not change the colour.
            BubbleType type = (BubbleType)(mask & 0xFF);
            if (Bubble.IsNormalBubble(type))
                count_each[(int)type] = true;
        }

        // Sum the color number.
        count = 0;
        foreach (bool each in count_each)
        {
            if (each == true) count++;
        }

        // Put them in a list and return it.
        int idx = -1;
        BubbleType[] result = new BubbleType[count];
        for (int i = 0; i < count_each.Length; i++)
        {
            if (count_each[i] == false) continue;
            idx++;
            result[idx] = (BubbleType)i;
        }
        return result;
    }

    public List<GridElem> GetFixedOrPivotSet()
    {
        List<GridElem> result = new List<GridElem>();
        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                // Clip the layout for odd rows.
                if (i % 2 == 1 && j >= width - 1) break;

                // Directly correlate the index with row (y) since every odd row is re-layout.
                int idx = GetIndex(j, i);
                BubbleAttr attr = LayoutGrid.GetBubbleAttr(grid[idx]);
                if (attr == BubbleAttr.Fixed || attr == BubbleAttr.Pivot)
                {
                    result.Add(new GridElem(grid[idx], j, i));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns an element whose attribute is Null when no pivot exists; callers check the attribute
    /// rather than null.
    /// </summary>
    public GridElem GetPivot()
    {
        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                // Clip the layout for odd rows.
                if (i % 2 == 1 && j >= width - 1) break;

                // Directly correlate the index with row (y) since every odd row is re-layout.
                int idx = GetIndex(j, i);
                BubbleAttr attr = LayoutGrid.GetBubbleAttr(grid[idx]);
                if (attr == BubbleAttr.Pivot)
                {
                    return new GridElem(grid[idx], j, i);
                }
            }
        }
        return new GridElem();
    }

    public List<GridElem> GetLockedBubbles()
    {
        List<GridElem> result = new List<GridElem>();
        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                // Clip the layout for odd rows.
                if (i % 2 == 1 && j >= width - 1) break;

                // Directly correlate the index with row (y) since every odd row is re-layout.
                int idx = GetIndex(j, i);
                BubbleType type = LayoutGrid.GetBubbleType(grid[idx]);
                if (type == BubbleType.Locked)
                {
                    result.Add(new GridElem(grid[idx], j, i));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Scans from the end for the highest non-empty cell; an empty grid gives a Null element at
    /// (-1,-1).
    /// </summary>
    public GridElem GetLast()
    {
        for (int i = grid.Length - 1; i >= 0; i--)
        {
            if (grid[i] == 0) continue;
            int x = -1, y = -1;
            IndexToGrid(i, out x, out y);
            return new GridElem(grid[i], x, y);
        }
        return new GridElem(BubbleType.Null, -1, -1);
    }

    //========================================================================
    // |00000000|00000000|00000000|00000000|
    // |00000000|00000000|00000000|TYPE....| TYPE
    // |00000000|00000000|OVERLAY.|........| OVERLAY
    // |00000000|00000000|ATTRIB..|........| ATTRIBUTE
    //========================================================================
    public static BubbleType GetBubbleType(int mask)
    {
        int maskVal = 0xFF;
        int type = maskVal & mask;
        return (BubbleType)type;
    }

    /// <summary>
    /// Each setter clears only its own bit field and leaves the others, so type, overlay and
    /// attribute can be set in any order.
    /// </summary>
    public static void SetBubbleType(ref int mask, BubbleType type)
    {
        int maskVal = 0xFF;
        mask = (mask & ~maskVal) | (int)type;
    }

    public static BubbleOverlay GetBubbleOverlay(int mask)
    {
        // Overlay uses only 4 bits, so values above 15 are cut off.
        int maskVal = 0x0F00;
        int overlay = (mask & maskVal) >> 8;
        return (BubbleOverlay)overlay;
    }

    public static void SetBubbleOverlay(ref int mask, BubbleOverlay overlay)
    {
        int maskVal = 0x0F00;
        mask = (mask & ~maskVal) | ((int)overlay << 8);
    }

    public static BubbleAttr GetBubbleAttr(int mask)
    {
        int maskVal = 0xF000;
        int attr = (mask & maskVal) >> 12;
        return (BubbleAttr)attr;
    }

    public static void SetBubbleAttr(ref int mask, BubbleAttr Attr)
    {
        int maskVal = 0xF000;
        mask = (mask & ~maskVal) | ((int)Attr << 12);
    }
}
