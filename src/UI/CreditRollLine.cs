using System;
using UnityEngine;

/// <summary>
/// A line of the closing credits: a text (formatted with the creditee) or an image with an optional caption.
/// </summary>
[Serializable]
public class CreditRollLine
{
    public int textId = -1;
    public string creditee;
    public float space = 40f;
    public Texture2D image;
    public Vector2 imageSize;
}
