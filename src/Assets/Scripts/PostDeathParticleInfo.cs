using UnityEngine;

/// <summary>
/// A fire that burns on a ship's hulk after its death (Explosions): which fire prefab, where on the hull, and for
/// how many more ticks. Kept with the saved battle.
/// </summary>
public class PostDeathParticleInfo {
	public int index;
	public Vector3 localPosition;
	public Quaternion localRotation;
	public int duration;
}
