using UnityEngine;

/// <summary>
/// The battle message line: an information text and an error text (BattleManager.DoTimedMsg / DoTimedError), each
/// shown on its label while not empty.
/// </summary>
public class CombatMessage : MonoBehaviour
{
    public UILabel infoLabel;
    public UILabel errorLabel;

    private string info = string.Empty;
    private string error = string.Empty;

    public string Info
    {
        get { return info; }
        set
        {
            info = value ?? string.Empty;
            ShowText(infoLabel, info);
        }
    }

    public string Error
    {
        get { return error; }
        set
        {
            error = value ?? string.Empty;
            ShowText(errorLabel, error);
        }
    }

    void Awake()
    {
        ShowText(infoLabel, info);
        ShowText(errorLabel, error);
    }

    private static void ShowText(UILabel label, string text)
    {
        if (label == null)
        {
            return;
        }
        label.text = text;
        label.enabled = !string.IsNullOrEmpty(text);
    }
}
