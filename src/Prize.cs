/*
 * Describes a reward as a type plus a count. TypeID turns the type into a string key, and
 * [Serializable] lets Unity store a Prize inside assets and inspector fields.
 */
using System;

public enum PrizeType
{
    Gem,
    Life,
    BubbleComet,
    BubbleBomb,
    BubbleRainbow,
}

[Serializable]
public class Prize
{
    public PrizeType Type;
    public int Count;

    /// <summary>
    /// Inventory and icon id of the type.
    /// </summary>
    public string TypeID
    {
        get
        {
            switch (Type)
            {
                case PrizeType.Gem: return "GEM";
                case PrizeType.Life: return "LIFE";
                case PrizeType.BubbleComet: return "BST_FIRE";
                case PrizeType.BubbleBomb: return "BST_BOMB";
                case PrizeType.BubbleRainbow: return "BST_RAINBOW";
                // A type without a case here yields an empty id.
                default: return string.Empty;
            }
        }
    }
}
