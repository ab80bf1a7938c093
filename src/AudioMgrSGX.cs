using UnityEngine;
using System;

/// <summary>
/// A sound with its own volume and pitch.
/// </summary>
[Serializable]
public class InfoClip
{
    public AudioClip clip;
    public float volume = 1f;
    public float pitch = 1f;
}

/// <summary>
/// Background music: an intro played once, then the loop.
/// </summary>
[Serializable]
public class BGMParts
{
    public AudioClip intro;
    public AudioClip loop;
}

/// <summary>
/// Music, one-shot sounds and stings. Music and sound on/off are kept in PlayerPrefs "BGM" and
/// "SFX" (1 = on, the default).
/// </summary>
public class AudioMgrSGX : MonoBehaviour
{
    private static AudioMgrSGX instance;
    public static AudioMgrSGX Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("[AudioMgrSGX]");
                instance = go.AddComponent<AudioMgrSGX>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    private AudioSource bgmSource;
    private AudioSource sfxSource;
    private AudioSource stingSource;
    private BGMParts bgm;
    private bool bgmLoop;

    private void Awake()
    {
        instance = this;
        bgmSource = gameObject.AddComponent<AudioSource>();
        sfxSource = gameObject.AddComponent<AudioSource>();
        stingSource = gameObject.AddComponent<AudioSource>();
        OnLevelWasLoaded(0);
    }

    // Read again on each scene load: the data reset turns both back on, then restarts.
    private void OnLevelWasLoaded(int level)
    {
        bgmSource.mute = PlayerPrefs.GetInt("BGM", 1) == 0;
        sfxSource.mute = stingSource.mute = PlayerPrefs.GetInt("SFX", 1) == 0;
    }

    public void PlaySFX(AudioClip clip)
    {
        PlaySFX(clip, 1f, 1f);
    }

    public void PlaySFX(InfoClip clip, float volume = 1f)
    {
        if (clip == null)
            return;
        PlaySFX(clip.clip, clip.volume * volume, clip.pitch);
    }

    /// <summary>
    /// Pitch is not applied: the engine stand-in's AudioSource has none.
    /// </summary>
    public void PlaySFX(AudioClip clip, float volume, float pitch)
    {
        if (clip == null)
            return;
        sfxSource.clip = clip;
        sfxSource.volume = volume;
        sfxSource.Play();
    }

    public void PlaySting(AudioClip clip)
    {
        if (clip == null)
            return;
        stingSource.clip = clip;
        stingSource.Play();
    }

    /// <summary>
    /// The same parts already playing are left alone; otherwise the intro starts, followed by the
    /// loop (repeating when loop is set).
    /// </summary>
    public void SetBGMusic(BGMParts parts, bool loop)
    {
        if (parts == bgm)
            return;
        bgm = parts;
        bgmLoop = loop;
        bgmSource.Stop();
        if (parts == null)
            return;
        bool hasIntro = parts.intro != null;
        bgmSource.clip = hasIntro ? parts.intro : parts.loop;
        bgmSource.loop = !hasIntro && loop;
        bgmSource.Play();
    }

    private void Update()
    {
        // Intro over: go on with the loop part.
        if (bgm != null && bgmSource.clip == bgm.intro && bgm.intro != null && !bgmSource.isPlaying)
        {
            bgmSource.clip = bgm.loop;
            bgmSource.loop = bgmLoop;
            if (bgm.loop != null)
                bgmSource.Play();
        }
    }

    public void SetBGMusicActive(bool active)
    {
        PlayerPrefs.SetInt("BGM", active ? 1 : 0);
        bgmSource.mute = !active;
    }

    public void SetSFXActive(bool active)
    {
        PlayerPrefs.SetInt("SFX", active ? 1 : 0);
        sfxSource.mute = stingSource.mute = !active;
    }
}
