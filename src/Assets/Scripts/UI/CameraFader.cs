using UnityEngine;

/// <summary>
/// Fades the screen to black over FadeTime, showing a message and a hint, then calls OnFadeComplete.
/// With ManualFadein it waits on black until StartManualFadein, then fades back in and goes away;
/// otherwise it stays black (the next scene loads).
/// </summary>
public class CameraFader : MonoBehaviour
{
    public delegate void OnFadeCompleteDelegate();

    public Texture2D blackTexture;
    public GUIStyle messageStyle = new GUIStyle();
    public float FadeTime = 1f;
    public bool ManualFadein;

    public OnFadeCompleteDelegate OnFadeComplete;
    public string Message = string.Empty;
    public string Hint;

    private float alpha;
    private bool fadingIn;
    private bool complete;

    public void StartManualFadein()
    {
        fadingIn = true;
    }

    void Update()
    {
        float step = FadeTime > 0f ? Time.deltaTime / FadeTime : 1f;
        if (fadingIn)
        {
            alpha -= step;
            if (alpha <= 0f)
            {
                Destroy(gameObject);
            }
        }
        else if (!complete)
        {
            alpha = Mathf.Min(1f, alpha + step);
            if (alpha >= 1f)
            {
                complete = true;
                if (OnFadeComplete != null)
                {
                    OnFadeComplete();
                }
            }
        }
    }

    void OnGUI()
    {
        GUI.depth = -10;
        GUI.color = new Color(1f, 1f, 1f, Mathf.Clamp01(alpha));
        if (blackTexture != null)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackTexture);
        }
        if (alpha >= 1f && !fadingIn)
        {
            if (!string.IsNullOrEmpty(Message))
            {
                GUI.Label(new Rect(0, Screen.height / 2 - 40, Screen.width, 40), Message, messageStyle);
            }
            if (!string.IsNullOrEmpty(Hint))
            {
                GUI.Label(new Rect(Screen.width / 4, Screen.height / 2 + 20, Screen.width / 2, 120), Hint, messageStyle);
            }
        }
        GUI.color = Color.white;
    }
}
