/*
 * Serializable data for one tutorial step: window placement, centring flags, heading and text ids,
 * and highlight rectangles.
 */
using UnityEngine;

[System.Serializable]
public class TutorialSequence
{
    public string name;
    public Vector2 windowsPosition;
    public bool centeredX;
    public bool centeredY;
    public int headingTextId;

    public int[] textIds;

    public Rect[] highlightRect;

    public bool dontUseScalingForHighlight;
}
