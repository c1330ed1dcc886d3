/*
 * Drives one drone squadron's panel in the battle UI. Assigning Ship binds the panel to that
 * ShipInfo and its DroneSquadron, fills the labels, and locks the buttons if the squadron is
 * recalled or drifting. The buttons start target selection through BattleManager, with this panel
 * as the callback, or issue hold-fire and recall commands found under the ship. Other buttons move
 * the camera. FixedUpdate keeps the battery bar current, so Ship must be assigned before physics
 * steps run.
 */
using System;
using UnityEngine;

public class DroneSquadronUI : MonoBehaviour, ITargetSelectedCallback
{
    public UILabel droneCountLabel;
    public UILabel activityLabel;
	public UILabel targetTypeLabel;
    public UITooltip tip;
    public UIProgressBar batteriesBar;

    ShipInfo ship;
    DroneSquadron droneSquadron;
    TextRepository generalStrings;
    bool recalled;

    public ShipInfo Ship
    {
        get { return ship; }
        set
        {
            ship = value;
            // The ship must carry a DroneSquadron; the labels and FixedUpdate depend on it.
            droneSquadron = ship.GetComponent<DroneSquadron>();
            SetCountLabel();
            SetActivityLabel();
            if (droneSquadron.Recalled || droneSquadron.Drifting)
                DisableButtons();
        }
    }

    void Awake()
    {
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
    }

    void Start()
    {
        // The panel is shown only if the battle is in the planning phase when it starts.
        gameObject.SetActive(BattleManager.Instance.Phase == BattlePhase.Planning);
    }

    void FixedUpdate()
    {
        // Gives the battery fraction for the bar; for example, 3 of 5 batteries gives 0.6.
        float t = Mathf.Clamp01(droneSquadron.BatteriesRemaining / droneSquadron.MaxBatteries);
        batteriesBar.value = t;
        // Running out of batteries changes the status without any click, so the label is refreshed
        // here.
        if (t == 0.0f)
            SetActivityLabel();
    }

    #region Target Selection

    public void OnClickSetTarget()
    {
        BattleManager.Instance.StartSelectFireTarget(this);
        SetActivityLabel();

        AudioManager.Instance.Play(AudioEffectType.BattleCommand);
    }

    /// <summary>
    /// qty is not used; a single target-enemy command is created for the squadron.
    /// </summary>
    public void TargetSelected(ShipInfo target, int qty)
    {
        BattleManager.Instance.CreateTargetEnemyCommand(Ship, target);
        SetActivityLabel();

        AudioManager.Instance.Play(AudioEffectType.SelectTarget);
    }

    public void TargetSelectionCancelled()
    {
        BattleManager.Instance.CancelSelectFireTarget();
        SetActivityLabel();

        AudioManager.Instance.Play(AudioEffectType.CancelSelectTarget);
    }

    #endregion

    #region Drone squadron management

    public void OnClickHoldFire()
    {
        // If the ship has no such command component, the click does nothing and no sound plays.
        HoldFireCommand hfc = Ship.gameObject.GetComponentInChildren<HoldFireCommand>();
        if (hfc != null)
        {
            hfc.DoCommand();
            SetActivityLabel();

            AudioManager.Instance.Play(AudioEffectType.BattleCommand);
        }
    }

    public void OnClickRecall()
    {
        RecallDronesCommand rdc = Ship.gameObject.GetComponentInChildren<RecallDronesCommand>();
        if (rdc != null)
        {
            rdc.DoCommand();
            SetActivityLabel();
            // A recall disables every UIButton under this panel.
            DisableButtons();

            AudioManager.Instance.Play(AudioEffectType.BattleCommand);
        }
    }

    #endregion

    #region Misc

    public void OnFocusCameraOnSquadron()
    {
        CameraManager.Instance.Target = ship.transform;
    }

    public void OnFocusOnTarget()
    {
        if (ship.PendingWeaponTarget != null)
            CameraManager.Instance.Target = ship.PendingWeaponTarget.transform;
    }

    void SetCountLabel()
    {
        // Shows current drone children over the mothership's per-squadron capacity, for example
        // "3/5".
        droneCountLabel.text = string.Format("{0}/{1}", Ship.Children.Count, Ship.Mothership.DronesPerSquadron);
    }

    /// <summary>
    /// States are checked in priority order: out of batteries, recalled, a live pending target
    /// (which also shows the target's description), and otherwise the default status.
    /// </summary>
    void SetActivityLabel()
    {
        targetTypeLabel.enabled = false;
        if (droneSquadron.BatteriesRemaining <= 0.0f)
        {
            activityLabel.text = generalStrings.GetString(235);
        }
        else if (droneSquadron.Recalled)
        {
            activityLabel.text = generalStrings.GetString(183);
        }
        else if (ship.PendingWeaponTarget != null && ship.PendingWeaponTarget.IsAlive)
        {
            activityLabel.text = generalStrings.GetString(185);
			targetTypeLabel.enabled = true;
			targetTypeLabel.text = ship.PendingWeaponTarget.Description;
        }
        else
        {
            activityLabel.text = generalStrings.GetString(184);
        }
    }

    void DisableButtons()
    {
        UIButton[] buttons = GetComponentsInChildren<UIButton>();
        foreach (UIButton button in buttons)
            button.enabled = false;
    }

    #endregion
}
