/*
 * Sets an Image's fill either at once or through a coroutine that lerps from the current fill to
 * the target over tweenTime seconds. Both SetProgress overloads stop any running tween first, so
 * an older tween cannot overwrite a newer value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Torrobex.Game {
/// <summary>
/// A filled bar from 0 to 1 with an optional text over it. Values outside the range are clamped.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
    [SerializeField] private Image fill;
    [SerializeField] private Text overlayText;
    [SerializeField] private float tweenTime = 0.5f;

    public void SetProgress(float fraction)
    {
        StopAllCoroutines();
        fill.fillAmount = Mathf.Clamp01(fraction);
    }

    public void SetProgress(int current, int max, bool tween)
    {
        // Example: 3 of 4 gives 0.75. A max of 0 or less gives 0 instead of dividing by zero.
        float fraction = max > 0 ? (float)current / max : 0f;
        if (!tween)
        {
            SetProgress(fraction);
            return;
        }
        StopAllCoroutines();
        StartCoroutine(TweenCR(Mathf.Clamp01(fraction)));
    }

    public void SetOverlayText(string text)
    {
        overlayText.text = text;
    }

    private IEnumerator TweenCR(float target)
    {
        float start = fill.fillAmount;
        float t = 0f;
        while (t < tweenTime)
        {
            t += Time.deltaTime;
            fill.fillAmount = Mathf.Lerp(start, target, t / tweenTime);
            yield return null;
        }
        // With a tweenTime of 0 or less the loop never runs, and this line snaps straight to the
        // target.
        fill.fillAmount = target;
    }
}
}
