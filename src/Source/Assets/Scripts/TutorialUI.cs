/*
 * Shows one TutorialSequence at a time as a paged IMGUI window over a full-screen black texture,
 * with an optional pulsing highlight box per page. Show accepts a sequence only when none is
 * active, blocks InputManager input and places the window; the back and forward buttons change
 * page and recompute the highlight. Forward on the last page sets done, and the next Update
 * publishes OnTutorialSequenceComplete with the sequence's name, clears it and re-enables input,
 * which lets Show accept another sequence.
 */
using System;
using UnityEngine;

public class TutorialUI : MonoBehaviour
{
    public Vector2 windowSize = new Vector2(400, 250);
    public GUISkin skin;
    public Color highlightRectColor;
    public Texture black;

    private TextRepository tutorialStrings;
    private TextRepository generalStrings;
    private TutorialSequence activeSequence;

    private Rect windowRect;
    private int page;
    private bool done;
    private bool showHighlightRect;
    private float highlightColorAlpha;
    private Rect highlightRect;

    /// <summary>
    /// Turns false as soon as done is set, although activeSequence is only cleared on the next
    /// Update.
    /// </summary>
    public bool Showing { get { return activeSequence != null && !done; } }

    void Awake()
    {
        // Loads the Tutorial strings from resources only if no repository is registered under that
        // name, then registers it so later instances reuse it.
        tutorialStrings = RepositoryManager<TextRepository>.Instance.GetRepository("Tutorial");
        if (tutorialStrings == null) {
            tutorialStrings = new TextRepository();
            tutorialStrings.LoadFromResource("Tutorial");
            RepositoryManager<TextRepository>.Instance.RegisterRepository("Tutorial", tutorialStrings);
        }
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
    }

    public bool Show(TutorialSequence sequence)
    {
        // Cancel if we are already showing something, to be sure
        if (activeSequence != null) {
            return false;
        }

        Cursor.visible = true;

        activeSequence = sequence;
        done = false;
        page = 0;

        InputManager.AllowInput = false;

        windowRect = new Rect(
            sequence.windowsPosition.x,
            sequence.windowsPosition.y,
            windowSize.x,
            windowSize.y
        );

        if (sequence.centeredX == true) {
            // Centred: with Screen.width 1920 and a 400 wide window, x is 760. A negative x counts
            // from the right edge: x -20 gives 1920 - 20 - 400 = 1500, leaving 20 px to the edge;
            // y works the same way with the height.
            windowRect.x = (Screen.width - windowSize.x) / 2.0f;
        } else if (windowRect.x < 0.0f) {
            windowRect.x = Screen.width + windowRect.x - windowSize.x;
        }

        if ((sequence.centeredY == true)) {
            windowRect.y = (Screen.height - windowSize.y) / 2.0f;
        } else if (windowRect.y < 0.0f) {
            windowRect.y = Screen.height + windowRect.y - windowSize.y;
        }

        UpdateHighlightRect();

        return true;
    }

    void Update()
    {
        if (done && activeSequence != null) 
        {
            Manager<PubSub>.Instance.Publish(GameEvent.OnTutorialSequenceComplete, activeSequence.name);
            activeSequence = null;

            InputManager.AllowInput = true;
        }

        // Pulses the highlight alpha from 0 to 1 and back every two seconds, read by OnGUI.
        highlightColorAlpha = Mathf.PingPong(Time.time, 1.0f);
    }


    void OnGUI()
    {
        GUI.skin = skin;

        if (activeSequence != null) {

            // Drawn first so the window and highlight appear over it.
            GUI.DrawTexture(new Rect(0,0, Screen.width, Screen.height), black);

            // Draw window
            GUI.Window(100, windowRect, _WindowFunc, tutorialStrings.GetString(activeSequence.headingTextId));

            // For some of the highlights, we don't want the 1920x1080 scaling
            if (!activeSequence.dontUseScalingForHighlight) {
                GUIEx.BeginScaling(1920,1080);
            }             

            // Draw highlight rect
            if (showHighlightRect == true) {
                GUI.color = new Color(highlightRectColor.r, highlightRectColor.g,
                    highlightRectColor.b, highlightColorAlpha);
                GUI.Box(highlightRect, string.Empty);
                // Reset so GUI drawn afterwards is not tinted.
                GUI.color = Color.white;
            }

            if (!activeSequence.dontUseScalingForHighlight) {
                GUIEx.EndScaling();
            }

        }
    }

    void _WindowFunc(int id)
    {
        try {

            // Draw text
            GUI.Label(new Rect(30.0f, 50.0f, windowSize.x - 60.0f, windowSize.y), 
                tutorialStrings.GetString(activeSequence.textIds[page]));

            // Draw back button
            if (page != 0) {
                if (GUI.Button(new Rect(30.0f, windowSize.y - 50.0f, 100.0f, 40.0f),
                        generalStrings.GetString(130))) {

                    --page;
                    UpdateHighlightRect();
                }
            }

            // Draw forward button
            if (GUI.Button(new Rect(windowSize.x - 130.0f, windowSize.y - 50.0f, 
                                    100.0f, 40.0f),
                    page == activeSequence.textIds.Length - 1 ? 
                    generalStrings.GetString(6) :
                    generalStrings.GetString(60))) 
            {

                // With three texts, forward on page 2 moves to 3, which equals Length, so done
                // ends the sequence and no highlight is computed for a page that doesn't exist.
                ++page;

                if (page == activeSequence.textIds.Length) {
                    done = true;
                } else {
                    UpdateHighlightRect();
                }

            }
        } catch(Exception e) {
            // Any error on a page is logged and sent to DebugConsole with the page and sequence
            // name, so OnGUI keeps running.
            Debug.LogException(e);
            string msg = String.Format("Exception displaying tutorial page {0} sequence {1}",
                                       page, activeSequence.name);
            DebugConsole.SubmitException(msg, e);
        }
    }

    private void UpdateHighlightRect()
    {
        // No highlight when the sequence has none, has fewer entries than the current page needs,
        // or this page's rect has zero width.
        if (activeSequence.highlightRect.Length == 0 
            || activeSequence.highlightRect.Length <= page
            || activeSequence.highlightRect[page].width == 0.0f) {
                showHighlightRect = false;
        } else {

            showHighlightRect = true;
            highlightRect = activeSequence.highlightRect[page];

            // Highlights are in 1920x1080 space unless the sequence draws them unscaled, in which
            // case the real screen size is used.
            float screenWidth = activeSequence.dontUseScalingForHighlight ? Screen.width : 1920;
            float screenHeight = activeSequence.dontUseScalingForHighlight ? Screen.height : 1080;

            // Convert any negative coords
            if (highlightRect.x < 0.0f) {
                if (highlightRect.x == -1) {
                    // Place in center
                    highlightRect.x = (screenWidth - highlightRect.width) / 2.0f;
                } else {
                    // Other negatives count from the right edge without subtracting the width: x
                    // -300 in 1920 space gives 1620.
                    highlightRect.x = screenWidth + highlightRect.x;
                }
            }
            if (highlightRect.y < 0.0f) {
                if (highlightRect.y == -1) {
                    // Place in center
                    highlightRect.y = (screenHeight - highlightRect.height) / 2.0f;
                } else {
                    highlightRect.y = screenHeight + highlightRect.y;
                }
            }

            // -1 in width will expand to a full screen
            if (highlightRect.width == -1) {
                highlightRect.width = screenWidth;    
            }
        }
    }

}
