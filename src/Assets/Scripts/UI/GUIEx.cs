using UnityEngine;

/// <summary>
/// IMGUI helpers: drawing in a reference resolution scaled to the screen, shadowed labels and coloured bars.
/// </summary>
public static class GUIEx
{
    public const float DEFAULT_WIDTH = 1024f;
    public const float DEFAULT_HEIGHT = 768f;

    /// <summary>
    /// Only one level is kept. A nested BeginScaling overwrites it, so EndScaling restores the
    /// matrix saved by the innermost Begin.
    /// </summary>
    private static Matrix4x4 savedMatrix = Matrix4x4.identity;
    private static Texture2D white;

    /// <summary>
    /// Created on first use and kept. Drawn tinted by GUI.color, the 1x1 texture gives solid bars.
    /// </summary>
    private static Texture2D White
    {
        get
        {
            if (white == null)
            {
                white = new Texture2D(1, 1);
                white.name = "white";
                white.SetPixel(0, 0, Color.white);
                white.Apply();
            }
            return white;
        }
    }

    /// <summary>
    /// Draws in the 1024x768 reference resolution until EndScaling.
    /// </summary>
    public static void BeginScaling()
    {
        BeginScaling(DEFAULT_WIDTH, DEFAULT_HEIGHT);
    }

    /// <summary>
    /// Draws in a reference resolution of width x height until EndScaling.
    /// </summary>
    public static void BeginScaling(float width, float height)
    {
        savedMatrix = GUI.matrix;
        // Example: a 1920x1080 screen with the default reference scales by 1.875 x 1.40625, so a
        // rect in 1024x768 units covers the same share of the screen.
        GUI.matrix = Matrix4x4.Scale(new Vector3(Screen.width / width, Screen.height / height, 1f));
    }

    public static void EndScaling()
    {
        GUI.matrix = savedMatrix;
    }

    public static void LabelDropShadow(Rect rect, string text, GUIStyle style, Color color)
    {
        if (style == null)
        {
            style = GUI.skin.label;
        }
        Color saved = GUI.color;
        GUI.color = Color.black;
        // A black copy one pixel down and right is drawn first, so the coloured label covers all
        // but the shadow edge.
        GUI.Label(new Rect(rect.x + 1, rect.y + 1, rect.width, rect.height), text, style);
        GUI.color = color;
        GUI.Label(rect, text, style);
        GUI.color = saved;
    }

    /// <summary>
    /// A bar filled to pc (0 to 1) in the full colour over the empty colour.
    /// </summary>
    public static void DrawColoredBar(float x, float y, float width, float height, float pc, Color full, Color empty)
    {
        Color saved = GUI.color;
        GUI.color = empty;
        GUI.DrawTexture(new Rect(x, y, width, height), White);
        GUI.color = full;
        GUI.DrawTexture(new Rect(x, y, width * Mathf.Clamp01(pc), height), White);
        GUI.color = saved;
    }

    /// <summary>
    /// A bar of separate segments (caps), each filled in turn as pc goes from 0 to 1.
    /// </summary>
    public static void DrawColoredBarCapped(float x, float y, float width, float height, float pc, int caps, Color full, Color empty)
    {
        // caps must be above zero.
        float segment = width / caps;
        for (int i = 0; i < caps; i++)
        {
            // Example: pc 0.5 with 4 caps gives 2, 1, 0 and -1, clamped to full, full, empty,
            // empty.
            float fill = Mathf.Clamp01(pc * caps - i);
            // segment - 1 leaves a one-unit gap between segments.
            DrawColoredBar(x + i * segment, y, segment - 1, height, fill, full, empty);
        }
    }
}
