/*
 * Renders a beam effect from a source transform to a target transform or point, parenting itself
 * to the source and destroying itself after the given duration. Glow quads and the flickering core
 * colour last only for glowDuration, after which the beam draws on without them.
 */
using UnityEngine;
using System;

public class BeamController : WeaponController
{
	public bool Stun = false;
    public int StunDurationRounds = 0;

	public EffectSettings settings;

    public Transform sourceQuad;
    public Transform hitQuad;
    public float glowDuration;

	bool track;
	bool animateColor;
	LineRenderer[] lineRenderers;

	// Use this for initialization
	void Start ()
	{
		lineRenderers = GetComponentsInChildren<LineRenderer>();
		animateColor = true;
		Invoke ("StopColorAnimation", glowDuration);
	}

	public void ShowBeam(Transform from, Transform to, float duration)
	{
        track = true;
        hitQuad.gameObject.SetActive(true);
		this.transform.parent = from;
		this.transform.localPosition = Vector3.zero;
		settings.Target = to.gameObject;
		// The rotation faces from the target back toward the source.
		settings.transform.rotation = Quaternion.LookRotation(from.position - to.position);
        Invoke("DeactivateGlow", glowDuration);
		Destroy(this.gameObject, duration);
	}

	public void ShowBeam(Transform from, Vector3 to, float duration)
	{
        hitQuad.gameObject.SetActive(false);
        track = false;
		this.transform.parent = from;
		this.transform.localPosition = Vector3.zero;
		// A point target gets a temporary object with a unit box collider as the effect's target,
		// destroyed together with the beam.
		GameObject go = new GameObject("_dummy");
		go.transform.position = to;
		BoxCollider box= go.AddComponent<BoxCollider>();
		box.size = Vector3.one;
		settings.Target = go;
		settings.transform.rotation = Quaternion.LookRotation(from.position - to);
        Invoke("DeactivateGlow", glowDuration);
		Destroy(go, duration);
		Destroy(this.gameObject, duration);
	}

    void DeactivateGlow()
    {
        track = false;
        sourceQuad.gameObject.SetActive(false);
        hitQuad.gameObject.SetActive(false);
    }

	void StopColorAnimation()
	{
		animateColor = false;
	}

	void Update()
	{
		if (animateColor)
		{
			foreach (LineRenderer r in lineRenderers)
			{
				// Reading material gives each renderer its own material instance, and the core
				// strength is redrawn between 4 and 5 every frame.
				r.material.SetFloat("_CoreStrength", UnityEngine.Random.RandomRange(4f, 5.0f));
			}
		}
		if (track)
		{
            hitQuad.position = settings.Target.transform.position;
		}
	}
}
