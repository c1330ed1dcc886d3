/*
 * Adds and removes smoke particle systems on a ship as its health changes. When the life points
 * differ from the last seen value and the ship is alive, Tick adds or removes emitters to reach
 * the count from CalculateRequiredSmoke. PubSub events pause and resume the emitters with the
 * simulation. The ship's destruction starts a coroutine that removes the remaining smoke one
 * emitter at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SmokeController : EventReceiverBehaviour, IBattleCommandExecutor {
	#region Public Component Fields
	public GameObject[] smokePrefabs;
	public int MaxSmokeSystems;
	public MeshFilter meshFilter;
	#endregion

	#region Private Fields
	private List<ParticleSystem> smokeSources;
	private ShipInfo shipInfo;
	private float lifePointsPerSmoke;
	private float lastHealth;
	private bool paused;
	#endregion

	#region Unity Event Handling
	void Start() {
		// Need to track ship damage to turn on or off
		// smoke emitters.
		shipInfo = GetComponent<ShipInfo>();
		smokeSources = new List<ParticleSystem>();
		lifePointsPerSmoke = shipInfo.MaxLifePoints / (MaxSmokeSystems + 1);
		// Starting from the maximum means Tick does nothing until the life points first differ
		// from it.
		lastHealth = shipInfo.MaxLifePoints;
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
		if(BattleSimulation.Instance != null) {
			BattleSimulation.Instance.RegisterAuxillaryExecutor(this);
		}
		// Starts paused, so the destruction countdown does not advance until OnStartSimulation.
		paused = true;
	}

	void OnDestroy() {
		if (Manager<PubSub>.Exists) {
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}
	#endregion

	#region Event Processing - PubSub
	public override void OnShipDestroyed (ShipDestroyedEventArgs e) {
		if(e.Victim == shipInfo) {
			StartCoroutine(_StopAllSmoke());
		}
	}
	public override void OnEndSimulation ()
	{
		paused = true;
		foreach(var smoke in smokeSources) {
			smoke.Pause();
		}
	}
	public override void OnStartSimulation ()
	{
		paused = false;
		foreach(var smoke in smokeSources) {
			smoke.Play();
		}
	}
	#endregion

	#region IBattleCommandExcutor
	public ShipInfo Ship {
		get;
		set;
	}
	public bool Complete {
		get;
		set;
	}
	public void Cancel() {
		
	}
	public void Tick() {
		if(lastHealth != shipInfo.LifePoints && shipInfo.IsAlive) {
			int requiredSmoke = CalculateRequiredSmoke(shipInfo.LifePoints / shipInfo.MaxLifePoints);
			int smokeRequired = requiredSmoke - smokeSources.Count;
			// A positive difference adds emitters and a negative one removes them; a difference of
			// 0 leaves the set unchanged.
			if(smokeRequired > 0) {
				AddSmoke(smokeRequired);
			} else if(smokeRequired < 0) {
				RemoveSmoke(-smokeRequired);
			}
		
			lastHealth = shipInfo.LifePoints;
		}
	}
	#endregion

	#region Private Methods
	private void AddSmoke(int newSmokeCount) {
		Debug.Log ("add new smoke on " + name + " : " + newSmokeCount);
		for(int i = 0; i < newSmokeCount; ++i) {
			if(smokeSources.Count < MaxSmokeSystems) {
				Vector3 pos = Vector3.zero;
				Quaternion rot = Quaternion.identity;
				// Each emitter spawns at a random vertex of the mesh, converted to world space and
				// rotated to face away from the ship's origin.
				int index = RandomEx.Range(0,meshFilter.mesh.vertexCount);
				pos = meshFilter.mesh.vertices[index];
				pos = transform.TransformPoint(pos);
				rot = Quaternion.LookRotation(pos - transform.position);
				GameObject smokeInstance = Instantiate(smokePrefabs[RandomEx.Range(0,smokePrefabs.Length)], pos, rot) as GameObject;
				ParticleSystem ps = smokeInstance.GetComponent<ParticleSystem>();
				smokeInstance.transform.parent = transform;
				smokeSources.Add(ps);
						
				ParticleManager.Instance.Add(ps, int.MaxValue, true);
			}
		}
	}
	
	private void RemoveSmoke(int smokeToRemove) {
		for(int i = 0; i < smokeToRemove; ++i) {
			if(smokeSources.Count > 0) {
				int index = RandomEx.Range(0,smokeSources.Count);
				ParticleManager.Instance.Stop(smokeSources[index], 75);
				smokeSources.RemoveAt(index);
			}
		}
	}
	
	IEnumerator _StopAllSmoke() {
		Debug.Log ("stop all smoke on " + name);
		do {
			float counter = RandomEx.Range(1,5);
			// Time accrues only while unpaused, but the loop still yields every frame so it can
			// resume once the simulation restarts.
			while(counter > 0) {
				if(!paused)
					counter -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			RemoveSmoke(1);
		} while(smokeSources.Count > 0);
	}
	
	/// <summary>
	/// Above half health no smoke is needed; below it the count rises linearly to MaxSmokeSystems
	/// at zero. With MaxSmokeSystems 4 and healthPC 0.3, (1 - 0.6) * 4 = 1.6 rounds up to 2; at
	/// exactly 0.5 the result is 0.
	/// </summary>
	private int CalculateRequiredSmoke(float healthPC) {
		if(healthPC > 0.5f) {
			return 0;
		} else {
			return Mathf.CeilToInt((1f - Mathf.Clamp01(healthPC) * 2f) * MaxSmokeSystems);
		}
	}
	#endregion
}
