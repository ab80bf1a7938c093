/*
 * Holds adaptive difficulty settings in a ScriptableObject asset that Instance loads through
 * AssetBundleMgr and then caches. GetRampWt looks up a weight in one of five ramp tables.
 * SwrveUpdate overwrites the thresholds, the ramps and the weights inside diffs with remote
 * resource attributes. SwrveUpdateGetInts parses each list attribute, and a list is applied only
 * when it holds enough numbers.
 */
#pragma warning disable CS0618
using UnityEngine;
using System;
using System.Collections.Generic;
using Torrobex.Game;
using Torrobex;

/// <summary>
/// Data for adaptive difficulty settings
/// </summary>
[CreateAssetMenu(fileName = @"Assets/Resources/Data/DiffConfig", menuName = "SGX Config/Diff Config")]
public class DiffConfig : ScriptableObject
{
    /// <summary>
    /// SwrveUpdate writes to indices 0 to 4, so this array needs at least five entries before it is
    /// called.
    /// </summary>
    public ValWeightSetInt[] diffs;
    public bool isEnabled = true;

    [Range(0, 4)]
    public int   diffRating = 2;
    [Tooltip("If won x times consecutively, make harder")]
    public int   diffWinThreshold  = 1;
    [Tooltip("If lose x times consecutively, make easier")]
    public int   diffLossThreshold = 1;
    [Tooltip("Level for adaptive difficulty to start")]
	public int   diffStartLevel    = 30;

    public UInt32[] ramp0 = new UInt32[5] { 100, 80, 50, 10, 10 };
    public UInt32[] ramp1 = new UInt32[5] { 25, 100, 50, 25, 25 };
    public UInt32[] ramp2 = new UInt32[5] { 25, 50, 100, 50, 25 };
    public UInt32[] ramp3 = new UInt32[5] { 10, 10, 50, 100, 50 };
    public UInt32[] ramp4 = new UInt32[5] { 10, 10, 50, 80, 100 };

    private static DiffConfig instance = null;
    public static DiffConfig Instance
    {
        get
        {
            if (instance == null)
            {
                // If the load returns null, the field stays null and the next access tries again.
                instance = AssetBundleMgr.Load<DiffConfig>("DiffConfig");
            }
            return instance;
        }
    }

    /// <summary>
	/// Gets the ramp weight in percentage.
    /// For level by fixed bubble count, diff is ramp base on level count and index is bubble count
    /// Eg. diff = 0; index = 6 (6 bubbles), base value = 80 -> wt = 80%
    /// returns 0 - 100
    /// </summary>
    public uint GetRampWt(int diff, int index)
    {
        // Both inputs are clamped to 0..4, so out-of-range values read the nearest edge. With the
        // default tables, diff 7 and index -2 become 4 and 0 and return ramp4[0], which is 10.
        index = Mathf.Clamp(index, 0, 4);
        diff  = Mathf.Clamp(diff, 0, 4);

        switch (diff)
        {
            case 0: return ramp0[index];
            case 1: return ramp1[index];
            case 2: return ramp2[index];
            case 3: return ramp3[index];
            case 4: return ramp4[index];
            default: return 0;
        }
    }

    public void SwrveUpdate(string uid="DiffConfig")
    {
        SwrveHelper swrve = SwrveHelper.Instance;
        // The fallback here is 1 rather than the current isEnabled, while the other settings fall
        // back to their current values.
        int enable = 1;
        enable = swrve.GetResourceAttribute(uid, "enabled", enable);
        isEnabled = (enable == 1);

        diffWinThreshold = swrve.GetResourceAttribute(uid, "diffWinThreshold", diffWinThreshold);
        diffLossThreshold = swrve.GetResourceAttribute(uid, "diffLossThreshold", diffLossThreshold);
        diffStartLevel   = swrve.GetResourceAttribute(uid, "diffStartLevel", diffStartLevel);
        SwrveUpdateRamp(uid, "ramp0", ref ramp0);
        SwrveUpdateRamp(uid, "ramp1", ref ramp1);
        SwrveUpdateRamp(uid, "ramp2", ref ramp2);
        SwrveUpdateRamp(uid, "ramp3", ref ramp3);
        SwrveUpdateRamp(uid, "ramp4", ref ramp4);

        SwrveUpdateWeights(uid, "diff0", ref diffs[0]);
        SwrveUpdateWeights(uid, "diff1", ref diffs[1]);
        SwrveUpdateWeights(uid, "diff2", ref diffs[2]);
        SwrveUpdateWeights(uid, "diff3", ref diffs[3]);
        SwrveUpdateWeights(uid, "diff4", ref diffs[4]);
    }

    /// <summary>
    /// Update ramp from swrve
    /// attribute = "x1, x2, x3" where x1, x2, x3 are numbers
    /// </summary>
    void SwrveUpdateRamp(string uid, string attr, ref UInt32[] ramp)
    {
        List<UInt32> values = new List<UInt32>();
        SwrveUpdateGetInts(uid, attr, ref values);
        // Only a full set is applied. For a five-entry ramp, "100, 80, 50" parses to three values
        // and leaves the ramp unchanged, while six values copy the first five and ignore the last.
        if (values.Count < ramp.Length)
        {
            return;
        }
        for (int i = 0; i < ramp.Length; i++)
        {
            ramp[i] = values[i];
        }
    }

    void SwrveUpdateWeights(string uid, string attr, ref ValWeightSetInt diff)
    {
        List<UInt32> values = new List<UInt32>();
        SwrveUpdateGetInts(uid, attr, ref values);
        if (values.Count < diff.set.Length)
        {
            return;
        }
        // Only the weight of each entry is overwritten; every other part of the entry keeps its
        // asset value.
        for (int i = 0; i < diff.set.Length; i++)
        {
            diff.set[i].weight = values[i];
        }
    }

    void SwrveUpdateGetInts(string uid, string attr, ref List<UInt32> values)
    {
        values.Clear();
        // Initialize character array.
        char[] delimiterChars = { ' ', ',' };

        SwrveHelper swrve = SwrveHelper.Instance;
        string str = swrve.GetResourceAttribute(uid, attr, string.Empty);
        // Splitting on both space and comma turns "10, 20" into "10", "" and "20". The empty
        // piece, like any negative or non-numeric token, fails TryParse and is skipped, which
        // gives [10, 20].
        string[] strValues = str.Split(delimiterChars);
        foreach (string strValue in strValues)
        {
            UInt32 value = 0;
            if (!UInt32.TryParse(strValue, out value))
            {
                continue;
            }
            values.Add(value);
        }
    }
}
