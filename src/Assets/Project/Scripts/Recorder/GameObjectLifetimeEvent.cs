using System;

/// <summary>
/// Replay event: a managed object (Lifetime) was created, enabled, disabled or had its renderer hidden.
/// </summary>
[Serializable]
public class GameObjectLifetimeEvent : ReplayEventBase {

    public LifetimeManagegementEvent LifetimeEventType;
    public Lifetime GameObject;

    public GameObjectLifetimeEvent(Int32 ticks) : base(ReplayEventType.GameObjectEvent, ticks) { }
}
