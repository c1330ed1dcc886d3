// Stand-in for Unity's particles (ParticleSystem, the legacy ParticleEmitter): nothing is drawn, but a system keeps its
// play state, its clock (scaled time while playing) and a particle count: while it emits it holds
// min(maxParticles, max(1, emissionRate * startLifetime)) particles, and they die startLifetime seconds after emission stops.
// Particles given by SetParticles live out their own lifetime.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public class ParticleSystem : Component {
		public struct Particle {
			public Vector3 position, velocity;
			public float lifetime, startLifetime, size, rotation, angularVelocity;
			public Color32 color;
			public uint randomSeed;
		}

		public int maxParticles = 1000;
		public float startLifetime = 5;
		public float emissionRate = 10;
		public float duration = 5;
		public bool loop = true;
		public bool playOnAwake = true;
		[SerializeField] bool emission = true;

		bool started, playing, paused, emitted;
		float clock, lastSync, quietAt;
		List<KeyValuePair<Particle, float>> given = new List<KeyValuePair<Particle, float>>();   // particle, clock when given

		// brings the clock up to now (it runs while playing and not paused); a system set to play on awake starts at first use
		void Sync() {
			if (!started) { started = true; playing = playOnAwake && !gameObject.asset; emitted = Emitting; lastSync = Time.time; }
			if (playing && !paused) clock += Time.time - lastSync;
			lastSync = Time.time;
		}
		bool Emitting { get { return playing && !paused && emission; } }
		void Change(Action change) {
			Sync();
			bool before = Emitting;
			change();
			if (Emitting) emitted = true;
			else if (before) quietAt = clock;
		}
		IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		public bool enableEmission { get { return emission; } set { Change(() => emission = value); } }
		public bool isPlaying { get { Sync(); return playing && !paused; } }
		public float time {
			get { Sync(); return loop ? clock % Math.Max(duration, 1e-6f) : Math.Min(clock, duration); }
			set { Sync(); clock = value; }
		}

		public void Play(bool withChildren = true) { foreach (ParticleSystem s in Systems(withChildren)) s.Change(() => { s.playing = true; s.paused = false; }); }
		public void Stop(bool withChildren = true) { foreach (ParticleSystem s in Systems(withChildren)) s.Change(() => { s.playing = false; s.paused = false; }); }
		public void Pause(bool withChildren = true) { foreach (ParticleSystem s in Systems(withChildren)) s.Change(() => { if (s.playing) s.paused = true; }); }
		// runs the clock forward by t seconds and leaves the system paused, as Unity
		public void Simulate(float t, bool withChildren = true, bool restart = true) {
			foreach (ParticleSystem s in Systems(withChildren))
				s.Change(() => {
					if (restart) { s.clock = 0; s.given.Clear(); s.emitted = false; }
					s.playing = true; s.paused = false;
					if (s.emission) s.emitted = true;
					s.clock += t;
					s.paused = true;
				});
		}

		List<Particle> Alive() {
			given.RemoveAll(p => clock - p.Value >= p.Key.lifetime);
			return given.Select(p => { Particle q = p.Key; q.lifetime -= clock - p.Value; return q; }).ToList();
		}
		public int particleCount {
			get {
				Sync();
				int own = emitted && (Emitting || clock - quietAt < startLifetime) ? Math.Min(maxParticles, Math.Max(1, (int)Math.Ceiling(emissionRate * startLifetime))) : 0;
				return Math.Min(maxParticles, own + Alive().Count);
			}
		}
		/// <summary>
		/// Only particles given by SetParticles are copied out. Emitted ones are counted but never
		/// returned, unlike Unity.
		/// </summary>
		public int GetParticles(Particle[] particles) {
			Sync();
			List<Particle> alive = Alive();
			int n = Math.Min(alive.Count, particles.Length);
			for (int i = 0; i < n; i++) particles[i] = alive[i];
			return n;
		}
		public void SetParticles(Particle[] particles, int size) {
			Sync();
			given = particles.Take(Math.Max(0, size)).Select(p => new KeyValuePair<Particle, float>(p, clock)).ToList();
		}
	}

	// the legacy particle emitter: only its switch
	public class ParticleEmitter : Component {
		public bool emit = true;
	}
}
