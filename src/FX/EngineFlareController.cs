/*
 * Every physics step, sets the brightness of all child lens flares from the camera's distance,
 * passed through range and sizeCurve. When the ship uses energy distribution, pending propulsion
 * power is added. Each flare's colour flickers at a random 70–99% of its original colour, which is
 * captured in Awake. Stop disables all the flares.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class EngineFlareController : MonoBehaviour
{
    public FloatRange range;
    public AnimationCurve sizeCurve;

    LensFlare[] flares;
    Color[] color;
    ShipInfo ship;

    void Awake()
    {
        flares = GetComponentsInChildren<LensFlare>();
        // Base colours are cached so the random flicker always scales the original colour rather
        // than compounding on the last frame's value.
        color = new Color[flares.Length];
        for (int i = 0; i < flares.Length; i++)
            color[i] = flares[i].color;
        ship = GetComponent<ShipInfo>();
    }

    void FixedUpdate()
    {
        float d = Vector3.Distance(transform.position, Camera.main.transform.position);
        float t = range.T(d);
        float s = sizeCurve.Evaluate(t);

        if (ship != null && ship.UseEnergyDistribution)
        {
            // For example, a curve value of 1 with pending power 2 gives 0.8 + 0.4 = 1.2.
            s *= 0.8f;
            s += ship.PendingPropulsionPower/5.0f;
        }

        for (int i = 0; i < flares.Length; i++)
        {
            LensFlare f = flares[i];
            f.brightness = s;
            float ft = Random.Range(0.7f, 0.99f);
            // This constructor gives alpha 1, so any original alpha is not kept.
            Color c = new Color(color[i].r*ft, color[i].g*ft, color[i].b*ft);
            f.color = c;
        }
    }

    public void Stop()
    {
        if (flares != null)
        {
            foreach (LensFlare flare in flares)
                flare.enabled = false;
        }
    }
}
