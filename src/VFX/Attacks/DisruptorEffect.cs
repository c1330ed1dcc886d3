/*
 * When enabled, makes the effect visible, plays a random clip from DisruptorSounds if any are set,
 * and grows the object's scale every frame for DisruptorEffectDuration seconds before hiding it
 * again. Disruptor reads DisruptorEffectDuration to decide when to disable the spawned effect.
 */
using UnityEngine;
using System.Collections;

public class DisruptorEffect : MonoBehaviour
{
    public AudioClip[] DisruptorSounds;
    public float DisruptorEffectDuration = 1.25f;
    /// <summary>
    /// A separate local value, used only to set the growth speed.
    /// </summary>
    private float DisruptionRange = 50.0f;

    void OnEnable()
    {
        Debug.Log("DisruptorEffect enabled!");
        StartCoroutine(_Disrupt());
    }

    IEnumerator _Disrupt()
    {
        EffectSettings settings = gameObject.GetComponent<EffectSettings>();
        settings.IsVisible = true;

        if (DisruptorSounds != null && DisruptorSounds.Length > 0)
        {
            AudioSource audio = GetComponent<AudioSource>();
            audio.clip = DisruptorSounds[UnityEngine.Random.Range(0, DisruptorSounds.Length)];
            audio.Play();
        }

        // expand out to the disrupt range
        float scale = 1.0f;
        float time = 0.0f;
        do
        {
            transform.localScale = new Vector3(scale, scale, scale);
            // The scale is applied before the first wait, so the first frame shows scale 1.
            yield return new WaitForEndOfFrame();
            // Growth is 2 × range / duration per second. With the defaults that is 80 per second,
            // so the scale reaches about 1 + 2 × 50 = 101 by the end.
            scale += DisruptionRange / DisruptorEffectDuration * Time.deltaTime * 2.0f;
            time += Time.deltaTime;
        } while(time < DisruptorEffectDuration);

        settings.IsVisible = false;
    }
}
