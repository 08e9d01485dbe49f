/*
 * Plays the game's sound effects and voice-overs through AudioSources found on named child
 * objects. Play maps string keys to sources cached in Start, while voice-overs are children of
 * VoiceOver named sound_language, which DownloadedSoundsAssetbundle replaces from a loaded bundle.
 * The static PlaySound flag gates playback, and PlaySoundEvent tells listeners the key before a
 * sound plays. Awake sets the static Instance, and the static methods depend on it.
 */
using Syranex.Sdk.Utils;
using UnityEngine;
using UnityEngine.UI;

public class SyranexAudioManager : MonoBehaviour {

    [SerializeField]
    public GameObject SyranexAudioClip;

    public AudioSource commonSource;

    public static SyranexAudioManager Instance;
    public static bool IN_UI = true;


    private AudioSource _buttonClickSound;
    private AudioSource _answerRightSound;
    private AudioSource _answerWrongSound;
    private AudioSource _subquestionSound;
    private AudioSource _coinCollectSound;
    private AudioSource _highscoreWinSound;
    private AudioSource _commandClickSound;
    private AudioSource _matrixSound;
    private AudioSource _hittingWallSound;
    private AudioSource _loosingLifeSound;
    private AudioSource _deleteAllSound;
    private AudioSource _deleteOneSound;
    private AudioSource _tutorialButtonSound;
    private AudioSource _playButtonSound;
    private AudioSource _completeRevive;
    private AudioSource _completeShop;
    private AudioSource _completeUnlock;
    private AudioSource _generalError;
    private AudioSource _inputKeyboard;
    private AudioSource _inputMoveBar;

    public static bool PlayMusic = true;
    public static bool PlaySound = true;
    /// <summary>
    /// Set by PlayVoiceOverSound to show whether the last requested voice-over was found.
    /// </summary>
    public static bool SoundNotFound = false;

    private Transform _voiceOver;

    //Event
    public delegate void SyranexPlaySoundHandler(string sound);
    /// <summary>
    /// Raised with the requested key before any lookup, even when no source matches that key.
    /// </summary>
    public event SyranexPlaySoundHandler PlaySoundEvent;
    //Event

    private void Awake()
    {
        // Only the first instance becomes Instance and gets its VoiceOver lookup; later ones leave
        // the static untouched and are not destroyed.
        if (Instance == null)
        {
            Instance = this;
            _voiceOver = transform.Find("VoiceOver");
        }
    }

    private void Start()
    {
        // Each child must exist under exactly this name, or Find returns null and Start throws.
        // Play called before Start finds these fields still null.
        _buttonClickSound = transform.Find("ButtonClick").GetComponent<AudioSource>();
        _answerRightSound = transform.Find("AnswerRight").GetComponent<AudioSource>();
        _answerWrongSound = transform.Find("AnswerWrong").GetComponent<AudioSource>();
        _subquestionSound = transform.Find("Subquestion").GetComponent<AudioSource>();
        _coinCollectSound = transform.Find("CoinCollect").GetComponent<AudioSource>();
        _highscoreWinSound = transform.Find("HighscoreWin").GetComponent<AudioSource>();
        _commandClickSound = transform.Find("CommandClick").GetComponent<AudioSource>();
        _matrixSound = transform.Find("Matrix").GetComponent<AudioSource>();
        _hittingWallSound = transform.Find("HittingWall").GetComponent<AudioSource>();
        _loosingLifeSound = transform.Find("LoosingLife").GetComponent<AudioSource>();
        _deleteAllSound = transform.Find("RefreshButton").GetComponent<AudioSource>();
        _deleteOneSound = transform.Find("DeleteButton").GetComponent<AudioSource>();
        _tutorialButtonSound = transform.Find("TutorialButton").GetComponent<AudioSource>();
        _playButtonSound = transform.Find("PlayButton").GetComponent<AudioSource>();

        _completeRevive = transform.Find("CompleteRevive").GetComponent<AudioSource>();
        _completeShop = transform.Find("CompleteShop").GetComponent<AudioSource>();
        _completeUnlock = transform.Find("CompleteUnlock").GetComponent<AudioSource>();
        _generalError = transform.Find("GeneralError").GetComponent<AudioSource>();
        _inputKeyboard = transform.Find("InputKeyboard").GetComponent<AudioSource>();
        _inputMoveBar = transform.Find("InputMoveBar").GetComponent<AudioSource>();
    }

    public void Play(string sound)
    {
        if (!PlaySound)
        {
            return;
        }

        if (PlaySoundEvent != null)
        {
            PlaySoundEvent(sound);
        }

        // Keys are case-sensitive, and an unknown key plays nothing. Some keys differ from their
        // child names, such as "refreshbutton" for RefreshButton and "compulsory" for
        // CompleteUnlock.
        switch (sound)
        {
            case "buttonclick":
                _buttonClickSound.Play();
                break;
            case "answer_right":
                _answerRightSound.Play();
                break;
            case "answer_wrong":
                _answerWrongSound.Play();
                break;
            case "subquestion":
                _subquestionSound.Play();
                break;
            case "coin_collect":
                _coinCollectSound.Play();
                break;
            case "highscore_win":
                _highscoreWinSound.Play();
                break;
            case "commandclick":
                _commandClickSound.Play();
                break;
            case "matrix":
                _matrixSound.Play();
                break;
            case "hittingwall":
                _hittingWallSound.Play();
                break;
            case "loosinglife":
                _loosingLifeSound.Play();
                break;
            case "refreshbutton":
                _deleteAllSound.Play();
                break;
            case "deletebutton":
                _deleteOneSound.Play();
                break;
            case "tutorialbutton":
                _tutorialButtonSound.Play();
                break;
            case "playbutton":
                _playButtonSound.Play();
                break;
            case "revive":
                _completeRevive.Play();
                break;
            case "shop":
                _completeShop.Play();
                break;
            case "compulsory":
                _completeUnlock.Play();
                break;
            case "generalError":
                _generalError.Play();
                break;
            case "textbox":
                _inputKeyboard.Play();
                break;
            case "bar":
                _inputMoveBar.Play();
                break;
        }
    }

    public void StopMatrix()
    {
        _matrixSound.Stop();
    }

    public void PlayOneTime(AudioClip clip)
    {
        // While commonSource is busy, new clips are dropped, not queued.
        if (!commonSource.isPlaying)
        {
            commonSource.PlayOneShot(clip);
        }
    }


    public void PlayVoiceOverSound(string sound)
    {
        if (!PlaySound)
        {
            return;
        }

        if (PlaySoundEvent != null)
        {
            PlaySoundEvent(sound);
        }

        // Looks up the child named key plus "_" plus the language code; for example, "intro" in
        // Swedish becomes "intro_sv".
        Transform foundSound = _voiceOver.Find(sound + "_" + GetLanguage());

        if (foundSound != null)
        {
            SoundNotFound = false;
            foundSound.GetComponent<AudioSource>().Play();
        }
        else
        {
            SoundNotFound = true;
            Debug.LogWarning("failed to find voice audio: " + sound);
        }
    }

    /// <summary>
    /// The voice-over is stopped even when sound is off; only the event depends on PlaySound.
    /// </summary>
    public void StopVoiceOverSound(string sound)
    {
        // Stopping also raises PlaySoundEvent with the same name while sound is on; the voice-over
        // is stopped even after sound was switched off.
        if (PlaySound && PlaySoundEvent != null)
        {
            PlaySoundEvent(sound);
        }

        Transform foundSound = _voiceOver.Find(sound + "_" + GetLanguage());

        if (foundSound != null)
        {
            foundSound.GetComponent<AudioSource>().Stop();
        }
        else
        {
            Debug.LogWarning("failed to find voice audio: " + sound);
        }
    }


    /// <summary>
    /// Maps the localisation language name to the suffix used in voice-over names, and any
    /// unmatched language falls back to "en".
    /// </summary>
    private static string GetLanguage()
    {
        switch (SyranexLocalisation.Instance.GetLanguage())
        {
            case "Swedish":
                return "sv";
            case "Norwegian":
                return "no";
            case "Danish":
                return "da";
            default:
                return "en";
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the old children are still counted while
    /// this loop runs and new ones are added after it.
    /// </summary>
    public static void DownloadedSoundsAssetbundle(AssetBundleRequest request)
    {
        
        //Clear old voices
        for (int i = 0; i < Instance._voiceOver.childCount; i++)
        {
            Destroy(Instance._voiceOver.GetChild(i).gameObject);
        }

        Object[] objs = request.allAssets;
        foreach (Object s in objs)
        {
            // Assets that are not AudioClips are skipped. Each new child takes its clip's name, so
            // clip names must follow the sound_language pattern for PlayVoiceOverSound to find
            // them.
            AudioClip audio = s as AudioClip;
            if (audio != null)
            {
                GameObject soundObj = Instantiate(Instance.SyranexAudioClip, Instance._voiceOver);
                soundObj.GetComponent<AudioSource>().clip = audio;
                soundObj.name = audio.name;
            }
        }
    }

    /// <summary>
    /// Call this method to get the audio-source to your syranex video.
    /// </summary>
    /// <returns></returns>
    public AudioSource GetVideoAudio()
    {
        // Returns null when no VideoAudio child exists yet; SyranexAssetBundle moves that object
        // here during its setup.
        AudioSource audio = null;
        if (transform.Find("VideoAudio") != null)
        {
            audio = transform.Find("VideoAudio").GetComponent<AudioSource>();
            // Looping is set to whether this component is enabled.
            audio.loop = enabled;
        }

        return audio;
    }
}
