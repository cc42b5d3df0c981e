/*
 * Plays music, the plane loop and one-shot sound effects. It is a persistent singleton: a later
 * copy destroys itself in Awake. Effects use sources from an AudioSourcePoolerScript, which is
 * initialised 0.1 s after Start. The last source used is kept as previousAS, so ReplaySound can
 * restart a clip on that same source.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public AudioSourcePoolerScript audioSourcePooler;

    public AudioSource musicAS;

    public AudioClip menuClip;
    public AudioClip gameClip;

    public AudioSource planeAS;

    private AudioSource previousAS;

    public AudioClip eggCollected;
    public AudioClip goldenEggCollected;
    public AudioClip killEnenmy;
    public AudioClip levelFinished;
    public AudioClip youDied;
    public AudioClip babyCollected;
    public AudioClip babyLost;
    public AudioClip timerPopup;
    public AudioClip click;
    public AudioClip purchase;
    public AudioClip shieldCollected;
    public AudioClip turboCollected;

    internal bool musicOn = true;
    internal bool soundOn = true;


    internal static AudioManager Instance { get; set; }

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        StartCoroutine(InitAudioPooler());
    }


    internal void PlayMusic(bool play)
    {
        if (play)
        {
            musicAS.Play();
        }
        else
        {
            musicAS.Stop();
        }
    }

    /// <summary>
    /// Switches to the menu clip only when music is already playing or no clip is set yet, so music
    /// that has been stopped stays silent.
    /// </summary>
    internal void PlayMenuMusic()
    {
        if (musicAS.isPlaying || musicAS.clip == null)
        {
            musicAS.clip = menuClip;
            musicAS.Play();
        }
    }

    /// <summary>
    /// Changes to the game clip only when music is playing; stopped music stays stopped.
    /// </summary>
    internal void PlayGameMusic()
    {
        if (musicAS.isPlaying)
        {
            musicAS.clip = gameClip;
            musicAS.Play();
        }
    }

    /// <summary>
    /// With sound off, the call does nothing at all, so a plane sound that is already playing is
    /// not stopped either.
    /// </summary>
    internal void PlayPlaneSound(bool play = false, AudioClip ac = null)
    {
        if (soundOn)
        {
            if (play)
            {
                planeAS.clip = ac;

                planeAS.Play();
            }
            else
            {
                planeAS.Stop();
            }
        }
    }

    /// <summary>
    /// previousAS is null until this runs, so ReplaySound called in the first 0.1 s plays nothing
    /// and returns null.
    /// </summary>
    System.Collections.IEnumerator InitAudioPooler()
    {
        yield return new WaitForSeconds(0.1f);

        audioSourcePooler.Init();

        previousAS = audioSourcePooler.GetFreeAudioSource();
    }

    internal AudioSource ReplaySound(AudioClip ac)
    {
        return PlaySound(ac, 1, true);
    }

    /// <summary>
    /// Returns null when the clip is null or sound is off. previousAS is overwritten even when no
    /// source was found, so the next ReplaySound can also get null.
    /// </summary>
    internal AudioSource PlaySound(AudioClip ac, float pitch = 1, bool usePreviousSource = false)
    {
        if (ac == null || !soundOn)
            return null;

        AudioSource targetAS = null;

        if (usePreviousSource)
        {
            targetAS = previousAS;
        }
        else
        {
            targetAS = audioSourcePooler.GetFreeAudioSource();
        }

        if (targetAS != null)
        {
            targetAS.clip = ac;
            targetAS.pitch = pitch;
            targetAS.Play();
        }
        
        previousAS = targetAS;
        return targetAS;
    }

    /// <summary>
    /// Expects a non-empty array; Random.Range with an int upper bound excludes that bound, so each
    /// index is possible.
    /// </summary>
    private AudioClip GetRandomFromArray(AudioClip[] array)
    {
        return array[Random.Range(0, array.Length)];
    }

    internal void PlayClickSound()
    {
        PlaySound(click);
    }
}
