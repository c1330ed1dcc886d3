/*
 * Panel that shows the opening text. Setting Text types it out one character every 0.1 s after a
 * half-second delay. FadeOut lowers the panel alpha over about two seconds, then hides the panel,
 * and Fading is true while that runs. Update also counts textTime down and fades the label once
 * less than a second is left.
 */
using UnityEngine;
using System.Collections;

public class OpeningCinematicUI : MonoBehaviour
{
    public UIPanel panel;
    public UILabel textLabel;
    public float textTime = 5.0f;

    private float alpha = 1f;

    void Awake()
    {
        panel.gameObject.SetActive(true);
    }

    public string Text
    {
        set {
            StartCoroutine(_SetText(value));
        }
    }

    public bool Fading
    {
        get;
        set;
    }

	public void FadeOut()
    {
        StartCoroutine(_FadeOut());
    }
    
    public void Hide()
    {
        panel.gameObject.SetActive(false);
    }
    
    void Update()
    {
        textTime -= Time.deltaTime;

        if (textTime < 1.0f)
        {
            // The countdown starts when the component begins updating, not when Text is set. The
            // alpha equals the time left, so 0.5 s left gives alpha 0.5.
            textLabel.color = new Color(1, 1, 1, textTime);
        }
    }

    IEnumerator _FadeOut()
    {
        Fading = true;
        // Fade the UI Alpha
        while (alpha > 0f)
        {
            // Halving deltaTime makes the fade from 1 to 0 take about two seconds.
            alpha -= Time.deltaTime / 2;

            panel.alpha = alpha;

            yield return new WaitForEndOfFrame();
        }

        // Hide the object
        panel.gameObject.SetActive(false);
        Fading = false;
    }

    IEnumerator _SetText(string text)
    {
        yield return new WaitForSeconds(0.5f);

        for (int i = 1; i <= text.Length; i++)
        {
            // Add one letter at a time
            textLabel.text = text.Substring(0, i);

            yield return new WaitForSeconds(0.1f);
        }
    }
}
