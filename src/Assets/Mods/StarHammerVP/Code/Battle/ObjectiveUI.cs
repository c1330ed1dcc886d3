using System.Collections;
using UnityEngine;

/// <summary>
/// The battle's objective panel: shows the current objective's description, marked as new when an objective
/// starts, and fades it out after a while when asked to (it stays up while the map is open).
/// </summary>
public class ObjectiveUI : MonoBehaviour
{
    public UIPanel panel;
    public UILabel objectiveLabel;
    public GameObject newObjectiveIndicator;
    public float displayTime = 8f;
    public float fadeTime = 1f;

    private int showCount;

    void Awake()
    {
        panel.gameObject.SetActive(false);
    }

    public bool Visible
    {
        get { return panel.gameObject.activeSelf; }
    }

    /// <summary>
    /// Shows an objective.
    /// </summary>
    /// <param name="newObjective">the objective has just started: show the new objective marker</param>
    /// <param name="description">the objective's text</param>
    /// <param name="fadeOut">hide the panel after displayTime seconds; otherwise it stays until Hide</param>
    public void Show(bool newObjective, string description, bool fadeOut = false)
    {
        showCount++;

        panel.gameObject.SetActive(true);
        panel.alpha = 1f;
        objectiveLabel.text = description;

        if (newObjectiveIndicator != null)
        {
            newObjectiveIndicator.SetActive(newObjective);
        }

        if (fadeOut)
        {
            StartCoroutine(_FadeOut(showCount));
        }
    }

    public void Hide()
    {
        showCount++;
        panel.gameObject.SetActive(false);
    }

    IEnumerator _FadeOut(int showNumber)
    {
        yield return new WaitForSeconds(displayTime);

        float alpha = 1f;
        while (alpha > 0f)
        {
            // shown again or hidden meanwhile: that call decides
            if (showNumber != showCount)
            {
                yield break;
            }

            alpha -= Time.deltaTime / fadeTime;
            panel.alpha = Mathf.Clamp01(alpha);
            yield return new WaitForEndOfFrame();
        }

        if (showNumber == showCount)
        {
            Hide();
        }
    }
}
