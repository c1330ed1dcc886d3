/// <summary>
/// What the replay controls (ReplayControlsUI) ask of the replay: play, pause, restart at a speed, change the
/// speed, and continue to the next round's planning. Implemented by InputStateReplay.
/// </summary>
public interface IReplayControls {
    void Play();
    void Pause();
    void Continue();
    void Restart(float initialSpeed);
    void ChangePlaybackSpeed(float newSpeed);
}
