/*
 * Keeps one progress value from 0, at hiddenPosition, to 1, at visiblePosition. Appear and
 * Disappear only choose a direction. Update then moves progress toward that end once any delay has
 * run out, and UIPosition interpolates between the two positions by it.
 */
using UnityEngine;

/// <summary>
/// The state of a sliding panel.
/// </summary>
public enum SlidingPanelUIState
{
    Hidden,
    Appearing,
    Visible,
    Disappearing
}

/// <summary>
/// Slides a panel of IMGUI controls between its hidden and visible positions. Callers draw at UIPosition.
/// </summary>
public class SlidingUIPanel : MonoBehaviour
{
    public Vector2 hiddenPosition;
    public Vector2 visiblePosition;
    public float slideTime = 0.5f;

    /// <summary>
    /// Seconds left before the slide starts. While it is positive, Update only counts it down and
    /// does nothing else.
    /// </summary>
    private float delay;
    /// <summary>
    /// Progress is clamped to 0..1 in Update. A change of direction mid-slide carries on from the
    /// current value rather than starting over.
    /// </summary>
    private float progress;

    public SlidingPanelUIState Visibility
    {
        get;
        private set;
    }

    public Vector2 UIPosition
    {
        get { return Vector2.Lerp(hiddenPosition, visiblePosition, progress); }
    }

    public void Appear()
    {
        Appear(0f);
    }

    public void Appear(float delay)
    {
        this.delay = delay;
        Visibility = SlidingPanelUIState.Appearing;
    }

    public void Disappear()
    {
        // Clearing delay means a hide also cancels an Appear that is still waiting, and the slide
        // back begins on the next Update.
        delay = 0f;
        Visibility = SlidingPanelUIState.Disappearing;
    }

    void Update()
    {
        if (delay > 0f)
        {
            delay -= Time.deltaTime;
            return;
        }
        // Fraction of the slide covered this frame. With slideTime 0.5 and a 0.02 s frame, step is
        // 0.04, so the slide takes 25 frames. A slideTime of 0 or less finishes in one frame.
        float step = slideTime > 0f ? Time.deltaTime / slideTime : 1f;
        if (Visibility == SlidingPanelUIState.Appearing)
        {
            progress = Mathf.Min(1f, progress + step);
            if (progress >= 1f)
            {
                Visibility = SlidingPanelUIState.Visible;
            }
        }
        else if (Visibility == SlidingPanelUIState.Disappearing)
        {
            progress = Mathf.Max(0f, progress - step);
            if (progress <= 0f)
            {
                Visibility = SlidingPanelUIState.Hidden;
            }
        }
    }
}
