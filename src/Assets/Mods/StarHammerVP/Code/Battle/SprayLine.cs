using System;
using UnityEngine;

/// <summary>
/// A line of Nautilid mist laid across the battlefield at the start of a scenario (MistController.AddSprayLine).
/// </summary>
[Serializable]
public class SprayLine
{
    public Vector3 EndPoint1;
    public Vector3 EndPoint2;
}
