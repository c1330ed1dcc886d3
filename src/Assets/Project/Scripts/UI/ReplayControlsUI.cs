/*
 * Replay control panel. Its button handlers forward play, pause, restart, continue and speed
 * changes to ReplayController and swap which button of each pair is shown (play or pause, slow or
 * normal speed). PlaybackSpeed toggles between 1 and 0.25 and is passed to Restart, so a restarted
 * replay keeps the chosen speed. ReplayController must be assigned before any button is pressed.
 */
using UnityEngine;

public class ReplayControlsUI : MonoBehaviour {

    // Buttons
    public GameObject playButton;
    public GameObject pauseButton;
    public GameObject slowPlayspeedButton;
    public GameObject normalPlayspeedButton;
    public UIButton restartButton;
    public UIButton continueButton;

    // Labels
    public UILabel playbackSpeedLabel;


    public IReplayControls ReplayController { get; set; }

    public float PlaybackSpeed { get; set; }

    public bool AllowRestart
    {
        set
        {
            // Restart and both speed buttons are enabled or disabled together.
            restartButton.isEnabled = value;
            slowPlayspeedButton.GetComponent<UIButton>().isEnabled = value;
            normalPlayspeedButton.GetComponent<UIButton>().isEnabled = value;
        }
    }

    public bool AllowContinue
    {
        set
        {
            continueButton.isEnabled = value;
        }
    }

    private void Awake() {
        // Starts at full speed, which shows the slow-down button.
        SetPlaybackSpeed(1f);
    }

    public void ShowPlayButton() {
        playButton.SetActive(true);
        pauseButton.SetActive(false);
    }

    /// <summary>
    /// enabled controls only whether the pause button can be clicked.
    /// </summary>
    public void ShowPauseButton(bool enabled) {
        playButton.SetActive(false);
        pauseButton.SetActive(true);
        pauseButton.GetComponent<UIButton>().isEnabled = enabled;
    }

    public void OnPressPlay() {
        ReplayController.Play();
        ShowPauseButton(true);
    }

    public void OnPressPause() {
        ReplayController.Pause();
        ShowPlayButton();
    }

    public void OnPressRestart() {
        ReplayController.Restart(PlaybackSpeed);
    }

    public void OnContinue() {
        ReplayController.Continue();
    }

    public void OnPressSpeedButton() {
        // A speed of 1 becomes 0.25, and any other value goes back to 1.
        if (PlaybackSpeed == 1f) {
            SetPlaybackSpeed(0.25f);
        }
        else
        {
            SetPlaybackSpeed(1f);
        }

        ReplayController.ChangePlaybackSpeed(PlaybackSpeed);
    }

    private void SetPlaybackSpeed(float speed)
    {
        PlaybackSpeed = speed;
        // For example, a speed of 0.25 shows as "25%".
        playbackSpeedLabel.text = string.Format("{0}%", Mathf.RoundToInt(PlaybackSpeed * 100f).ToString());
        if (speed == 1f) {
            slowPlayspeedButton.SetActive(true);    // button to slow down
            normalPlayspeedButton.SetActive(false);
        }
        else
        {
            slowPlayspeedButton.SetActive(false);
            normalPlayspeedButton.SetActive(true);    // button to revert to normal speed
        }
    }
}
