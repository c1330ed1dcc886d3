/*
 * Shows a Yes/No button pair on a SlidingUIPanel and exposes the answer through state. Show slides
 * the panel in and sets Confirming. The first press of either button while Confirming records
 * Confirmed or Cancelled and slides the panel out, and callers poll state. Hide slides it away and
 * resets state to None.
 */
using UnityEngine;


public class ConfirmPanel : MonoBehaviour 
{
    public enum ConfirmState
    {
        None,
        Confirming,
        Confirmed,
        Cancelled
    }

    public Texture2D backgroundTexture;

    public GUISkin skin;


    public ConfirmState state;


    private SlidingUIPanel _panel;


	// Use this for initialization
	void Start () 
    {
        // Show, Hide and OnGUI all use this panel and so depend on Start having run.
        _panel = GetComponent<SlidingUIPanel>();
	}


    public void Show()
    {
        _panel.Appear();
        this.state = ConfirmState.Confirming;
    }

    public void Hide()
    {
        _panel.Disappear();
        this.state = ConfirmState.None;
    }

    void OnGUI()
    {
        // While the panel is hidden nothing is drawn, so no presses are seen.
        if (_panel.Visibility == SlidingPanelUIState.Hidden)
            return;

        GUI.skin = skin;
        GUIEx.BeginScaling();

        // NO
        if (GUI.Button(new Rect(_panel.UIPosition.x, _panel.UIPosition.y, 100.0f, 60.0f), string.Empty, skin.GetStyle("CancelButton")))
        {
            // Presses only count while Confirming, so clicks during the slide-out leave the first
            // answer intact.
            if (this.state == ConfirmState.Confirming)
            {
                this.state = ConfirmState.Cancelled;
                _panel.Disappear();
            }
        }

        // YES
        if (GUI.Button(new Rect(_panel.UIPosition.x + 128.0f, _panel.UIPosition.y, 100.0f, 60.0f), string.Empty, skin.GetStyle("ConfirmButton")))
        {
            if (this.state == ConfirmState.Confirming)
            {
                this.state = ConfirmState.Confirmed;
                _panel.Disappear();
            }
        }

        GUIEx.EndScaling();
    }
}
