/*
 * Pause menu for a battle. EnterState hides the HUD and the ship position markers, blocks
 * InputManager input, builds an Options dialog from repository strings and subscribes to
 * OnOptionSelected. OnOptionSelected handles continue and close, abort through a ConfirmDialog
 * that PresentUI draws and polls, the graphics, shortcut and save-game panels, and two config
 * toggles. Each panel is run by a coroutine that waits until the panel hides and then leaves the
 * pause. Leaving goes through _Close, which switches to ChooseAction at the end of the frame.
 * ExitState then shows the markers, re-allows input, unsubscribes and closes the dialog.
 */
using System.Collections;
using GA;
using UnityEngine;
using CalriVik.StarHammerVP;

/// <summary>
/// battle paused, player may adjust settings but not initiate battle UI commands
/// </summary>
public class InputStatePause : InputState
{
    /// <summary>
    /// IDs given to the options dialog and returned through OnOptionSelected. POPUP_CLOSED is
    /// handled there alongside the menu entries.
    /// </summary>
    private const int POPUP_CLOSED = -1;
    private const int POPUP_CONTINUE = 1;
    private const int POPUP_ABORT = 2;
    private const int POPUP_GRAPHICS = 3;
    private const int POPUP_SHOW_DAMAGE_MARKERS = 4;
    private const int POPUP_SHOW_UI = 5;
    private const int POPUP_SHORTCUTS = 6;
    private const int POPUP_SAVEGAME = 7;

    private BattleManager battleManager;
    private TextRepository generalStrings;
    public GameObject optionsDialogPrefab;
    public GameObject confirmDialogPrefab;
    private Options optionsDialog;
    public GraphicsOptionsUI graphicsOptionsUI;
    public ShortcutKeyUI shortcutKeyUI;
    public SaveGameUI saveGameUI;

    protected override void Awake()
    {
        base.Awake();
        battleManager = BattleManager.Instance;
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");
        graphicsOptionsUI.OnClose();
        shortcutKeyUI.Hide();
        saveGameUI.Visible = false;
        // Wired once at startup, so SaveAgent saves whichever slot the save panel reports.
        saveGameUI.OnSaveRequest += saveGameUI_OnSaveRequest;
    }

    public override void EnterState()
    {
        inputManager.ShowCommandButtons = false;
        inputManager.ShowSelectedShipInfo = false;
        inputManager.ShowShipSelector = false;

        // ExitState reuses this array to show the markers again, so EnterState must run before it.
        markers = FindObjectsOfType<ShipPositionMarker>();
        foreach (var marker in markers)
        {
            marker.Hide();
        }

        // Input stays off for the whole pause and is turned back on in ExitState.
        InputManager.AllowInput = false;
        var options = Instantiate(optionsDialogPrefab) as GameObject;
        optionsDialog = options.GetComponent<Options>();
        optionsDialog.ShowDoneButton = false;
        
        optionsDialog.AddMenuOption(POPUP_CONTINUE, generalStrings.GetString( 34 ) );
        optionsDialog.AddMenuOption(POPUP_ABORT, generalStrings.GetString( 35 ) );
        optionsDialog.AddMenuOption(POPUP_GRAPHICS, generalStrings.GetString(289) );
        optionsDialog.AddMenuOption(POPUP_SHORTCUTS, generalStrings.GetString(367));
        // The save entry appears only in campaign games.
        if (Manager<GlobalData>.Instance.State.GameType == GameType.Campaign)
        {
            optionsDialog.AddMenuOption(POPUP_SAVEGAME, generalStrings.GetString(317));
        }
        // Toggles start from the current config values, and OnOptionSelected flips the config flag
        // itself.
        optionsDialog.AddToggleOption(POPUP_SHOW_DAMAGE_MARKERS, generalStrings.GetString(248) , Manager<GlobalData>.Instance.Config.ShowDamageMarkers);
        optionsDialog.AddToggleOption(POPUP_SHOW_UI, generalStrings.GetString(249), Manager<GlobalData>.Instance.Config.ShowUIDuringSimulation);

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnOptionSelected,this);
        
    }
    
    public override void ExitState()
    {
        foreach (var marker in markers)
        {
            marker.Show();
        }

        InputManager.AllowInput = true;
        Manager<PubSub>.Instance.Unsubscribe(this);
        optionsDialog.Close();
    }

    public override void PresentUI()
    {
        GUIEx.BeginScaling(1920, 1080);
        if (ConfirmDialog.Instance != null)
        {
            ConfirmDialog.Instance.DisplayUI();

            GUI.enabled = false;
            // No restores the options menu and its input. Yes ends the dialog, schedules the
            // return to ChooseAction and aborts the battle in the same pass.
            if (ConfirmDialog.Instance.Result == DialogResult.No)
            {
                // don't abort
                AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
                ConfirmDialog.Instance.End();
                optionsDialog.AcceptInput = true;
                optionsDialog.Visible = true;
            }
            else if (ConfirmDialog.Instance.Result == DialogResult.Yes)
            {
                AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
                ConfirmDialog.Instance.End();
                StartCoroutine(_Close());
                // abort
                battleManager.AbortBattle();
            }
        }
        GUIEx.EndScaling();
    }

    private ShipPositionMarker[] markers;
    public override void OnOptionSelected(int option)
    {
        switch (option)
        {
            case POPUP_CLOSED:
                // close the dialog
                optionsDialog.AcceptInput = false;
                StartCoroutine(_Close());
                break;
            case POPUP_CONTINUE:
                // close the dialog
                optionsDialog.AcceptInput = false;
                StartCoroutine(_Close());
                break;
            case POPUP_ABORT:
                // confirm abort
                optionsDialog.Visible = false;
                ConfirmDialog.Show(confirmDialogPrefab, generalStrings.GetString(37, "Confirm") , generalStrings.GetString(36, "Do you want to abort this battle?"));
                // The confirm dialog is drawn, and its Result read, from PresentUI.
                ConfirmDialog.Instance.manualDisplayOnly = true;
                optionsDialog.AcceptInput = false;
                break;
            case POPUP_GRAPHICS:
                // The options menu is hidden, not closed. It is closed in ExitState once the
                // panel's coroutine calls _Close.
                optionsDialog.Visible = false;
                StartCoroutine(_ShowGraphicsOptions());
                break;
            case POPUP_SHOW_DAMAGE_MARKERS:
                Manager<GlobalData>.Instance.Config.ShowDamageMarkers = !Manager<GlobalData>.Instance.Config.ShowDamageMarkers;
                break;
            case POPUP_SHOW_UI:
                Manager<GlobalData>.Instance.Config.ShowUIDuringSimulation = !Manager<GlobalData>.Instance.Config.ShowUIDuringSimulation;
                break;
            case POPUP_SHORTCUTS:
                optionsDialog.Visible = false;
                StartCoroutine(_ShowShortcuts());
                break;
            case POPUP_SAVEGAME:
                optionsDialog.Visible = false;
                StartCoroutine(_ShowSaveGame());
                break;
        }
    }

    IEnumerator _Close()
    {
        // Defers the state change until after the current frame's rendering and GUI passes,
        // instead of making it inside the dialog's callback.
        yield return new WaitForEndOfFrame();
        inputManager.SetState(InputContext.ChooseAction);
    }

    IEnumerator _ShowGraphicsOptions()
    {
        yield return new WaitForEndOfFrame();
        graphicsOptionsUI.Show();
        // Polls once per frame until the panel hides itself, then leaves the pause instead of
        // returning to the menu. The shortcut and save coroutines below work the same way.
        while (graphicsOptionsUI.Visible)
        {
            yield return new WaitForEndOfFrame();
        }
        StartCoroutine(_Close());
    }

    IEnumerator _ShowShortcuts()
    {
        yield return new WaitForEndOfFrame();
        shortcutKeyUI.Show();
        while (shortcutKeyUI.Visible)
        {
            yield return new WaitForEndOfFrame();
        }
        StartCoroutine(_Close());
    }

    IEnumerator _ShowSaveGame()
    {
        yield return new WaitForEndOfFrame();
        saveGameUI.Save();
        while (saveGameUI.Visible)
        {
            yield return new WaitForEndOfFrame() ;
        }
        StartCoroutine(_Close());
    }

    void saveGameUI_OnSaveRequest(int slotNo)
    {
        SaveAgent.Instance.Save(slotNo);
    }
}
