using System;

/// <summary>
/// An inspector range of whole numbers, Min to Max.
/// </summary>
[Serializable]
public class IntRange {
	public int Min;
	public int Max;
}
