/*
 * Stores one level's starting bubble layout as an asset: the grid, the allowed colors, score
 * thresholds, difficulty and tutorial settings. Size queries and resizing go to LayoutGrid, with a
 * null grid guarded. validBubbles is a flag array indexed by BubbleType value, and the constructor
 * seeds it with five colors.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Altitude;
using Torrobex.Game;

//============================================================================
// LayoutConfig - Scriptable object that represent the initial bubble layout
//============================================================================
[HelpURL("https://wiki.example/sgx/tech/how-to-use-well-editor")]
public class LayoutConfig : ScriptableObject
{
    public LevelType levelType;
    public bool useFirstLevelToast = false;
    public bool[] validBubbles;
    public LayoutGrid grid = new LayoutGrid(11, 5);
    public string bgConfigName = "BG_Blue";
    public int bubbleCount = 30;
    public BubbleType dropBubbleType = BubbleType.Ghost;
    public int dropBubbleCount = 1;
    public int[] scoreStar = new int[] { 1000, 2000, 3000 };
    [ResourcePath(typeof(Sprite))]
    public string tutorialSpritePath = null;
    public string tutorialLoc;
    public int popTopCountValue;
    [Range(0, 4)]
    public int diffRating = 3;
    [Tooltip("Reduce difficulty if player loss this number of times")]
    public int diffReduceLossCount = 3;
    [Tooltip("Reduce difficulty by this number")]
    public int diffReduceValue = 1;
    public float boxChanceOverride = -1;
    [Tooltip("Please use Google to convert hours to seconds :P")]
    public int waitSeconds = 0;
    public int lockCoinValue;
    public bool diffOverride = false;

    public LayoutConfig()
    {
        // Sized to the full BubbleType count so any type casts to an index; every type except the
        // five colors below starts false.
        validBubbles = new bool[Util.GetEnumCount<BubbleType>()];
        validBubbles[(int)BubbleType.Red] = true;
        validBubbles[(int)BubbleType.Blue] = true;
        validBubbles[(int)BubbleType.Green] = true;
        validBubbles[(int)BubbleType.Orange] = true;
        validBubbles[(int)BubbleType.Purple] = true;
    }

    public int Height { get { return grid != null ? grid.Height : 0; } }
    public int Width { get { return grid != null ? grid.Width : 0; } }

    public void Resize(int w, int h)
    {
        if (grid != null) grid.Resize(w, h);
    }

    public BGConfig GetBGConfig()
    {
        return BGConfig.GetConfig(bgConfigName);
    }

    public bool IsValidBubbleType(BubbleType type)
    {
        // A null table reports every type as invalid; otherwise the flag at the enum's integer
        // value decides.
        if (validBubbles == null) return false;
        return validBubbles[(int)type];
    }

    public BubbleType[] GetValidBubbles()
    {
        // Casts each true index back to BubbleType, so the result follows enum order.
        List<BubbleType> list = new List<BubbleType>();
        for (int i = 0; i < validBubbles.Length; i++)
        {
            if (validBubbles[i] == false) continue;
            list.Add((BubbleType)i);
        }
        return list.ToArray();
    }

    public void OnValidate()
    {
        // Unity calls this when inspector values change; LayoutGrid.OnValidate repairs the stored
        // size when the cell array length no longer matches width times height.
        grid.OnValidate();
    }
}
