using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

/// <summary>
/// Trail piece that shows its "off" sprite until the tracked level is reached.
/// </summary>
public class UIMapTrail : MonoBehaviour
{
    [SerializeField]
    Sprite spriteOff;

    [SerializeField]
    int activateOnLevel = 1;

    Image image;

    //-------------------------------------------------------------------------
    void Start()
    {
        image = GetComponent<Image>();

        // Grab the level that we want to check if we
        // have reached
        // If player is currently playing dungeon, then
        // we read the next dungeon level needed
        LevelProgress lp = PlayerData.levelProgress;
        // During a dungeon run the trail follows dungeon progress instead of the normal level
        // progress.
        if (PlayerData.IsDungeonActive)
        {
            lp = PlayerData.dungeonProgress;
        }

        // If is not unlocked, then swap sprite
        if (lp.Reached < activateOnLevel)
        {
            image.sprite = spriteOff;
        }
    }

    //-------------------------------------------------------------------------
    [ContextMenu("Convert")]
    public void Convert()
    {
        GameObject goOn = Util.Find(gameObject, "On");
        GameObject goOff = Util.Find(gameObject, "Off");

        Image imageOn = gameObject.AddComponent<Image>();

        Image comOn = goOn.GetComponent<Image>();
        Image comOff = goOff.GetComponent<Image>();

        imageOn.sprite = comOn.sprite;
        imageOn.type = comOn.type;

        spriteOff = comOff.sprite;

        DestroyImmediate(goOn);
        DestroyImmediate(goOff);
    }
}
