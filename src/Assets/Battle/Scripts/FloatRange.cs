using System;
using UnityEngine;

/// <summary>
/// An inspector range of values, Min to Max: ranges of distance, zoom and icon size.
/// </summary>
[Serializable]
public class FloatRange {
    public float Min;
    public float Max;

    public float Mid {
        get { return (Min + Max) / 2f; }
    }

    public bool Within(float value) {
        return value >= Min && value <= Max;
    }

    /// <summary>
    /// Where value lies in the range: 0 at Min, 1 at Max, clamped.
    /// </summary>
    public float T(float value) {
        return Mathf.InverseLerp(Min, Max, value);
    }

    /// <summary>
    /// The value at t (0 to 1, clamped) between Min and Max.
    /// </summary>
    public float Evaluate(float t) {
        return Mathf.Lerp(Min, Max, t);
    }
}
