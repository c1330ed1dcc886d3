/*
 * Lists the screen resolutions as selectable widgets and applies the chosen one. Show rebuilds the
 * grid from Screen.resolutions on each call and preselects the entry matching the current size.
 * OnChangeResolution moves the single highlight, and OnApply sets that size while keeping the
 * fullscreen mode.
 */
using UnityEngine;

/// <summary>
/// The graphics options panel: a list of the screen resolutions to choose from; Apply sets the chosen one.
/// </summary>
public class GraphicsOptionsUI : MonoBehaviour
{
    public GameObject resolutionWidgetPrefab;
    public UIGrid resolutionGrid;

    private ResolutionOptionWidget selected;

    public bool Visible
    {
        get;
        private set;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Visible = true;
        // Old entries leave the grid before they are destroyed, so that Reposition below lays out
        // only the new ones.
        foreach (Transform child in resolutionGrid.GetChildList())
        {
            resolutionGrid.RemoveChild(child);
            Destroy(child.gameObject);
        }
        Resolution[] resolutions = Screen.resolutions;
        Resolution current = Screen.currentResolution;
        selected = null;
        for (int i = 0; i < resolutions.Length; i++)
        {
            GameObject item = NGUITools.AddChild(resolutionGrid.gameObject, resolutionWidgetPrefab);
            item.name = "Resolution" + resolutions[i].width + "x" + resolutions[i].height;
            ResolutionOptionWidget widget = item.GetComponent<ResolutionOptionWidget>();
            widget.ResolutionId = i;
            widget.Width = resolutions[i].width;
            widget.Height = resolutions[i].height;
            widget.Text.text = widget.Width + " x " + widget.Height;
            // Only width and height are compared, so entries that differ only in refresh rate all
            // match; selected ends as the last of them.
            bool isCurrent = widget.Width == current.width && widget.Height == current.height;
            widget.Selected = isCurrent;
            if (isCurrent)
            {
                selected = widget;
            }
        }
        resolutionGrid.Reposition();
    }

    public void Hide()
    {
        Visible = false;
        gameObject.SetActive(false);
    }

    public void OnChangeResolution(ResolutionOptionWidget widget)
    {
        // Clears the old highlight so that one widget shows as chosen; clicking the selected
        // widget again keeps it.
        if (selected != null && selected != widget)
        {
            selected.Selected = false;
        }
        selected = widget;
        widget.Selected = true;
    }

    public void OnApply()
    {
        // Nothing is applied when no entry matched and none was clicked.
        if (selected != null)
        {
            Screen.SetResolution(selected.Width, selected.Height, Screen.fullScreen);
        }
    }

    public void OnClose()
    {
        Hide();
    }
}
