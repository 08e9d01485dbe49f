/*
 * Keeps one registered instance in a static field, set in Awake and cleared in OnDestroy. The
 * static effect methods play through that instance's effect source and do nothing while no
 * instance exists.
 */
using UnityEngine;

/// <summary>
/// The alarm-clock game's audio: one music source and one source for effects. Effects are loaded
/// by name from Resources/Sounds; a channel ("sound" or "music") switched off in PlayerPrefs stays
/// silent.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    public AudioSource musicSource;
    public AudioSource sfxSource;
    public AudioClip startMusic;
    public bool playMusicOnStart = true;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogWarning(GetType() + " already exists!");
            // Only this component is removed; the GameObject and the first instance stay, and the
            // return skips adding sources.
            Destroy(this);
            return;
        }
        // Sources left empty in the Inspector are added here, so PlayMusic and PlaySfx can use
        // both.
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }
        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears the field, so a destroyed duplicate leaves it in
        // place.
        if (instance == this)
        {
            instance = null;
        }
    }

    void Start()
    {
        if (playMusicOnStart && startMusic != null)
        {
            PlayMusic(startMusic, true);
        }
    }

    private static bool ChannelOn(string channel)
    {
        // A key never stored counts as on; any stored value other than 1 mutes the channel.
        return PlayerPrefs.GetInt(channel, 1) == 1;
    }

    public void PlayMusic(AudioClip clip, bool loop)
    {
        // Clip and loop are set even while music is off; only Play is skipped.
        musicSource.clip = clip;
        musicSource.loop = loop;
        if (ChannelOn("music"))
        {
            musicSource.Play();
        }
    }

    public void StopMusic()
    {
        musicSource.Stop();
    }

    public static void Click()
    {
        PlaySfx("click");
    }

    public static void PlaySfx(string name)
    {
        PlaySfx(name, 1f, "sound");
    }

    public static void PlaySfx(string name, float volume, string channel)
    {
        if (instance == null || !ChannelOn(channel))
        {
            return;
        }
        // Loaded on every call, e.g. Click loads "Sounds/click".
        AudioClip clip = Resources.Load<AudioClip>("Sounds/" + name);
        if (clip == null)
        {
            Debug.LogWarning("Sound not found: " + name);
            return;
        }
        instance.sfxSource.PlayOneShot(clip, volume);
    }
}
