/*
 * Moves Mist-category projectiles in a straight line at a fixed step until they have covered their
 * range, and holds them still while the simulation is paused. Other categories never subscribe,
 * move or launch here. Only fields marked fsProperty are serialized. Launch sets the range and
 * direction, unpauses the projectile and registers it with MistController. DestructionEffect
 * spawns a pooled effect with a random sound and despawns it after two seconds.
 */
using UnityEngine;

[FullSerializer.fsObject(MemberSerialization = FullSerializer.fsMemberSerialization.OptIn)]
public class ProjectileController : WeaponController
{
	public float velocity;
	public GameObject destructionEffect;
	public AudioClip[] destructionSounds;
	
	[FullSerializer.fsProperty] private Vector3 directionVector;
	[FullSerializer.fsProperty] private float remainingDistance;

	/// <summary>
	/// Starts paused until Launch or a simulation start clears it.
	/// </summary>
	[FullSerializer.fsProperty] private bool paused = true;

	void Awake()
	{
		// Only Mist projectiles subscribe to simulation events; no other category receives them.
		if(Category == WeaponCategory.Mist)
		{	
			Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
			Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
		}
	}

	void OnDestroy()
	{
		if(Manager<PubSub>.Exists)
		{
			Manager<PubSub>.Instance.Unsubscribe(this);
		}		
	}

    public override void OnStartSimulation()
	{
		paused = false;

        if (!gameObject.activeSelf)
        {
            Debug.LogWarning("NOTE : inactive object is getting a OnStartSimulation event");
        }
    }

    public override void OnEndSimulation()
	{
		paused = true;
	}

	void FixedUpdate()
	{
		if(Category == WeaponCategory.Mist)
		{
			if(!paused && remainingDistance > 0)
			{
				Vector3 position = transform.position;
				// directionVector is already scaled by velocity, so each step moves velocity *
				// fixedDeltaTime, the same amount taken from remainingDistance. Example: velocity
				// 10 and a step of 0.02 move 0.2 units, so a range of 5 takes 25 steps.
				position += directionVector * Time.fixedDeltaTime;
				transform.position = position;
				remainingDistance -= velocity * Time.fixedDeltaTime;
			}

		}
	}
	
	public void Launch(ShipInfo launcher, Vector3 direction, float range)
	{
		if(Category == WeaponCategory.Mist)
		{
			remainingDistance = range;
			paused = false;
			directionVector = direction.normalized * velocity;
			MistController.Instance.RegisterMistProjectile(transform.position, this);
		}
	}
	
	public void DestructionEffect()
	{
		if(destructionEffect != null)
		{
			GameObject go = TrashMan.spawn(destructionEffect, transform.position, Quaternion.identity);

			if(destructionSounds.Length > 0)
			{
				AudioSource audioSource = go.GetComponent<AudioSource>();
				if(audioSource == null)
				{
					audioSource = go.AddComponent<AudioSource>();
				}
				
				// Makes the sound fully 3D, positioned at the effect.
				audioSource.spatialBlend = 1.0f;
				audioSource.clip = destructionSounds[RandomEx.Range(0,destructionSounds.Length)];
				audioSource.Play();
			}
			
			// The effect is returned to the pool two seconds after it spawns, whether or not a
			// sound played.
			TrashMan.despawnAfterDelay(go, 2.0f);
		}
	}
}
