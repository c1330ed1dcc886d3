using System;
using UnityEngine;

/// <summary>
/// Replay event: a missile was launched from a position and rotation.
/// </summary>
[Serializable]
public class LaunchMissileEvent : ReplayEventBase {

    public GameObject MissileObject;
    public Vector3 StartPosition;
    public Quaternion StartRotation;

    public LaunchMissileEvent(Int32 ticks) : base(ReplayEventType.LaunchMissile, ticks) { }
}
