/*
 * Holds the shared effects and audio behind a singleton set in Awake. Other scripts reach the
 * crash and selection particles, the one-shot clips played at world positions, and the intro and
 * in-game music through it. PlayMusicInGame starts the game track quietly and a coroutine ramps it
 * up. Each clip method returns without playing when its clip is unassigned.
 */
using UnityEngine;
using System.Collections;

public class MiscRoar : MonoBehaviour
{
    public GameObject CrashEffect;
    public ParticleSystem SelectCarEffect;
    public ParticleSystem SelectCarEffect2;
    public AudioClip SoundHornShort1;
    public AudioClip SoundCrash1;
    public AudioClip SoundCarSkid;
    public AudioClip SoundTrafficLightBroken;
    public AudioSource MusicIntro;
    public AudioSource MusicInGame;

    static MiscRoar mInstance;
    public static MiscRoar Instance { get { return mInstance; } }

    void Awake()
    {
        mInstance = this;
    }

    void Start()
    {
    }

    public void PlayCrashEffect(Vector3 position)
    {
        CrashEffect.transform.position = position;
        CrashEffect.SetActive(true);
    }

    /// <summary>
    /// Stops the effect and recolors both systems by the click result: white and a fixed color on
    /// success, red for both on failure. It then reparents the effect to the tapped car, 5 units
    /// along the car's local up axis, so it follows that car, and plays it again.
    /// </summary>
    public void PlaySelectCarEffect(Transform parent, bool success)
    {
        SelectCarEffect.Stop();

        if (success)
        {
            SelectCarEffect.startColor = Color.white;
            SelectCarEffect2.startColor = new Color32(118, 209, 255, 204);
        }
        else
        {
            SelectCarEffect.startColor = Color.red;
            SelectCarEffect2.startColor = Color.red;
        }

        SelectCarEffect.transform.parent = parent;
        SelectCarEffect.transform.localPosition = new Vector3(0, 5, 0);

        SelectCarEffect.Play();
    }

    public void PlaySoundHorn(Vector3 position)
    {
        if (null != SoundHornShort1)
        {
            AudioSource.PlayClipAtPoint(SoundHornShort1, position);
        }
    }

    public void PlaySoundCrash(Vector3 position)
    {
        if (null != SoundCrash1)
        {
            AudioSource.PlayClipAtPoint(SoundCrash1, position);
        }
    }

    public void PlaySoundCarSkid(Vector3 position)
    {
        if (null != SoundCarSkid)
        {
            AudioSource.PlayClipAtPoint(SoundCarSkid, position);
        }
    }

    public void PlaySoundTrafficLightBroken()
    {
        if (null != SoundTrafficLightBroken)
        {
            // Played at the world origin because this call takes no position.
            AudioSource.PlayClipAtPoint(SoundTrafficLightBroken, Vector3.zero);
        }
    }

    public void StopMusicIntro()
    {
        if (null != MusicIntro)
        {
            MusicIntro.Stop();
        }
    }

    /// <summary>
    /// The isPlaying check keeps a restart from restarting the track and its fade-in.
    /// </summary>
    public void PlayMusicInGame()
    {
        if (null != MusicInGame && false == MusicInGame.isPlaying)
        {
            MusicInGame.volume = 0.1f;
            MusicInGame.Play();
            StartCoroutine(MusicIncreaseCoroutine());
        }
    }

    /// <summary>
    /// Volume climbs 0.4 per second from 0.1; once it reaches 0.9, after about 2 s, it is set to 1.
    /// </summary>
    IEnumerator MusicIncreaseCoroutine()
    {
        while (MusicInGame.volume < 0.9f)
        {
            MusicInGame.volume += 0.4f * Time.deltaTime;
            yield return null;
        }

        MusicInGame.volume = 1f;
    }
}
