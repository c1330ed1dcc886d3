using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using FullSerializer;

/// <summary>
/// Only the fsProperty members are serialized, so a resumed mission can rebuild the post-death
/// fires from the saved state.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class Explosions : EventReceiverBehaviour {

	public GameObject[] damageExplosionPrefab;
	public AudioClip[] damageSound;

	public GameObject deathParticlesPrefab;
	public float deathAnimationDuration;

	public Detonator deathExplosion;
	public float detonationDamage;
	public AudioClip[] deathExplosionSound;
	public float deathExplosionSoundDelay;

	public Material deadMaterial;
	public MeshFilter mesh;

	public GameObject[] firePrefab;
	public IntRange fireObjectCount;
	public bool positionFireAtOrigin;

	[fsProperty]
	bool deathParticlesAdded;

	private AudioSource audio;
	[fsProperty]
	private int deathRound;
	[fsProperty]
	private List<PostDeathParticleInfo> postDeathParticles;

    void Awake()
    {
        // Subscribed in Awake so that the resume event reaches this object through the
        // OnResumingMission override.
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
    }

    /// <summary>
    /// The audio source is only looked up when a sound array has entries; otherwise audio stays
    /// null and every play path checks for that.
    /// </summary>
    void Start()
    {
        // if we have a bunch of sounds to use, get the audio source
        if ((damageSound != null && damageSound.Length > 0) ||
            ((deathExplosionSound != null || deathParticlesPrefab != null) && deathExplosionSound.Length > 0))
		{
			audio = GetComponent<AudioSource>();
			if (audio == null)
			{
				Debug.LogWarning(name + " does not have an audio source to make explosion noises!");
			}
		}
	}

    public override void OnResumingMission()
    {
        // if the particle systems have been added, make sure we've simulated the particles
        if (deathParticlesAdded && postDeathParticles != null && postDeathParticles.Count > 0)
        {
            // 75 ms per tick (approx.) - but ticks could be noticeably different, so we use Rounds rather than Ticks or Turn Time, to ensure
            // this synchronises exactly
            int duration = (BattleManager.Instance.Rounds - deathRound) * BattleSimulation.SimulationTicksPerTurn;

            for (int i = 0; i < postDeathParticles.Count; i++)
            {
                PostDeathParticleInfo pi = postDeathParticles[i];

                // reduce the duration of the particle system accordingly
                pi.duration -= duration;

                // if we've expired, just don't regerenate the system
                if (pi.duration > 0)
                {
                    // Recreated paused, so a restored fire shows a settled state instead of
                    // starting from its first frame.
                    CreatePostDeathParticle(pi, true);
                }
            }
        }
    }

	public void HitExplosion(Vector3 pos, float damage) {
		if (damageExplosionPrefab == null || damageExplosionPrefab.Length == 0)
		{
			return;
		}

		GameObject goo = damageExplosionPrefab[RandomEx.Range(0, damageExplosionPrefab.Length)];
		// A null slot in the prefab array skips the visual, but the damage sound below still
		// plays.
		if (goo != null)
		{
			StartCoroutine(_Explosion(goo, pos));
		}
		if (audio != null && damageSound != null && damageSound.Length > 0)
		{
			// The int overload of UnityEngine.Random.Range excludes the max, so this index stays
			// within the array.
			audio.clip = damageSound[UnityEngine.Random.Range(0, damageSound.Length)];
			audio.Play();
		}
	}

	public void ApplyDeathTexture() {
		if (mesh != null && deadMaterial != null)
		{
			MeshRenderer mr = mesh.GetComponent<Renderer>() as MeshRenderer;
			if (mr != null)
			{
                // Recorded before the swap so the recorder receives the material being replaced.
                RecorderAgent.Instance.RecordMaterialChange(mr, mr.material, deadMaterial);

				mr.material = deadMaterial;
			}
		}
	}
	
	public void Detonate()
	{
		// explosion sound
		if (audio != null && deathExplosionSound != null && deathExplosionSound.Length > 0)
		{
            // if we've specified the deathExplosionSoundDelay to not be 0
            // then delay with this amount (otherwise play immediately)
            if (deathExplosionSoundDelay == 0.0f)
            {  
                // no delay, so play now              
                PlayDeathExplosionSound();
            }
            else
            {
                // Invoke looks the method up by name, so renaming PlayDeathExplosionSound makes
                // the delayed sound stop playing without any error.
                Invoke("PlayDeathExplosionSound", deathExplosionSoundDelay);
            }
		}

		// explosion effect (spawns debris/secondary explosions elsewhere)
		if (deathExplosion != null)
		{
			// deathParticlesPrefab is only used when no Detonator is assigned.
			deathExplosion.Explode();
		}
		else if (deathParticlesPrefab) // if there's no death explosion defined, use the particle effect
		{
			ShowDeathParticleAnimation();
		}

		// rather than doing this where the particles are created (which happens in Update()), we test
		// whether we need to do it and perform the logic here, to guarantee no data is destroyed before
		// we've processed it appropriately
		if (!deathParticlesAdded)
		{
			// The guard keeps repeated Detonate calls from adding more fires.
			CreatePostDeathParticles();
		}
	}

    private void PlayDeathExplosionSound()
    {
        // No null check here; the caller checked audio and the sound array before playing or
        // scheduling this.
        audio.clip = deathExplosionSound[UnityEngine.Random.Range(0, deathExplosionSound.Length)];
        audio.Play();
    }

    IEnumerator _Explosion(GameObject prefab, Vector3 pos) {
		// explosion delays (not necessarily used)
		yield return new WaitForSeconds(0.1f);

		// set all the positions and start
		GameObject go = Instantiate(prefab, pos, Quaternion.identity) as GameObject;
		go.transform.parent = transform;
		// Parented so it follows this object; removed after 5 seconds whatever the prefab's own
		// lifetime.
		Destroy(go, 5.0f);
	}

	private void CreatePostDeathParticles()
	{
		// Set even when no fires are created, because the resume path measures elapsed rounds from
		// it.
		deathRound = BattleManager.Instance.Rounds;

		// if no mesh defined, use the transform's position instead
		// then do it the death effect param is greater than zero
		if (fireObjectCount.Max != 0 && (mesh != null || positionFireAtOrigin))
		{
			if (postDeathParticles == null)
			{
				postDeathParticles = new List<PostDeathParticleInfo>();
			}

			int particleCount = RandomEx.Range(fireObjectCount.Min, fireObjectCount.Max);

			for (int i = 0; i < particleCount; i++)
			{
				Vector3 pos = Vector3.zero;
				Quaternion rot = Quaternion.identity;

				if (!positionFireAtOrigin)
				{
					// get a vertex/normal randomly from the mesh
					int index = RandomEx.Range(0, mesh.sharedMesh.vertexCount);

					// point on the surface of the object
					pos = mesh.sharedMesh.vertices[index];

					// direction to point particle effect
					Vector3 normal = mesh.sharedMesh.normals[index];
					// Mesh vertices and normals are in local space, which matches the
					// localPosition and localRotation set on the spawned fire.
					rot = Quaternion.LookRotation(normal);
				}

				// update the timer, so it lingers on the surface after death
				int fireIndex = RandomEx.Range(0, firePrefab.Length);
				// Stored in the same units the resume path subtracts ticks from.
				int duration = RandomEx.Range(150, 275);
                PostDeathParticleInfo pi = new PostDeathParticleInfo()
                {
                    index = fireIndex,
                    localPosition = pos, 
                    localRotation = rot,
                    duration = duration
                };

                postDeathParticles.Add(pi);

                CreatePostDeathParticle(pi, false);
			}
		}

		// Set even when no fires were spawned, so Detonate never tries again.
		deathParticlesAdded = true;
	}

    private void CreatePostDeathParticle(PostDeathParticleInfo pi, bool paused)
    {
        // Positions are local, so the fire stays on the hull as this object moves.
        GameObject particleObj = GameObject.Instantiate(firePrefab[pi.index]);
        particleObj.transform.parent = transform;
        particleObj.transform.localPosition = pi.localPosition;
        particleObj.transform.localRotation = pi.localRotation;

        ParticleSystem particleSys = particleObj.GetComponent<ParticleSystem>();
        ParticleManager.Instance.Add(particleSys, pi.duration, true);

        if (paused)
        {
            // One second of simulation with restart, then paused, so the fire has visible
            // particles without running.
            particleSys.Simulate(1.0f, true);
            particleSys.Pause();
        }
    }

	private void ShowDeathParticleAnimation()
	{
		GameObject go = Instantiate(deathParticlesPrefab, transform.position, transform.rotation) as GameObject;
		go.transform.parent = transform;
		// Lasts deathAnimationDuration seconds and moves with this object.
		Destroy(go, deathAnimationDuration);
	}
}
