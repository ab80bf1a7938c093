/*
 * Provides one component on a GameObject that survives scene loads, created the first time
 * Instance is read.
 */
using UnityEngine;

//============================================================================
// CRHolder - Persistent holder object, created on demand.
//============================================================================
public class CRHolder : MonoBehaviour
{
    private static CRHolder instance;
    public static CRHolder Instance
    {
        get
        {
            // Unity's overloaded null check is also true after the object is destroyed, so a
            // destroyed holder is recreated here.
            if (instance == null)
            {
                GameObject go = new GameObject("[CRHolder]");
                instance = go.AddComponent<CRHolder>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }
}
