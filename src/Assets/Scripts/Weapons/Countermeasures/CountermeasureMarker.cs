/*
 * Shows a sphere sized to a countermeasure radius until the battle simulation starts. Start
 * subscribes to OnStartSimulation and scales the marker; on that event the marker destroys itself.
 * OnDestroy unsubscribes if PubSub still exists.
 */
using UnityEngine;

public class CountermeasureMarker : EventReceiverBehaviour
{
    public float RadiusInMetres;


    public ShipInfo Ship;


    void Start()
    {
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        // Metres map to tenths in scene units; a 50 m radius gives a scale of 5.
        float scaledSize = (RadiusInMetres / 10.0f);
        transform.localScale = new Vector3(scaledSize, scaledSize, scaledSize);
    }


    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
            Manager<PubSub>.Instance.Unsubscribe(this);
    }

    public override void OnStartSimulation()
    {
        Destroy(this.gameObject);
    }
}
