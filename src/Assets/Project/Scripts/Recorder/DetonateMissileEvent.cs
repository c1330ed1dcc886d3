using System;

/// <summary>
/// Replay event: a missile detonated.
/// </summary>
[Serializable]
public class DetonateMissileEvent : ReplayEventBase {

    public Missile MissileObject;

    public DetonateMissileEvent(Int32 ticks) : base(ReplayEventType.DetonateMissile, ticks) { }
}
