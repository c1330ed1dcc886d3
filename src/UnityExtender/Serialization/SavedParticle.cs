using UnityEngine;

/// <summary>
/// One live particle of a particle system as saved with the battle (ParticleSystemConverter).
/// </summary>
public class SavedParticle
{
	/// <summary>
	/// Mirrors the fields of ParticleSystem.Particle that ParticleSystemConverter copies, one for
	/// one.
	/// </summary>
	public Vector3 pos;
	public Color32 color;
	public float lifetime;
	public float startLifetime;
	public float size;
	public float rotation;
	public uint randomSeed;
	public Vector3 velocity;
	public float angularVelocity;
}
