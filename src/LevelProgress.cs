/*
 * Stores the player's progress: one packed int per level, a parallel high-score list and the
 * current level. Getters and setters pad both lists with zeros up to the requested index, so any
 * non-negative level can be read or written without sizing the lists first. Each write that
 * changes state raises OnChanged. Load, LoadLegacy, ToDictionary and the ToList methods move the
 * data to and from save dictionaries.
 */
using Torrobex.Game;
using System;
using System.Collections;
using System.Collections.Generic;

public class LevelProgress
{
    /// <summary>
    /// Held as a SecureInt and exposed as an int through Current by explicit casts.
    /// </summary>
    private SecureInt current = new SecureInt(0);
    /// <summary>
    /// Each entry packs one level: bits 0 to 2 hold the star count, bit 3 the played flag and bit 4
    /// the unlock flag.
    /// </summary>
    private List<int> progress = new List<int>();
    private List<SecureInt> highScores = new List<SecureInt>();
    private Dictionary<string, object> outDict = new Dictionary<string, object>();

    public event Action OnChanged;

    private const int LEVEL_STAR_MASK = 0x00000007;
    private const int LEVEL_PLAYED_MASK = 0x00000008;
    private const int LEVEL_UNLOCK_MASK = 0x00000010;

    public int Current
    {
        get { return (int)current; }
        set
        {
            current = (SecureInt)value;
            if (OnChanged != null) OnChanged();
        }
    }

    /// <summary>
    /// Returns one more than the highest index with at least one star, so gaps do not lower it.
    /// Stars on levels 0, 1 and 4 give 5; no stars at all give 1.
    /// </summary>
    public int Reached
    {
        get
        {
            int reached = 0;
            for (int i = 0; i < progress.Count; i++)
            {
                if (GetStar(i) > 0)
                    reached = i;
            }
            return reached + 1;
        }
    }

    public void Clear()
    {
        progress.Clear();
        highScores.Clear();
        // Assigning through the property raises OnChanged once, after both lists are emptied.
        Current = 0;
    }

	public void Load(IDictionary dict)
	{
		if (dict == null)
			return;
		
		IList progressList = null;
		IList highScoreList = null;
        
        // Values are unboxed directly, so current and each list element must be boxed ints. A
        // missing key leaves that part of the existing data unchanged.
        if (dict.Contains("current"))
            Current = (int)dict["current"];
        if (dict.Contains("progress"))
			progressList = (IList)dict["progress"];
        if (dict.Contains("highScores"))
			highScoreList = (IList)dict["highScores"];
        
        if (progressList != null)
        {
            progress.Clear();
            foreach (int i in progressList)
            {
                progress.Add(i);
            }
        }
        
        if (highScoreList != null)
        {
            highScores.Clear();
			foreach (int i in highScoreList)
			{
                highScores.Add(new SecureInt(i));
			}
        }
    }

	/// <summary>
	/// A null srcLvl or srcHS leaves that list untouched, because Load replaces a list only when
	/// its value is a non-null IList.
	/// </summary>
	public void LoadLegacy(IList srcLvl, IList srcHS, int levelCurrent)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("progress", srcLvl);
		dict.Add("highScores", srcHS);
		dict.Add("current", levelCurrent);
		
		Load(dict);
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller alter progress directly.
    /// </summary>
    public IList ToListLvl()
    {
        return progress;
    }

    public IList ToListHS()
    {
        List<int> list = new List<int>();

        for (int i = 0; i < highScores.Count; i++)
            list.Add(highScores[i].Get());

        return list;
    }

    /// <summary>
    /// The same outDict is returned each time and holds the live progress list; high scores are
    /// copied into a new int list.
    /// </summary>
    public IDictionary ToDictionary()
    {
        outDict["progress"] = progress;
        outDict["highScores"] = ToListHS();
        outDict["current"] = Current;
        
        return outDict;
    }

    #region Getter Setter

    /// <summary>
    /// Stars can only go up. With 2 stored, SetStar(level, 1) does nothing and SetStar(level, 3)
    /// writes 3.
    /// </summary>
    public void SetStar(int level, int stars)
    {
        int star = GetStar(level);
        if (star >= stars)
            return;
        SetInt(level, LEVEL_STAR_MASK, 0, stars);
    }

    public int GetStar(int level)
    {
        int mask = GetMask(level);
        return mask & LEVEL_STAR_MASK;
    }

    public void SetPlayed(int level, bool isPlayed)
    {
        SetBool(level, LEVEL_PLAYED_MASK, isPlayed);
    }

    /// <summary>
    /// Marks levels 0 to levels-1 as played with 3 stars and raises OnChanged twice per level.
    /// </summary>
    public void SetAllPlayed(int levels)
    {
        for (int i = 0; i < levels; i++)
        {
            SetBool(i, LEVEL_PLAYED_MASK, true);
            SetInt(i, LEVEL_STAR_MASK, 0, 3);
        }
    }

    public bool GetPlayed(int level)
    {
        int mask = GetMask(level);
        return (mask & LEVEL_PLAYED_MASK) != 0;
    }

    [Obsolete("This is no longer used anywhere")]
    public void SetUnlocked(int level, bool isUnlocked)
    {
        SetBool(level, LEVEL_UNLOCK_MASK, isUnlocked);
    }

    [Obsolete("This is no longer used anywhere")]
    public bool GetUnlocked(int level)
    {
        int mask = GetMask(level);
        return (mask & LEVEL_UNLOCK_MASK) != 0;
    }

    /// <summary>
    /// GetHighScore pads the list first, so the index is valid here. OnChanged fires only when the
    /// score improves.
    /// </summary>
    public void SetHighScore(int level, int score)
    {
        int h = GetHighScore(level);
        if (h < score)
        {
            highScores[level] = new SecureInt(score);
            if (OnChanged != null) OnChanged();
        }
    }

    /// <summary>
    /// Reading pads the list with zero scores up to level, so a read can grow it without raising
    /// OnChanged.
    /// </summary>
    public int GetHighScore(int level)
    {
        if (highScores == null)
            return 0;

        while (level >= highScores.Count)
        {
            highScores.Add(new SecureInt(0));
        }

        return highScores[level].Get();
    }

    /// <summary>
    /// Count the star count for level min..max inclusive
    /// </summary>
    /// <param name="min">Min.</param>
    /// <param name="max">Max.</param>
    public int CountStars(int min, int max)
    {
        int count = 0;
        // An empty range, with min greater than max, returns 0. Each GetStar call also pads
        // progress.
        for (int i = min; i <= max; i++)
        {
            count += GetStar(i);
        }
        return count;
    }

    #endregion Getter Setter

    /// <summary>
    /// Pads with zeros so unplayed levels read as 0. A negative level makes the index access throw.
    /// </summary>
    private int GetMask(int level)
    {
        if (progress == null)
            return 0;

        while (level >= progress.Count)
        {
            progress.Add(0);
        }

        return progress[level];
    }

    private void SetInt(int level, int mask, int shift, int val)
    {
        while (level >= progress.Count)
        {
            progress.Add(0);
        }
        // Example: stored 0b1011 (played, 3 stars) with the star mask, shift 0 and val 2 clears
        // bits 0 to 2 to give 0b1000, then ORs in 2 for 0b1010. A val of 9 is cut by the mask to
        // 1.
        val = (val << shift) & mask;
        int iml = progress[level] & ~mask;
        iml |= val;
        progress[level] = iml;

        if (OnChanged != null) OnChanged();
    }

    private void SetBool(int level, int mask, bool isTrue)
    {
        while (level >= progress.Count)
        {
            progress.Add(0);
        }

        int iml = progress[level];
        if (isTrue)
            iml |= mask;// set the bit to 1
        else
            iml &= ~mask;// set the bit to 0

        progress[level] = iml;

        if (OnChanged != null) OnChanged();
    }
}
