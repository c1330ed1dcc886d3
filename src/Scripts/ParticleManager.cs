/*
 * Tracks the particle systems spawned during a battle, counts their lifetime down in simulation
 * ticks and reports create, snapshot and disable events to the recorder. Start subscribes it to
 * the simulation start and end events and registers it with BattleSimulation as an auxiliary
 * executor, so Tick runs with the simulation. Systems are paused when a simulation phase ends and
 * resumed when the next one starts. At each start, entries that have expired are purged, and their
 * game objects are destroyed if they were flagged for it. newParticles holds the systems added
 * since the last start, which StartReplay hides.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

public class ParticleManager : EventReceiverBehaviour, IBattleCommandExecutor
{
	[System.Serializable]
	class ParticleSystemInfo
	{
		public ParticleSystem Particles;
		/// <summary>
		/// Remaining lifetime in ticks. Tick only counts down values above zero, so an entry added
		/// with zero or less never has its emission switched off by Tick; only Stop does that.
		/// </summary>
		public int Ticks;
		public bool DestroyWhenExpired;
	}
	
	public static ParticleManager Instance;
	
	List<ParticleSystemInfo> particles;
    /// <summary>
    /// Systems added since the last OnStartSimulation, which clears this list; StartReplay
    /// deactivates them.
    /// </summary>
    List<ParticleSystem> newParticles;

	void Awake()
	{
		Instance = this;
		particles = new List<ParticleSystemInfo>();
        newParticles = new List<ParticleSystem>();
	}
	
	// Use this for initialization
	void Start ()
	{
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);

		BattleSimulation.Instance.RegisterAuxillaryExecutor(this);
	}
	
	public void Add(ParticleSystem particleSystem, int lifetimeInTicks, bool destroyWhenExpired)
	{
		var p = new ParticleSystemInfo {Particles = particleSystem, Ticks = lifetimeInTicks, DestroyWhenExpired = destroyWhenExpired};
		particles.Add(p);

        newParticles.Add(particleSystem);
        // A new system is recorded twice: once as created, then as a snapshot of its starting
        // state.
        RecorderAgent.Instance.RecordParticleSystemEvent(particleSystem, LifetimeManagegementEvent.Create);
        RecorderAgent.Instance.RecordParticleSystemEvent(particleSystem, LifetimeManagegementEvent.Snaphot);
	}
	
	public void Stop(ParticleSystem particleSystem, int ticksToDestroy)
	{
		// Only the first matching entry is changed; a system that was never added is ignored.
		var particle = particles.Where(x=>x.Particles == particleSystem).FirstOrDefault();
		if(particle != null)
		{
			// Emission stops at once. The tick count only holds the entry back from the purge in
			// OnStartSimulation, which needs Ticks to be zero or less.
			particle.Ticks = ticksToDestroy;
			particle.Particles.enableEmission = false;

            RecorderAgent.Instance.RecordParticleSystemEvent(particle.Particles, LifetimeManagegementEvent.Disable);
		}
	}

    public void StartReplay()
    {
        foreach (var ps in newParticles)
        {
            ps.gameObject.SetActive(false);
        }
    }
	
	#region  IBattleCommandExecutor implementation
	
	public ShipInfo Ship {get; set;}
	
	public bool Complete {get; set;}
	
	public void Cancel()
	{
	}
	
	public void Tick()
	{
		foreach(var p in particles)
		{
			// Example: with Ticks 3, the third Tick brings it to 0, turns emission off and records
			// Disable; later Ticks skip the entry.
			if(p.Ticks > 0)
			{
				p.Ticks--;
				
				if(p.Ticks == 0)
				{
					p.Particles.enableEmission = false;
					RecorderAgent.Instance.RecordParticleSystemEvent(p.Particles, LifetimeManagegementEvent.Disable);
				}
			}
		}
	}
	
	#endregion

	public override void OnStartSimulation()
	{
        newParticles.Clear();
		foreach(var p in particles)
		{
			// Systems with lifetime left or particles still in flight are snapshotted and then
			// resumed after the pause applied in OnEndSimulation.
			if(p.Ticks > 0 || p.Particles.particleCount > 0)
			{
                RecorderAgent.Instance.RecordParticleSystemEvent(p.Particles, LifetimeManagegementEvent.Snaphot);
				p.Particles.Play();
			}
		}
		
		// An entry is removed only when it has no ticks left, no emission and no live particles.
		// The i-- after RemoveAt keeps the next entry from being skipped: removing index 2 shifts
		// the old index 3 into 2, which is checked next.
		for(int i = 0; i < particles.Count; i++)
		{
			var p = particles[i];
			if(p.Ticks <= 0 && !p.Particles.enableEmission && p.Particles.particleCount == 0)
			{
				if(p.DestroyWhenExpired)
				{
					Destroy(p.Particles.gameObject);
				}
			
				particles.RemoveAt(i--);
			}
		}
	}
	
	public override void OnEndSimulation()
	{
		foreach(var p in particles)
		{
			// Pausing freezes particles between simulation phases; OnStartSimulation resumes the
			// live ones with Play.
			p.Particles.Pause();
		}
	}

	public void Add(ParticleSystem particleSystem, int lifetimeInTicks)
	{
		// Systems added through this overload are kept, not destroyed, when they expire.
		Add(particleSystem, lifetimeInTicks, false);
	}

	public void Stop(ParticleSystem particleSystem)
	{
		Stop(particleSystem, 0);
	}
}
