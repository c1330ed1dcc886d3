/*
 * IMGUI drawing helpers with a moving scanline. A coroutine moves _dimRow down one 20-pixel row
 * per frame, cycling through rows 0 to 35, and labels whose y falls in the current row are drawn
 * in dimColor and shifted 2 pixels right. Images get a flickering alpha and buttons a random
 * transparency. As with any GUI call, these must be invoked from OnGUI, and each helper resets
 * GUI.color to white afterwards.
 */
using UnityEngine;
using System.Collections;

public class ScanlineEffect : MonoBehaviour {

    public Color imageTintColor;
    public Color dimColor;

    private int _dimRow;

    void Start () {
        _dimRow = 0;
        StartCoroutine(_Scan());
	}

    public void Label(Vector2 pos, string text) {
        // Calculate pos, width and height
        Rect r = new Rect(pos.x, pos.y, 1024 - pos.x, 30);

        // This test excludes both edges; with _dimRow at 3, y strictly between 60 and 80 is
        // dimmed. The LabelShadow overloads include both edges.
        if (pos.y > _dimRow * 20 && pos.y < (_dimRow + 1) * 20)
        {
            r.x += 2;
            GUI.color = dimColor;
        }
        GUI.Label(r, text);
        GUI.color = Color.white;
    }

    public void LabelShadow(Vector2 pos, string text) {
        // Calculate pos, width and height
        Rect r = new Rect(pos.x + 1, pos.y + 1, 1024 - pos.x, 30);

        // Black shadow
        GUI.color = Color.black;
        GUI.Label(r, text);

        // Undoes the shadow's 1-pixel offset so the main text sits at pos.
        r.x -= 1;
        r.y -= 1;

        if (pos.y >= _dimRow * 20 && pos.y <= (_dimRow + 1) * 20)
        {
            r.x += 2;
            GUI.color = dimColor;
        }
        else
        {
            GUI.color = Color.white;
        }

        GUI.Label(r, text);
        GUI.color = Color.white;
    }

    public void LabelShadow(Vector2 pos, string text, Color color) {
        // Calculate pos, width and height
        Rect r = new Rect(pos.x + 1, pos.y + 1, 1024 - pos.x, 30);

        // Black shadow
        GUI.color = Color.black;
        GUI.Label(r, text);

        r.x -= 1;
        r.y -= 1;

        if (pos.y >= _dimRow * 20 && pos.y <= (_dimRow + 1) * 20)
        {
            r.x += 2;
            // The caller's colour is multiplied channel by channel by dimColor, with alpha forced
            // to 1.
            GUI.color = new Color(color.r * dimColor.r,
                                  color.g * dimColor.g,
                                  color.b * dimColor.b,
                                  1f);
        }
        else
        {
            GUI.color = color;
        }

        GUI.Label(r, text);
        GUI.color = Color.white;
    }

    public void DrawTexture(Rect pos, Texture image) {
        Color c = imageTintColor;
        // Alpha jitters by up to ±0.05 on each call.
        c.a += Random.Range(-0.05f, 0.05f);
        GUI.color = c;

        GUI.DrawTexture(pos, image);

        GUI.color = Color.white;
    }

    public bool Button(Rect rect, GUIContent content, GUIStyle style)
    {
        Color c = Color.white;
        // Alpha drops by a random 0 to 0.25 on each call, so the button flickers.
        c.a -= Random.Range(0f, 0.25f);
        GUI.color = c;
        bool res = GUI.Button(rect, content, style);
        GUI.color = Color.white;

        return res;
    }

    public bool Button(Rect rect, string content, GUIStyle style)
    {
        Color c = Color.white;
        c.a -= Random.Range(0f, 0.25f);
        GUI.color = c;
        bool res = GUI.Button(rect, content, style);
        GUI.color = Color.white;

        return res;
    }

    public bool Button(Rect rect, string content)
    {
        Color c = Color.white;
        c.a -= Random.Range(0f, 0.25f);
        GUI.color = c;
        bool res = GUI.Button(rect, content);
        GUI.color = Color.white;

        return res;
    }

    private IEnumerator _Scan() {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            _dimRow++;
            // Thirty-six rows of 20 pixels sweep 720 pixels of height, and the cycle restarts
            // every 36 frames.
            if (_dimRow > 35) _dimRow = 0;
        }
    }
}
