/*
 * Fills one prize slot with an icon, a count written as plain digits and a dash that is shown or
 * hidden, leaving any unassigned field untouched.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One prize icon with its count.
/// </summary>
public class UIPrizeItem : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private Text textCount;
    [SerializeField] private GameObject dash;

    public void Fill(Sprite sprite, int count, bool hasDash)
    {
        if (icon != null)
            icon.sprite = sprite;
        if (textCount != null)
            textCount.text = count.ToString();
        if (dash != null)
            dash.SetActive(hasDash);
    }
}
