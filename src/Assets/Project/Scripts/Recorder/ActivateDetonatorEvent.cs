using System;

/// <summary>
/// Replay event: a ship's explosions went off.
/// </summary>
[Serializable]
public class ActivateDetonatorEvent : ReplayEventBase {

    public Explosions Explosions;

    public ActivateDetonatorEvent(Int32 ticks) : base(ReplayEventType.ActivateDetonator, ticks) { }
}
