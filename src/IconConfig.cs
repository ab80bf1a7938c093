/*
 * Holds the sprites for currencies, lives and boosts in a ScriptableObject asset, loaded once from
 * a Resources folder and cached in a static field. GetIcon maps an item id to its sprite through
 * Util.StringCompare checks in a fixed order and returns null for any id not listed.
 */
using UnityEngine;
using Torrobex.Game;

/// <summary>
/// Adds an editor menu entry for creating the asset. Instance loads it by the name IconConfig, so
/// the asset must use that name under a Resources folder.
/// </summary>
[CreateAssetMenu(fileName = "Assets/Resources/IconConfig", menuName = "SGX Config/IconConfig")]
public class IconConfig : ScriptableObject
{
    public Sprite iconLife;
    public Sprite iconGem;
    public Sprite iconCoin;

    public Sprite iconBoostFire;
    public Sprite iconBoostRainbow;
    public Sprite iconBoostBomb;
    public Sprite iconBoostNeutral;
    public Sprite iconBoostLine;
    public Sprite iconBoostMoves;
    public Sprite iconBoostShooter;

    private static IconConfig instance = null;
    public static IconConfig Instance
    {
        get
        {
            // If the load finds nothing, instance stays null and the load runs again on the next
            // access.
            if (instance == null)
                instance = Resources.Load<IconConfig>("IconConfig");
            return instance;
        }
    }

    public Sprite GetIcon(string id)
    {
        if (Util.StringCompare(id, "GEM", false) == 0)
            return iconGem;
        if (Util.StringCompare(id, "COIN", false) == 0)
            return iconCoin;
        if (Util.StringCompare(id, "LIFE", false) == 0)
            return iconLife;
        if (Util.StringCompare(id, "BST_FIRE", false) == 0)
            return iconBoostFire;
        if (Util.StringCompare(id, "BST_RAINBOW", false) == 0)
            return iconBoostRainbow;
        if (Util.StringCompare(id, "BST_BOMB", false) == 0)
            return iconBoostBomb;
        if (Util.StringCompare(id, "BST_LINE", false) == 0)
            return iconBoostLine;
        if (Util.StringCompare(id, "BST_MOVES", false) == 0)
            return iconBoostMoves;
        if (Util.StringCompare(id, "BST_SHOOTER", false) == 0)
            return iconBoostShooter;
        if (Util.StringCompare(id, "BST_NEUTRAL", false) == 0)
            return iconBoostNeutral;

        // Unknown ids return null, so callers get no sprite rather than a default.
        return null;
    }
}
