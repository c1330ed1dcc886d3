/*
 * Shows a modal OnGUI window offering either Yes/No or a single OK. Show and ShowMessage
 * instantiate a prefab, fill in the title and message, pick the mode and make the new dialog the
 * static Instance with Result reset to None. The window is drawn only while Result is None, so a
 * button press hides it from the next frame. The caller reads Result and calls End to destroy the
 * dialog. With manualDisplayOnly set, the dialog's own OnGUI draws nothing, and another script
 * must call DisplayUI.
 */
using System;
using System.Text;
using UnityEngine;


public class ConfirmDialog : MonoBehaviour
{
    public static ConfirmDialog Instance;

    public GUISkin skin;

    public bool manualDisplayOnly;

    public bool useUIScaling;

    [HideInInspector]
    public string Title;

    [HideInInspector]
    public string Message;

    [HideInInspector]
    public DialogResult Result;


    /// <summary>
    /// Selects which buttons _WindowFunc draws; set only through SetDialogMode or
    /// SetMessageBoxMode.
    /// </summary>
    private Mode _mode;


    // Typed text repos
    TextRepository generalStrings;

    enum Mode
    {
        Dialog,
        MessageBox
    }

    // Used for constructing a dialog box
    public static ConfirmDialog Show(GameObject prefab,string title, string message)
    {
        // Awake runs during Instantiate for an active prefab, so the text repository is loaded
        // before the fields below are set.
        var instGO = UnityEngine.Object.Instantiate(prefab) as GameObject;
        var dialog = instGO.GetComponent<ConfirmDialog>();
        dialog.Title = title;
        dialog.Message = message;
        dialog.SetDialogMode();
        Instance = dialog;
        // Becomes None again after the mode is chosen, so a reused result never closes a newly
        // shown dialog.
        Instance.Result = DialogResult.None;
        return dialog;
    }

    // Used for constructing a message box
    public static ConfirmDialog ShowMessage(GameObject prefab, string title, string message)
    {
        var instGO = UnityEngine.Object.Instantiate(prefab) as GameObject;
        var dialog = instGO.GetComponent<ConfirmDialog>();
        dialog.Title = title;
        dialog.Message = message;
        dialog.SetMessageBoxMode();
        Instance = dialog;
        Instance.Result = DialogResult.None;
        return dialog;
    }
    
    // Use this for initialization
    void Awake()
    {
        // Starting at None keeps the window visible.
        Result = DialogResult.None;
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
    }


    void OnGUI()
    {
        if (manualDisplayOnly)
            return;

        DisplayUI();
    }

    public void DisplayUI()
    {
        // A low depth places this window above GUI drawn by scripts with higher depth.
        GUI.depth = -2;
        // The previous skin is put back at the end so that later OnGUI code keeps its own look.
        GUISkin ogSkin = GUI.skin;

        GUI.skin = skin;

        // Against the 1920x1080 reference, the fixed rect is centred: 760 + 400/2 = 960 and 450 +
        // 180/2 = 540.
        if (useUIScaling)
            GUIEx.BeginScaling(1920.0f, 1080.0f);

        if (Result == DialogResult.None)
            GUI.Window(1, new Rect(760.0f, 450.0f, 400.0f, 180.0f), _WindowFunc, this.Title);

        if (useUIScaling)
            GUIEx.EndScaling();

        if (ogSkin != null)
            GUI.skin = ogSkin;
    }

    public void End()
    {
        // Clearing Instance lets callers tell that no dialog is open.
        Destroy(this.gameObject);
        Instance = null;
    }

    public void SetDialogMode()
    {
        _mode = Mode.Dialog;
    }

    public void SetMessageBoxMode()
    {
        _mode = Mode.MessageBox;
    }

    private void _WindowFunc(int id)
    {
        GUIEx.LabelDropShadow(new Rect(10.0f, 50.0f, 380.0f, 90.0f), this.Message, null, Color.white);

        if (_mode == Mode.Dialog)
        {

            // The Yes and No buttons sit at x 80 and 240 in the 400-wide window, and OK sits
            // centred at 160 (160 + 80/2 = 200).
            if (GUI.Button(new Rect(80.0f, 120.0f, 80.0f, 50.0f), generalStrings.GetString(GeneralStrings.YesButton)))
            {
                Result = DialogResult.Yes;
                AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
            }

            if (GUI.Button(new Rect(240.0f, 120.0f, 80.0f, 50.0f), generalStrings.GetString(GeneralStrings.NoButton)))
            {
                Result = DialogResult.No;
                AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
            }
        }
        else
        {
            if (GUI.Button(new Rect(160.0f, 120.0f, 80.0f, 50.0f), generalStrings.GetString(GeneralStrings.OKButton)))
            {
                Result = DialogResult.OK;
                AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
            }
        }
    }
}
