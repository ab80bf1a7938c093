using UnityEngine;

public static class TransformExt
{
    /// <summary>
    /// Back to the parent's origin, unrotated, unscaled; used right after SetParent.
    /// </summary>
    public static void ResetLocal(this Transform t)
    {
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }
}
