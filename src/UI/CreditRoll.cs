/*
 * Draws a scrolling credit roll with IMGUI in a 1920×1080 virtual screen. Each OnGUI pass stacks
 * every credit line downward from yStart, advancing by that line's space. Update moves yStart up
 * by scrollSpeed per second until the scrollStop distance is used up. OnDone returns to the main
 * menu.
 */
using UnityEngine;

public class CreditRoll : MonoBehaviour
{
    public CreditRollLine[] credits;
    public float scrollSpeed;
    public float scrollStop;
    public GUIStyle creditStyle;

    float yStart;
    TextRepository generalStrings;

    void Start()
    {
        // One unit below the bottom of the 1080-high virtual screen, so the roll starts
        // off-screen.
        yStart = 1081f;
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
    }

    void OnGUI()
    {
        GUIEx.BeginScaling(1920, 1080);
        float y = yStart;
        for (int i = 0; i < credits.Length; i++)
        {
            ShowCredit(credits[i],y);
            y += credits[i].space;
        }
        GUIEx.EndScaling();
    }

    public void OnDone()
    {
        Application.LoadLevel("main_menu");
    }

    void Update()
    {
        yStart -= scrollSpeed * Time.deltaTime;
        // scrollStop counts the distance left to scroll. For example, 3000 at speed 100 halts the
        // roll after about 30 seconds.
        scrollStop -= scrollSpeed * Time.deltaTime;
        if (scrollStop < 0.0f)
            scrollSpeed = 0.0f;
    }

    void ShowCredit(CreditRollLine credit, float y)
    {
        if (credit.image == null)
        {
            // A text line formats the string with the creditee and uses the line's full space as
            // its height.
            string text = generalStrings.GetStringFormatted(credit.textId, credit.creditee);
            GUI.Label(new Rect(0, y, 1920, credit.space), text, creditStyle);
        }
        else
        {
            // An image line can have a 30-unit caption above it. This moves only the image; the
            // next line still advances by credit.space alone.
            if (credit.textId != -1)
            {
                string text = generalStrings.GetString(credit.textId);
                GUI.Label(new Rect(0, y, 1920, 30), text, creditStyle);
                y += 30;
            }
            // The image is centred horizontally: (1920 - width) / 2.
            GUI.DrawTexture(new Rect((1920 - credit.imageSize.x) / 2, y, credit.imageSize.x, credit.imageSize.y), credit.image);
        }
    }
}
