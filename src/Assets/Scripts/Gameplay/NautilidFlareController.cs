/*
 * Scales a lens flare's brightness each frame by camera distance. It turns the flare off when the
 * ship at this object's root is destroyed.
 */
using UnityEngine;

public class NautilidFlareController : EventReceiverBehaviour
{
	public AnimationCurve curve;
	public float maxRange;

	private LensFlare flare;

	void Awake()
	{
		this.flare = GetComponent<LensFlare>();
		if(this.flare == null)
		{
			Debug.LogError(transform.root.name + " does not have a flare");
			this.enabled = false;
		}
	}

	void Start()
	{
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
	}

	void OnDestroy()
	{
		if (Manager<PubSub>.Exists)
			Manager<PubSub>.Instance.Unsubscribe(this);
	}

	public void Stop()
	{
		if(flare != null)
		{
			this.flare.enabled = false;
		}
	}

	public override void OnShipDestroyed(ShipDestroyedEventArgs e)
	{
		if(e.Victim.gameObject == transform.root.gameObject)
		{
			this.flare.enabled = false;
		}
	}
	
	void Update()
	{
		float dist = Vector3.Distance(Camera.main.transform.position, transform.position);
		// Distance is divided by maxRange and clamped, so the curve is read from 0 to 1. With
		// maxRange 100 and the camera 50 units away, it evaluates at 0.5.
		float ratio = Mathf.Clamp01(dist / maxRange);
		float brightness = curve.Evaluate(ratio);
		this.flare.brightness = brightness;
	}
}
