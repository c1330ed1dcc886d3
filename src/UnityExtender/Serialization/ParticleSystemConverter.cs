/*
 * Snapshots a ParticleSystem's live particles into SavedParticle records, along with the count,
 * playback time and emission flag. It restores them by simulating to the saved time and then
 * replacing the particle set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FullSerializer;
using Extensions;
using Random = UnityEngine.Random;


public class ParticleSystemConverter : fsDirectConverter<ParticleSystem>
{
	protected override fsResult DoSerialize(ParticleSystem model, Dictionary<string, fsData> serialized)
	{
		// The buffer is sized to maxParticles so GetParticles can copy every alive particle, and
		// count is how many were actually written.
		ParticleSystem.Particle[] p = new ParticleSystem.Particle[model.maxParticles];
		int count = model.GetParticles(p);
		List<SavedParticle> savedParticles = new List<SavedParticle> ();
		for (int a = 0; a < count; a++)
		{
			SavedParticle sp = new SavedParticle();
			sp.pos = p[a].position;
			sp.color = p[a].color;
			sp.lifetime = p[a].lifetime;
			sp.startLifetime = p[a].startLifetime;
			sp.size = p[a].size;
			sp.rotation = p[a].rotation;
			sp.randomSeed = p[a].randomSeed;
			sp.velocity = p[a].velocity;
			sp.angularVelocity = p[a].angularVelocity;
			savedParticles.Add(sp);
		}
		SerializeMember (serialized, "count", count);
		SerializeMember (serialized, "particles", savedParticles);
		SerializeMember (serialized, "time", model.time);
		SerializeMember (serialized, "enableEmission", model.enableEmission);
		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ParticleSystem model)
	{
		bool flag;
		DeserializeMember (data, "enableEmission", out flag);
		model.enableEmission = flag;
		float t;
		DeserializeMember (data, "time", out t);
		// Simulate runs the system forward by t so its state matches the saved time, and
		// SetParticles below then replaces whatever particles that run produced.
		model.Simulate (t);
		int count = 0;
		DeserializeMember (data, "count", out count);
		List<SavedParticle> savedParticles;
		DeserializeMember (data, "particles", out savedParticles);
		// The array length comes from the deserialized list, not from the stored count.
		ParticleSystem.Particle[] p = new ParticleSystem.Particle[savedParticles.Count];
		for (int a = 0; a < savedParticles.Count; a++)
		{
			p[a].color = savedParticles[a].color;
			p[a].position = savedParticles[a].pos;
			p[a].lifetime = savedParticles[a].lifetime;
			p[a].startLifetime = savedParticles[a].startLifetime;
			p[a].size = savedParticles[a].size;
			p[a].rotation = savedParticles[a].rotation;
			p[a].randomSeed = savedParticles[a].randomSeed;
			p[a].velocity = savedParticles[a].velocity;
			p[a].angularVelocity = savedParticles[a].angularVelocity;
		}

		model.SetParticles (p, p.Length);
		// time is reassigned after SetParticles, setting the playhead back to the saved value.
		model.time = t;
		return fsResult.Success;
	}
}
