/*
 * Holds effect prefabs and an audio clip in an asset that Instance loads from Resources and
 * caches; BubbleSFX pairs a bubble sound event with its clip.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "Assets/Data/EffectsConfig", menuName = "SGX Config/EffectsConfig")]
public class EffectsConfig : ScriptableObject
{
    private static EffectsConfig instance;

    public GameObject               bombClearFX;
    public GameObject               bombCClearFX;
    public GameObject               bubbleScoreFX;
    public AudioClip                iapIncGem;

    public static EffectsConfig Instance
    {
        get
        {
            if (instance == null)
            {
                // Resources.Load requires the asset named EffectsConfig to sit under a Resources
                // folder.
                instance = Resources.Load<EffectsConfig>("EffectsConfig");
            }
            return instance;
        }
    }
}

[Serializable]
public class BubbleSFX
{
    public BubbleSFXEvent eventType;
    public AudioClip clip;
}
