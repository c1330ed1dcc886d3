using System;
using UnityEngine;

/// <summary>
/// Replay event: a renderer's material changed (e.g. a ship's damage material).
/// </summary>
[Serializable]
public class ChangeMaterialEvent : ReplayEventBase {

    public MeshRenderer MeshRenderer;
    public Material NewMaterial;
    public Material OldMaterial;

    public ChangeMaterialEvent(Int32 ticks) : base(ReplayEventType.ChangeMaterial, ticks) { }
}
