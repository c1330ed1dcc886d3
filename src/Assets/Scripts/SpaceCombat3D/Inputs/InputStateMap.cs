/*
 * Map camera view. EnterState hides the battle HUD and shows the objective panel, remembering
 * whether the panel was already visible so ExitState can restore it. PresentUI draws the camera
 * buttons. Choosing any camera other than the map returns to ChooseAction, resumes the battle and
 * switches to that camera mode.
 */
using UnityEngine;

public class InputStateMap : InputState
{
    public ObjectiveUI objectiveUI ;
    /// <summary>
    /// Objective panel visibility on entry. ExitState hides the panel only if it was hidden before,
    /// and otherwise shows it again.
    /// </summary>
    private bool wasVisible = false;

    public override void EnterState()
    {
        inputManager.ShowCommandButtons = false;
        inputManager.ShowSelectedShipInfo = false;
        inputManager.ShowShipSelector = false;
        inputManager.ShowDialogueUI = false;
        inputManager.ShowCommsLogButton = false;
        wasVisible = objectiveUI.Visible;
        objectiveUI.Show(false, BattleManager.Instance.CurrentObjectiveDescription);
    }

    public override void ExitState()
    {
        if (!wasVisible)
            objectiveUI.Hide();
        else
            objectiveUI.Show(false, BattleManager.Instance.CurrentObjectiveDescription , true);
    }

    public override void PresentUI()
    {
        GUIEx.BeginScaling(1920, 1080);
        if (inputManager.Button(inputManager.orbitCameraButton, ""))
        {
            inputManager.SetState(InputContext.ChooseAction);
            BattleManager.Instance.Resume();
            CameraManager.Instance.ChangeCamera(CameraMode.Default);
        }
        if (inputManager.Button(inputManager.overheadCameraButton, ""))
        {
            inputManager.SetState(InputContext.ChooseAction);
            BattleManager.Instance.Resume();
            CameraManager.Instance.ChangeCamera(CameraMode.Overhead);
        }
        // The map button is drawn, but its click is ignored, so pressing it leaves the state
        // unchanged.
        inputManager.Button(inputManager.mapCameraButton,"");
        if (inputManager.Button(inputManager.fixedCameraButton, ""))
        {
            inputManager.SetState(InputContext.ChooseAction);
            BattleManager.Instance.Resume();
            CameraManager.Instance.ChangeCamera(CameraMode.FixedAngle);
        }
        if (inputManager.Button(inputManager.sideCameraButton, ""))
        {
            inputManager.SetState(InputContext.ChooseAction);
            BattleManager.Instance.Resume();
            CameraManager.Instance.ChangeCamera(CameraMode.Side);
        }
        GUIEx.EndScaling();
    }
}
