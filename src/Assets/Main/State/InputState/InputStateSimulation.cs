/*
 * Input state used while the battle simulation runs. A left click on a ship points the camera at
 * that ship, and Space or the on-screen pause/play button toggles pausing through Time.timeScale.
 * When the config allows UI during simulation, PresentUI draws the button, camera options and a
 * paused label in scaled 1920x1080 space, then a turn progress bar.
 */
using UnityEngine;

public class InputStateSimulation : InputState
{
    public InputManagerButton pauseButton;
    public InputManagerButton playButton;
    public Color fullColor;
    public Color emptyColor;
    public GUIStyle pausedStyle;

    private bool simulationPaused;

    private TextRepository generalStrings;
    private GUIContent pausedContent;

    void Start()
    {
        pauseButton.Init();
        playButton.Init();

        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
        pausedContent = new GUIContent(generalStrings.GetString(403));
    }

    public override void EnterState()
    {
        base.EnterState();

        simulationPaused = false;

        inputManager.ShowCommandButtons = false;
        inputManager.ShowCommsLogButton = false;
        inputManager.ShowShipSelector = Manager<GlobalData>.Instance.Config.ShowUIDuringSimulation;
    }

    public override void ProcessCommand(InputCommandData command)
    {
        if (command.Command == InputCommand.LeftClick && command.Ship != null)
        {
            CameraManager.Instance.Target = command.Ship.transform;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            TogglePaused();
        }
    }

    public override void PresentUI()
    {
        if (!Manager<GlobalData>.Instance.Config.ShowUIDuringSimulation)
            return;
        GUIEx.BeginScaling(1920f, 1080f);
        // Display an appropriate button
        InputManagerButton pauseSimButton = simulationPaused ? playButton : pauseButton;
        if (inputManager.Button(pauseSimButton))
        {
            TogglePaused();
        }

        inputManager.DrawCameraOptionButtons();

        if (simulationPaused)
        {
            Vector2 size = pausedStyle.CalcSize(pausedContent);

            // (1920 - size.x) / 2 centres the label in the scaled 1920-wide space, so a 400-wide
            // label starts at x 760.
            GUI.Label(new Rect((1920 - size.x) / 2, 930,
                size.x, size.y),
                generalStrings.GetString(403),
                pausedStyle);
        }
        GUIEx.EndScaling();

        // The fraction of the turn left: Ticks 0 gives 1 (a full bar), and Ticks equal to
        // SimulationTicksPerTurn gives 0.
        float simProgress = 1f - ((float)BattleSimulation.Instance.Ticks / BattleSimulation.SimulationTicksPerTurn);

        // This bar is drawn after EndScaling, so it uses real screen pixels. It is 200 wide,
        // centred horizontally, and sits 60 pixels above the bottom edge.
        Rect barRect = new Rect(Screen.width / 2 - 100, Screen.height - 60, 200, 10);
        GUIEx.DrawColoredBar(barRect.x, barRect.y, barRect.width, barRect.height, simProgress, fullColor, emptyColor);


    }

    private void TogglePaused()
    {
        simulationPaused = !simulationPaused;

        Time.timeScale = simulationPaused ? 0 : 1;

    }
}
