using System;
using UnityEngine;

/// <summary>
/// Replay event: a damage number appeared at a point (base damage, bonus damage and colour).
/// </summary>
[Serializable]
public class DamageIndicatorEvent : ReplayEventBase {

    public Vector3 Origin;
    public float BaseDamage;
    public float BonusDamage;
    public Color Color;

    public DamageIndicatorEvent(Int32 ticks) : base(ReplayEventType.DamageIndicator, ticks) { }
}
