/*
 * Replays the last round through ReplayAgent, using Time.timeScale as the play and pause switch: 0
 * pauses and playbackSpeed plays. EnterState activates the replay controls and starts the replay,
 * and the controls call back through the IReplayControls methods. Continue resets the time scale
 * to 1 and ends the replay in BattleManager. Space toggles play and pause, and Return continues
 * once the agent is idle.
 */
using UnityEngine;

public class InputStateReplay : InputState, IReplayControls
{
    public ReplayControlsUI replayControls ;

    /// <summary>
    /// Speed applied by Play. ChangePlaybackSpeed applies a new value at once only when not paused,
    /// so a paused replay stays paused.
    /// </summary>
    private float playbackSpeed;
    public Color fullColor;
    public Color emptyColor;

    protected override void Awake()
    {
        base.Awake();
        playbackSpeed = 1;
        replayControls.ReplayController = this;
        replayControls.gameObject.SetActive(false);
    }

    public override void EnterState()
    {
        UnityEngine.Debug.Log("enter state replay");
        inputManager.ShowCommandButtons = false;
        inputManager.ShowCommsLogButton = false;
        inputManager.ShowSelectedShipInfo = false;
        replayControls.gameObject.SetActive(true);
        replayControls.ShowPauseButton(false);
        replayControls.AllowContinue = true;
        replayControls.AllowRestart = true;
        // When the agent is idle, Restart starts a fresh replay of the last round and locks
        // Continue until ProcessCommand sees the agent idle again.
        Restart(replayControls.PlaybackSpeed);
        inputManager.ShowShipSelector = Manager<GlobalData>.Instance.Config.ShowUIDuringSimulation; 

    }

    public override void PresentUI()
    {
        if (!Manager<GlobalData>.Instance.Config.ShowUIDuringSimulation)
            return;

        GUIEx.BeginScaling(1920, 1080);
        inputManager.DrawCameraOptionButtons();
        GUIEx.EndScaling();

        // The float cast avoids integer division. For example, 25 ticks of 100 per turn gives 1 -
        // 0.25 = 0.75, which is clamped to the range 0 to 1 for the bar fill.
        var tickFraction = 1-ReplayAgent.Instance.Ticks /(float)BattleSimulation.SimulationTicksPerTurn;

        // A 200 by 10 bar, centred horizontally and 60 pixels above the bottom, drawn in unscaled
        // screen pixels.
        var r = new Rect(Screen.width/2-100, Screen.height-60,200,10);
        GUIEx.DrawColoredBar(r.x,r.y,r.width,r.height, Mathf.Clamp01(tickFraction), fullColor , emptyColor);


    }

    public override void ExitState()
    {
        UnityEngine.Debug.Log("exit state replay");
        replayControls.gameObject.SetActive(false);
    }

    public override void ProcessCommand(InputCommandData command)
    {
        // Re-enables Continue once the agent is idle after Restart has disabled it.
        if (!ReplayAgent.Instance.IsBusy)
            replayControls.AllowContinue = true;

        if ( command.Command ==InputCommand.LeftClick)
        {
            if (command.Ship != null)
                CameraManager.Instance.Target = command.Ship.transform;
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (Time.timeScale == 0)
            {
                Play();
                replayControls.ShowPauseButton(true);
            }
            else
            {
                Pause();
                replayControls.ShowPlayButton();
            }
        }
        if (Input.GetKeyDown(KeyCode.Return) && ( ! ReplayAgent.Instance.IsBusy))
        {
            Continue();
        }
    }

    // IReplayControlsInterface -------------------------------------------

    public void Play()
    {
        Time.timeScale = playbackSpeed;
    }

    public void Pause()
    {
        Time.timeScale = 0;
    }

    public void Continue()
    {
        Time.timeScale = 1;
        BattleManager.Instance.EndReplay();
    }

    public void Restart(float initialSpeed)
    {
        if (!ReplayAgent.Instance.IsBusy)
        {
            ReplayAgent.Instance.ReplayLastRound(playbackSpeed);
            replayControls.AllowContinue = false;
        }
        else
        {
            ReplayAgent.Instance.Restart(initialSpeed);
        }
            
        replayControls.ShowPauseButton(true);
    }

    public void ChangePlaybackSpeed(float newSpeed)
    {
        playbackSpeed = newSpeed;
        if (Time.timeScale != 0)
        {
            Time.timeScale = playbackSpeed;
        }
    }
}
