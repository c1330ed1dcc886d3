using System;
using UnityEngine;

/// <summary>
/// Replay event: a forcefield was hit at a point.
/// </summary>
[Serializable]
public class ForcefieldEvent : ReplayEventBase {

    public Forcefield Forcefield;
    public Vector3 Position;

    public ForcefieldEvent(Int32 ticks) : base(ReplayEventType.Forcefield, ticks) { }
}
