using System;
using UnityEngine;

/// <summary>
/// A piece of scenery of a scenario: the name of its prototype in PropsFactory and its transform.
/// </summary>
[Serializable]
public class PropSaveData
{
    public string name;
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;
}
