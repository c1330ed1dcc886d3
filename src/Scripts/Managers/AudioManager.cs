/*
 * Plays one-shot, non-positional sound effects by type through a pool of AudioSource components on
 * the same GameObject. Awake publishes the component to the static Instance field, Start collects
 * and configures the sources, and Play hands the clip to the first idle source. If every source is
 * busy or no prototype matches the type, the request is dropped.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class AudioEffectPrototype
{
    public AudioEffectType audioEffectType;
    public AudioClip clip;
}

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioEffectPrototype[] effects;

    private AudioSource[] audio;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        audio = GetComponents<AudioSource>();
        if (audio == null || audio.Length == 0)
        {
            Debug.LogError("AudioManager has no Audiosource");
        }

        foreach (AudioSource source in audio)
        {
            source.loop = false;
            source.playOnAwake = false;
            // A spatialBlend of 0 plays the sounds as 2D, ignoring listener position.
            source.spatialBlend = 0.0f;
        }
    }

    public void Play(AudioEffectType type)
    {
        // Before Start has run, audio is null and Play does nothing.
        if (audio == null)return;
        // When several prototypes share a type, the first one in the array is used.
        AudioEffectPrototype proto = effects.Where(x => x.audioEffectType == type).FirstOrDefault();
        if (proto != null)
        {
            foreach(AudioSource source in audio){
                if (!source.isPlaying)
                {
                    source.clip = proto.clip;
                    source.Play();
                    break;
                }
            }
        }
    }
}
