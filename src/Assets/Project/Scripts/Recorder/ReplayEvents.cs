/*
 * Serializable event records for replays. Each subclass fixes its ReplayEventType in its
 * constructor and carries the scene references and values its replay handler needs. TickNo places
 * the event on the replay timeline.
 */
using System;
using UnityEngine;

[Serializable]
public class ReplayEventBase {

    public ReplayEventType EventType;
    public Int32 TickNo;

    public ReplayEventBase(ReplayEventType type, Int32 ticks) {
        EventType = type;
        // The tick is clamped to 0..SimulationTicksPerTurn. An event recorded past the last tick
        // is replayed on the last tick, and a negative tick becomes 0, which is part of the
        // initial state.
        TickNo = Mathf.Clamp(ticks, 0, BattleSimulation.SimulationTicksPerTurn);
    }
}

[Serializable]
public class MotionReplayEvent : ReplayEventBase {

    public Transform Transform;
    public Vector3 Position;
    public Quaternion Rotation;

    public MotionReplayEvent(Int32 ticks) : base(ReplayEventType.Motion, ticks) { }
}

[Serializable]
public class WeaponFireEvent : ReplayEventBase {

    public WeaponInfo Weapon;

    public Vector3 EndPoint;
    public Transform Target;
    public bool Hit;

    public WeaponFireEvent(Int32 ticks) :
        base (ReplayEventType.WeaponFire, ticks) { }
}

[Serializable]
public class ParticleSystemEvent : ReplayEventBase {

    public LifetimeManagegementEvent LifetimeEventType;
    public ParticleSystem ParticleSystem;
    /// <summary>
    /// Only the first ParticlesCount entries are used when a snapshot is restored.
    /// </summary>
    public ParticleSystem.Particle[] Particles;
    public Int32 ParticlesCount;
    public float Time;

    public ParticleSystemEvent(Int32 ticks) : base(ReplayEventType.ParticleSystemEvent, ticks) { }
}

[Serializable]
public class TrailEvent : ReplayEventBase {

    public Trail Trail;
    /// <summary>
    /// The whole point list is handed to the trail in one call.
    /// </summary>
    public Vector3[] Points;

    public TrailEvent(Int32 ticks) : base(ReplayEventType.Trail, ticks) { }
}

[Serializable]
public class MistEvent : ReplayEventBase {

    public Transform MistTransform;
    public Vector3 Position;
    public Vector3 Scale;

    public MistEvent(Int32 ticks) : base(ReplayEventType.Mist, ticks) { }
}

[Serializable]
public class LightningEvent : ReplayEventBase {

    public GameObject Prefab;
    public Transform From;
    public Transform To;
    public float Duration;

    public LightningEvent(Int32 ticks) : base(ReplayEventType.Lightning, ticks) { }
}
