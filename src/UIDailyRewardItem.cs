using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

public class UIDailyRewardItem : MonoBehaviour
{
    // The text Comp that shows which day of login this is, literally.
    [SerializeField]
    private Text textDay;
    
    // The text Comp that shows the count of the type at each login day.
    [SerializeField]
    private Text textCountUnlocked;
    
    // The text Comp that shows the count of the type at each login day.
    [SerializeField]
    private Text textCountLocked;
    
    // The image Comp that shows the icons per login day.
    [SerializeField]
    private Image imageIconUnlocked;

    // The image Comp that shows the icons per login day.
    [SerializeField]
    private Image imageIconLocked;
    
    // The animator that drives the state of this item layout.
    [SerializeField]
    private Animator animator;
    
    ////// Public methods /////////////////////

    /// <summary>
    /// Fill up the fields with given parameters.
    /// </summary>
    public void Fill(DailyLoginConfig.Reward reward, int day)
    {
        if (reward == null) {
            return;
        }
        
        string s = string.Empty;
        if (LocConfig.Instance != null) {
            s = LocConfig.Instance.dailyRewardDay;
        }
        // The localized day text takes the day number as its parameter.
        s = I2LocUtil.GetParam(s, day.ToString());
        
        // Fill up the fields.
        if (textDay != null) {
            textDay.text = s;
        }
        if (textCountUnlocked != null) {
            textCountUnlocked.text = reward.count.ToString();
        }
        if (textCountLocked != null) {
            textCountLocked.text = reward.count.ToString();
        }
        DailyLoginConfig config = DailyLoginConfig.Instance;
        if (config != null && config.icons != null) {
            // The icon list is indexed by the reward type's numeric value, so it must follow the
            // enum's order and cover every type.
            Sprite sprite = config.icons[(int)reward.type];
            if (imageIconUnlocked != null) {
                imageIconUnlocked.sprite = sprite;
            }
            if (imageIconLocked != null) {
                imageIconLocked.sprite = sprite;
            }
        }
    }
    
    public void SetLocked()
    {
        if (animator != null) {
            animator.SetTrigger("Locked");
        }
    }

    public void SetUnlocked()
    {
        if (animator != null) {
            animator.SetTrigger("Unlocked");
        }
    }

    public void SetCurrent()
    {
        if (animator != null) {
            // The current day plays the "Unlocking" trigger, which is separate from the
            // already-unlocked state.
            animator.SetTrigger("Unlocking");
        }
    }
}
