/*
 * Plays one music track at a time on this object's AudioSource and persists across scene loads as
 * the static Instance. Play starts ChangeTrack, which fades the current clip out, picks the clip
 * for the track and plays it with an optional fade-in. _WaitForTrackEnd watches tracks other than
 * the hub music and switches back to the hub music when they finish. Stop fades out and clears the
 * clip, and the music volume event sets the mixer's MusicVol parameter.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioListener))]
public class MusicMixer : EventReceiverBehaviour
{
    public AudioMixer mixer;
    public AudioClip themeMusic;
    public AudioClip hubMusic;
    public AudioClip victoryMusic;
    public AudioClip defeatMusic;

    AudioSource audio;
    AudioClip _music;
    MusicTrack _track;

    /// <summary>
    /// _Stop sets this flag and starting a track clears it; _WaitForTrackEnd polls it to leave its
    /// loop.
    /// </summary>
    bool _stopped;

    public static MusicMixer Instance;

    void Start()
    {
        _track = MusicTrack.None;
        _music = null;

        DontDestroyOnLoad(gameObject);
        MusicMixer.Instance = this;

        audio = GetComponent<AudioSource>();

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnMusicVolumeChanged, this);
    }

    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public override void OnMusicVolumeChanged(float vol)
    {
        mixer.SetFloat("MusicVol", vol);
    }

    public void Play(MusicTrack track, bool fadeIn = false)
    {
        // Requesting the track already recorded does nothing. _track only changes after the
        // fade-out, so until then it still holds the previous track.
        if (track != _track)
        {
            StartCoroutine(ChangeTrack(track, fadeIn));
        }
    }

    public void Stop()
    {
        if (!audio.isPlaying)
            return;

        if (_track != MusicTrack.None)
        {
            StartCoroutine(_Stop());
        }
    }

    IEnumerator ChangeTrack(MusicTrack track, bool fadeIn)
    {
        
        float vol = 1f;
        // Fades in 20 steps of 0.05 volume every 0.05 seconds, about one second in total: 1.0,
        // 0.95, down to 0.05.
        float deltaVol = vol / 20f;

        if (audio.isPlaying && _music != null)
        {
            for (int i = 0; i < 20; ++i)
            {
                audio.volume = vol;
                vol -= deltaVol;

                yield return new WaitForSeconds(0.05f);
            }
        }

        switch (track)
        {
            case MusicTrack.Default:
                _music = hubMusic;
                break;
            case MusicTrack.Theme:
                _music = themeMusic;
                break;
            case MusicTrack.Victory:
                _music = victoryMusic;
                break;
            case MusicTrack.Defeat:
                _music = defeatMusic;
                break;
            case MusicTrack.None:
                _music = null;
                break;
            default:
                Debug.LogError("No music defined for : " + track.ToString());
                break;
        }

        audio.Stop();
        _track = track;
        audio.clip = _music;
        if (_music != null)
        {
            // Only the hub music loops; the other tracks play once and are then watched for their
            // end.
            audio.loop = _track == MusicTrack.Default ? true : false;

            // Nothing plays while the configured music volume is -70 or below. The clip is
            // assigned, but the source stays stopped.
            if (Manager<GlobalData>.Instance.Config.MusicVol > -70f)
            {
                _stopped = false;
                audio.Play();

                if (_music != null)
                {
                    if (fadeIn)
                    {
                        vol = 0f;
                        for (int i = 0; i < 20; ++i)
                        {
                            audio.volume = vol;
                            vol += deltaVol;

                            yield return new WaitForSeconds(0.05f);
                        }
                    }
                    else
                    {
                        audio.volume = 1f;
                    }
                }

                if (track != MusicTrack.Default)
                {
                    StartCoroutine(_WaitForTrackEnd());
                }
            }
        }
    }

    IEnumerator _WaitForTrackEnd()
    {
        while (!_stopped)
        {
            yield return new WaitForSeconds(0.25f);

            // Once a non-looping track finishes, the hub music takes over without fading in.
            if (!audio.isPlaying)
            {
                StartCoroutine(ChangeTrack(MusicTrack.Default, false));
                break;
            }
        }

        Debug.Log("End _WaitForTrackEnd");
    }

    IEnumerator _Stop()
    {
        // Set first so a running _WaitForTrackEnd leaves its loop at its next check.
        _stopped = true;

        if (_music != null)
        {
            float vol = 1f;
            float dV = vol / 20f;
            for (int i = 0; i < 20; ++i)
            {
                audio.volume = vol;
                vol -= dV;

                yield return new WaitForSeconds(0.05f);
            }
        }

        audio.Stop();
        audio.clip = null;
        _track = MusicTrack.None;
        _music = null;
    }
}
