/*
 * Spins the planet and cloud transforms about their up axes only while a simulation runs, switched
 * on and off by PubSub start and end events.
 */
using UnityEngine;

public class Novus : EventReceiverBehaviour {
	
	public Transform planet;
	public Transform clouds;
	public float planetRotateSpeed = 0.1f;
	public float cloudRotateSpeed = 0.08f;

	private bool rotate;

	// Use this for initialization
	void Start () {
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
		rotate=false;
	}

    void OnDestroy() {
        if (Manager<PubSub>.Exists) {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public override void OnStartSimulation() {
		this.rotate=true;
	}

    public override void OnEndSimulation() {
		this.rotate=false;
	}

	void Update(){
		if (rotate){
			// The speeds are in degrees per second, and the different defaults let the clouds
			// drift against the planet.
			planet.Rotate(Vector3.up, Time.deltaTime*planetRotateSpeed);
			clouds.Rotate(Vector3.up, Time.deltaTime*cloudRotateSpeed);
		}
	}

}
