/*
 * Draws the options dialog with Unity's immediate-mode GUI on every OnGUI call. Rows are stacked
 * downward from windowRect.y, one per optionHeight, in the order they were added, followed by the
 * message and the Done button. A button publishes OnOptionSelected when clicked. A toggle
 * publishes it only when its state changes. Done calls Close, which publishes OnCloseOptions and
 * then destroys the dialog.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An options dialog: a list of menu options and toggles, a message and a Done button. Choosing an option
/// publishes OnOptionSelected with its id; closing publishes OnCloseOptions and removes the dialog.
/// </summary>
public class Options : MonoBehaviour
{
    /// <summary>
    /// A toggle keeps its current state in value, because GUI.Toggle returns the new state each
    /// frame but stores nothing.
    /// </summary>
    private class Option
    {
        public int id;
        public string text;
        public bool isToggle;
        public bool value;
    }

    public GUISkin skin;
    /// <summary>
    /// Coordinates are in a 1920x1080 reference space, which GUIEx.BeginScaling maps to the screen.
    /// </summary>
    public Rect windowRect = new Rect(710, 290, 500, 500);
    public float optionHeight = 50f;

    public bool ShowDoneButton;
    public bool AcceptInput = true;
    public bool Visible = true;
    public string Message = string.Empty;

    private List<Option> options = new List<Option>();

    public void AddMenuOption(int id, string text)
    {
        options.Add(new Option { id = id, text = text });
    }

    public void AddToggleOption(int id, string text, bool value)
    {
        options.Add(new Option { id = id, text = text, isToggle = true, value = value });
    }

    public void Close()
    {
        Manager<PubSub>.Instance.Publish(GameEvent.OnCloseOptions, null);
        Destroy(gameObject);
    }

    void OnGUI()
    {
        if (!Visible)
        {
            return;
        }
        if (skin != null)
        {
            GUI.skin = skin;
        }
        GUI.depth = -5;
        GUIEx.BeginScaling(1920, 1080);
        // While AcceptInput is false, the controls are still drawn but cannot be used.
        GUI.enabled = AcceptInput;
        float y = windowRect.y;
        foreach (Option option in options)
        {
            // Each row is 5 units shorter than its step, which leaves a gap. With optionHeight 50
            // and y 290, the row covers 290–335 and the next starts at 340.
            Rect rect = new Rect(windowRect.x, y, windowRect.width, optionHeight - 5);
            if (option.isToggle)
            {
                bool value = GUI.Toggle(rect, option.value, option.text);
                // Since the toggle is drawn every frame, comparing with the stored state makes it
                // publish once per change, not every frame.
                if (value != option.value)
                {
                    option.value = value;
                    Manager<PubSub>.Instance.Publish(GameEvent.OnOptionSelected, option.id);
                }
            }
            else if (GUI.Button(rect, option.text))
            {
                AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
                Manager<PubSub>.Instance.Publish(GameEvent.OnOptionSelected, option.id);
            }
            y += optionHeight;
        }
        if (!string.IsNullOrEmpty(Message))
        {
            GUI.Label(new Rect(windowRect.x, y, windowRect.width, optionHeight), Message);
            y += optionHeight;
        }
        if (ShowDoneButton && GUI.Button(new Rect(windowRect.x, y, windowRect.width, optionHeight - 5), "Done"))
        {
            AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
            Close();
        }
        // Restores GUI.enabled so other GUI drawn later in the frame is not left disabled.
        GUI.enabled = true;
        GUIEx.EndScaling();
    }
}
