/*
 * Counts bubbles per normal type in a seven-slot array indexed by BubbleType value, and ignores
 * every other type. The counts feed a debug string and a list of value-weight entries.
 */
using Altitude;
using Torrobex.Game;
using System.Collections.Generic;
using System.Text;

//============================================================================
// LayoutStats - Contains information needed for calculating bubbles states.
//============================================================================
public class LayoutStats
{
    private int[] normalBubbles = new int[7];

    public LayoutStats()
    {
        Clear();
    }

    /// <summary>
    /// Static and shared by all instances; ToString clears it before each use.
    /// </summary>
    private static StringBuilder sb = new StringBuilder();

    public void Clear()
    {
        for (int i = 0, count = normalBubbles.Length; i < count; i++)
            normalBubbles[i] = 0;
    }

    public void Increment(BubbleType t, int count = 1)
    {
        if (!Bubble.IsNormalBubble(t)) return;
        normalBubbles[(int)t] += count;
    }

    public override string ToString()
    {
        sb.Length = 0;
        // Only type values 2 through 6 are reported, the same range FillValWeightSet uses.
        for (int i = 2; i <= 6; i++)
        {
            sb.Append(((BubbleType)i).ToString()).Append("=").Append(normalBubbles[i]).Append(", ");

        }
        return sb.ToString();
    }

    public bool IsEmpty()
    {
        int total = 0;
        for (int i = 0, count = normalBubbles.Length; i < count; i++)
        {
            total += normalBubbles[i];
        }
        return (total == 0);
    }

    public void FillValWeightSet(ref List<ValWeight<BubbleType>> set)
    {
        if (set == null) return;

        set.Clear();
        for (int i = 2; i <= 6; i++)
        {
            ValWeight<BubbleType> entry = new ValWeight<BubbleType>();
            entry.val = (BubbleType)i;
            // Each count becomes that type's weight, so all five entries are added even when a
            // count is zero.
            entry.weight = (uint)normalBubbles[i];
            set.Add(entry);
        }
    }
}
