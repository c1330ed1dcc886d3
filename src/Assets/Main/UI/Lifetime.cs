/*
 * Deactivates a game object now or after a number of simulation ticks, optionally switching its
 * renderer off as well. It reports creation and disabling to the recorder when one exists. A
 * delayed Disable stores the countdown and subscribes to OnTick; each tick decrements the
 * countdown, and at zero the object is disabled and unsubscribed. The countdown is serialised with
 * FullSerializer, and OnResumingMission subscribes to ticks again if a countdown is still pending.
 */
using UnityEngine;
using System;
using FullSerializer;

[fsObject]
public class Lifetime : EventReceiverBehaviour
{
    public bool manageRenderer;

    [fsIgnore]
    public Renderer renderer;

    [fsProperty]
    private int disableCountdown;

    void Awake()
    {
        if (RecorderAgent.Instance != null)
        {
            RecorderAgent.Instance.RecordGameObjectLifetimeEvent(this, LifetimeManagegementEvent.Create);
        }
        // If manageRenderer is set and no renderer is assigned, the object's own Renderer is used.
        if (manageRenderer && renderer == null)
        {
            renderer = GetComponent<Renderer>();
        }

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
    }

    public void Disable(int ticks)
    {
        if (manageRenderer && renderer != null)
        {
            // The renderer is hidden at once, even when deactivating the object is delayed.
            renderer.enabled = false;
            if (RecorderAgent.Instance != null)
            {
                RecorderAgent.Instance.RecordGameObjectLifetimeEvent(this, LifetimeManagegementEvent.DisableRenderer);
            }
        }

        // Zero or negative ticks deactivate the object immediately.
        if (ticks > 0)
        {
            disableCountdown = ticks;
            Manager<PubSub>.Instance.Subscribe(GameEvent.OnTick, this);
        }
        else
        {
            gameObject.SetActive(false);
            if (RecorderAgent.Instance != null)
            {
                RecorderAgent.Instance.RecordGameObjectLifetimeEvent(this, LifetimeManagegementEvent.Disable);
            }
        }
    }

    public override void OnResumingMission()
    {
        if (disableCountdown > 0)
        {
            Manager<PubSub>.Instance.Subscribe(GameEvent.OnTick, this);
        }
    }

    public override void OnTick()
    {

        // For example, Disable(3) deactivates the object on the third tick.
        disableCountdown--;
        if (disableCountdown <= 0)
        {
            Disable(0);
            Manager<PubSub>.Instance.DelayedUnsubscribe(this);
        }
    }

    public void EnableImmediate()
    {
        gameObject.SetActive(true);
        if (manageRenderer && renderer != null)
        {
            renderer.enabled = true;
        }
    }

    public void SetRendererEnabled(bool state)
    {
        if (manageRenderer && renderer != null)
        {
            renderer.enabled = state;
        }
    }

    public void DisableImmediate()
    {
        if (manageRenderer && renderer != null)
        {
            renderer.enabled = false;
        }
        gameObject.SetActive(false);
    }

}
