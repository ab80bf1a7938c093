/*
 * Weighted random choice: value-weight pairs, two array wrappers and a List extension all lead to
 * Pick. Pick sums the weights, draws a point below that total with UnityEngine.Random, and walks
 * the entries subtracting weights until the point falls inside one.
 */
using System;
using System.Collections.Generic;

namespace Torrobex.Game {
[Serializable]
public class ValWeight<T>
{
    public T val;
    public uint weight;
}

[Serializable]
public class ValWeightSetInt
{
    public ValWeight<int>[] set;

    public int GetRandom()
    {
        return ValWeightExt.Pick(set);
    }
}

[Serializable]
public class ValWeightSetString
{
    public ValWeight<string>[] set;

    public string GetRandom()
    {
        return ValWeightExt.Pick(set);
    }
}

public static class ValWeightExt
{
    /// <summary>
    /// Weighted pick; a zero weight is never picked. Default of T when all weights are zero.
    /// </summary>
    public static T GetRandom<T>(this List<ValWeight<T>> list)
    {
        return Pick(list);
    }

    internal static T Pick<T>(IList<ValWeight<T>> list)
    {
        // A ulong holds the sum of uint weights without wrapping.
        ulong total = 0;
        foreach (ValWeight<T> vw in list)
            total += vw.weight;
        if (total == 0)
            return default(T);

        ulong r = (ulong)(UnityEngine.Random.value * total);
        // Random.value can be exactly 1, which would put r at total, so it is pulled back into the
        // last slot.
        if (r >= total)
            r = total - 1;
        foreach (ValWeight<T> vw in list)
        {
            // Example: weights 1, 0, 3 give total 4. An r of 0 picks the first entry, and an r of
            // 1 to 3 passes the zero weight and picks the third.
            if (r < vw.weight)
                return vw.val;
            r -= vw.weight;
        }
        return default(T);
    }
}
}
