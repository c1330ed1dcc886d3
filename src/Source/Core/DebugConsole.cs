/*
 * Keeps the most recent MAX_LINES messages in memory and also sends each one to Unity's log. Once
 * Show is called, OnGUI draws the kept lines in a box over the top half of the screen until Close
 * is clicked. SubmitException writes straight to Unity's log and does not add to the kept lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An in-game log of what the game reports, shown on demand; exceptions are logged as errors, which the
/// ExceptionLogger passes on.
/// </summary>
public class DebugConsole : MonoBehaviour
{
    public const int MAX_LINES = 100;

    private List<string> lines = new List<string>();
    private bool visible;

    public void Initialise()
    {
        lines.Clear();
        visible = false;
    }

    public void Log(string message)
    {
        Log(message, LogType.Log);
    }

    public void Log(string message, LogType type)
    {
        // Other log types are prefixed with their name, for example "Warning: low fuel".
        lines.Add(type == LogType.Log ? message : type + ": " + message);
        // Dropping the oldest line keeps at most 100 lines.
        if (lines.Count > MAX_LINES)
        {
            lines.RemoveAt(0);
        }
        // Only errors go to LogError; warnings and every other type go to Debug.Log.
        if (type == LogType.Error)
        {
            Debug.LogError(message);
        }
        else
        {
            Debug.Log(message);
        }
    }

    public void Log(Exception ex)
    {
        Log(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace, LogType.Error);
    }

    public void Show()
    {
        visible = true;
    }

    public static void SubmitException(string message, Exception ex)
    {
        Debug.LogError(message + " : " + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
    }

    void OnGUI()
    {
        if (!visible)
        {
            return;
        }
        // A negative depth draws this box above GUI elements that have a higher depth.
        GUI.depth = -20;
        GUI.Box(new Rect(10, 10, Screen.width - 20, Screen.height / 2), string.Join("\n", lines.ToArray()));
        if (GUI.Button(new Rect(Screen.width - 110, Screen.height / 2 + 15, 100, 30), "Close"))
        {
            visible = false;
        }
    }
}
