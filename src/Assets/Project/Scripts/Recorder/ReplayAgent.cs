/*
 * Replays the last round captured by the sibling RecorderAgent, stepping through its events tick
 * by tick in a coroutine and sending each event to a handler by its type. Before playback it puts
 * materials and managed game objects back into their pre-round state. Tick-0 events are then
 * applied at once, and later ticks follow at about 0.1 scaled seconds apiece. Restart sets a flag
 * that stops the running replay after its current tick, waits for the busy flag to clear, and then
 * starts a fresh replay. OnStartReplay and OnEndReplay are published through PubSub around
 * playback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(RecorderAgent))]
public class ReplayAgent : MonoBehaviour {

    /// <summary>
    /// Set to the last ReplayAgent that ran Awake.
    /// </summary>
    public static ReplayAgent Instance;

    private RecorderAgent recorder;
    /// <summary>
    /// Particle systems touched during the replay, collected so they can all be paused when
    /// playback ends. The list is cleared at the start of each replay.
    /// </summary>
    private List<ParticleSystem> particles;

    /// <summary>
    /// Current replay tick, exposed as Ticks. It counts up from 0 and reaches
    /// SimulationTicksPerTurn + 1 when a replay runs to the end.
    /// </summary>
    private int tick;
    private bool isBusy;
    private bool restart;

    public int Ticks
    {
        get { return tick; }
    }

    public bool IsBusy
    {
        // Also reports busy while a restart is pending, so nothing new starts in the gap between
        // the old replay ending and the restart beginning.
        get { return isBusy || restart; }
        private set { isBusy = value; }
    }

    public bool Restarting
    {
        get { return restart; }
    }

    private void Awake() {
        Instance = this;
    }

    private void Start() {
        recorder = GetComponent<RecorderAgent>();
        particles = new List<ParticleSystem>(100);
    }

    /// <summary>
    /// Starts replaying recorder.LastRound at the given time scale. Returns false, leaving
    /// Time.timeScale untouched, when a replay or restart is already in progress or nothing has
    /// been recorded.
    /// </summary>
    public bool ReplayLastRound(float speed) {
        if (restart || isBusy) {
            return false;
        }

        if (recorder.LastRound != null) {
            Time.timeScale = speed;
            StartCoroutine(_Replay(recorder.LastRound));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ignored while a restart is already pending. Resetting Time.timeScale to 1 makes the running
    /// replay's scaled waits pass at normal speed while it winds down.
    /// </summary>
    public void Restart(float initialSpeed) {
        if (restart) {
            return;
        }
        Time.timeScale = 1; // RESET
        restart = true;
        StartCoroutine(_Restart(initialSpeed));
    }

    private IEnumerator _Restart(float initialSpeed) {

        // The running replay sees restart set and breaks after its current tick. This loop waits
        // until that replay has cleared isBusy, then waits one more frame.
        while (isBusy) {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();   // just to make sure

        // restart must be false before _Replay runs, because its tick loop breaks as soon as it
        // sees the flag.
        restart = false;
        Time.timeScale = initialSpeed;
        StartCoroutine(_Replay(recorder.LastRound));
    }

    private IEnumerator _Replay(ReplayRound round) {
        IsBusy = true;

        // publish event
        Manager<PubSub>.Instance.Publish(GameEvent.OnStartReplay, null);

        tick = 0;
        // Materials and managed objects are reverted before any event is replayed, so the round
        // starts from the state it was recorded in.
        RestoreMaterials(round);
        particles.Clear();
        ParticleManager.Instance.StartReplay();
        RevertManagedGameObjects(round);

        // idx walks round.Events once, in list order. The loops below rely on events being stored
        // in non-decreasing TickNo order: once an event with a tick lower than the current one is
        // reached, it and every event after it are never processed.
        int idx = 0;

        // initial state
        while (idx < round.Events.Count && round.Events[idx].TickNo == 0)
        {
            ProcessEvent(round.Events[idx]);
            idx++;
        }
        tick++;

        // Waits for the end of the frame before tick 1 is applied.
        yield return new WaitForEndOfFrame();

        while (tick <= BattleSimulation.SimulationTicksPerTurn)
        {
            // Each tick is paced to about 0.1 scaled seconds by subtracting the time spent
            // processing it from the wait. At a time scale of 0.25, that 0.1 second wait lasts 0.4
            // real seconds.
            float startTime = Time.time;
            while (idx < round.Events.Count && round.Events[idx].TickNo == tick)
            {
                ProcessEvent(round.Events[idx]);
                idx++;
            }
            tick++;

            // A pending restart ends playback after the current tick's events have been applied.
            if (restart)
            {
                break;
            }

            float deltaTime = 0.1f;
            float elapsed = Time.time - startTime;
            deltaTime -= elapsed;
            yield return new WaitForSeconds(deltaTime);
        }

        // pausing any particle system left from the replay
        Time.timeScale = 1;
        // Time scale returns to 1, and every collected particle system is paused so effects left
        // over from the replay stay frozen.
        foreach (var p in particles)
        {
            p.Pause();
        }

        yield return new WaitForSeconds(0.1f);

        // OnEndReplay is not published when a restart cut the replay short, because a new replay
        // follows.
        if (!restart)
        {
            // publish event
            Manager<PubSub>.Instance.Publish(GameEvent.OnEndReplay, null);
        }

        // Cleared last, since _Restart polls this flag before starting the next replay.
        IsBusy = false;
    }

    /// <summary>
    /// Switches on EventType and casts to the matching event class. Each subclass constructor sets
    /// its own type, which keeps the casts consistent. Event types with no case here are ignored.
    /// </summary>
    private void ProcessEvent(ReplayEventBase e)
    {
        switch(e.EventType)
        {
            case ReplayEventType.Motion:
                // After tick 0, a motion event is animated over several frames by its own
                // coroutine. At tick 0 the transform is set directly.
                if (e.TickNo > 0)
                {
                    StartCoroutine(_ReplayMovement((MotionReplayEvent)e));
                }
                else
                {
                    MotionReplayEvent me = (MotionReplayEvent)e;
                    me.Transform.position = me.Position;
                    me.Transform.rotation = me.Rotation;
                }
                break;

            case ReplayEventType.ChangeMaterial:
                ChangeMaterial((ChangeMaterialEvent)e);
                break;

            case ReplayEventType.WeaponFire:
                ReplayWeapon((WeaponFireEvent)e);
                break;

            case ReplayEventType.ActivateDetonator:
                ActivateDetonator((ActivateDetonatorEvent)e);
                break;

            case ReplayEventType.LaunchMissile:
                ReplayMissileLaunch((LaunchMissileEvent)e);
                break;

            case ReplayEventType.DetonateMissile:
                ReplayMissileDetonation((DetonateMissileEvent)e);
                break;

            case ReplayEventType.ParticleSystemEvent:
                ReplayParticles((ParticleSystemEvent)e);
                break;

            case ReplayEventType.GameObjectEvent:
                {
                    ReplayGameObject((GameObjectLifetimeEvent)e);
                    break;
                }

            case ReplayEventType.Trail:
                ReplayTrail((TrailEvent) e);
                break;

            case ReplayEventType.Forcefield:
                ReplayForcefield((ForcefieldEvent)e);
                break;

            case ReplayEventType.Mist:
                ReplayMist((MistEvent)e);
                break;

            case ReplayEventType.DamageIndicator:
                ReplayDamageIndicator((DamageIndicatorEvent)e);
                break;

            case ReplayEventType.Lightning:
                ReplayLightning((LightningEvent)e);
                break;
        }
    }

    /// <summary>
    /// Activates the object if needed, then interpolates from its current pose to the recorded one.
    /// t grows by 10 × deltaTime per frame, so the move takes about 0.1 scaled seconds, the length
    /// of one tick. The final assignment puts the object exactly on the target even if t overshoots
    /// 1.
    /// </summary>
    private IEnumerator _ReplayMovement(MotionReplayEvent e)
    {
        if (!e.Transform.gameObject.activeSelf)
        {
            e.Transform.gameObject.SetActive(true);
        }
        float t = 0;
        Vector3 startPos = e.Transform.position;
        Quaternion startRot = e.Transform.rotation;
        do
        {
            e.Transform.position = Vector3.Lerp(startPos, e.Position, t);
            e.Transform.rotation = Quaternion.Lerp(startRot, e.Rotation, t);

            yield return new WaitForEndOfFrame();

            t += Time.deltaTime * 10f;
        } while (t <= 1f);

        e.Transform.position = e.Position;
        e.Transform.rotation = e.Rotation;
    }

    /// <summary>
    /// Applies OldMaterial from every ChangeMaterial event in list order and skips events whose
    /// renderer is null.
    /// </summary>
    private void RestoreMaterials(ReplayRound round)
    {
        var evList = from x in round.Events where x.EventType == ReplayEventType.ChangeMaterial select x;
        foreach (ChangeMaterialEvent e in evList.Cast<ChangeMaterialEvent>())
        {
            if (e.MeshRenderer != null)
            {
                e.MeshRenderer.material = e.OldMaterial;
            }
        }
    }

    private void ChangeMaterial(ChangeMaterialEvent e)
    {
        if (e.MeshRenderer == null)
        {
            Debug.LogWarning("[REPLAY] Change material: renderer is null at index ");
            return;
        }
        e.MeshRenderer.material = e.NewMaterial;
    }

    /// <summary>
    /// Only explosive projectiles and beams are visualised; other weapon categories produce
    /// nothing.
    /// </summary>
    private void ReplayWeapon(WeaponFireEvent e)
    {
        switch (e.Weapon.Category)
        {
            case WeaponCategory.ExplosiveProjectile:
                e.Weapon.VisualiseProjectile(e.EndPoint, e.Hit);
                break;

            case WeaponCategory.Beam:
                e.Weapon.VisualiseBeam(e.Target, e.EndPoint, e.Hit);
                break;
        }
    }

    private void ActivateDetonator(ActivateDetonatorEvent e)
    {
        e.Explosions.Detonate();
    }

    private void ReplayMissileLaunch(LaunchMissileEvent e)
    {
        // A missile that was inactive is activated and its first child MeshRenderer is enabled. In
        // either case the missile is placed at its launch position and rotation.
        if (!e.MissileObject.activeSelf)
        {
            e.MissileObject.SetActive(true);

            MeshRenderer r = e.MissileObject.GetComponentInChildren<MeshRenderer>();
            r.enabled = true;
        }
        e.MissileObject.transform.position = e.StartPosition;
        e.MissileObject.transform.rotation = e.StartRotation;
    }

    private void ReplayMissileDetonation(DetonateMissileEvent e)
    {
        // Detonate missile without physics simulation
        e.MissileObject.Detonate(true);
    }


    /// <summary>
    /// Enable and Snaphot both register the system in particles so it gets paused at the end.
    /// Disable only stops emission, so live particles play out. A MissingReferenceException, which
    /// Unity raises for destroyed objects, is logged and the event is skipped.
    /// </summary>
    private void ReplayParticles(ParticleSystemEvent e)
    {
        // activate particle system
        try
        {
            switch (e.LifetimeEventType)
            {
                case LifetimeManagegementEvent.Enable:
                    {
                        e.ParticleSystem.gameObject.SetActive(true);
                        if (!particles.Contains(e.ParticleSystem))
                        {
                            particles.Add(e.ParticleSystem);
                        }
                    }
                    break;

                case LifetimeManagegementEvent.Snaphot:
                    {
                        // Restores the first ParticlesCount recorded particles and the system's
                        // time, then resumes emission and playback from that point.
                        e.ParticleSystem.SetParticles(e.Particles, e.ParticlesCount);
                        e.ParticleSystem.time = e.Time;

                        e.ParticleSystem.enableEmission = true;
                        e.ParticleSystem.Play();

                        if (!particles.Contains(e.ParticleSystem))
                        {
                            particles.Add(e.ParticleSystem);
                        }
                    }
                    break;

                case LifetimeManagegementEvent.Disable:
                    e.ParticleSystem.enableEmission = false;
                    break;
            }
        }
        catch (MissingReferenceException ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Walks the events from last to first and applies the opposite of each GameObjectEvent, so the
    /// earliest event's inverse runs last and decides the starting state. For example, if an object
    /// was enabled at tick 5 and disabled at tick 20, reverting tick 20 enables it and reverting
    /// tick 5 then disables it, which matches its state before the round.
    /// </summary>
    private void RevertManagedGameObjects(ReplayRound round)
    {
        for (int i = round.Events.Count - 1; i >= 0; i--)
        {
            if (round.Events[i].EventType != ReplayEventType.GameObjectEvent)
            {
                continue;
            }

            GameObjectLifetimeEvent e = (GameObjectLifetimeEvent)round.Events[i];
            switch (e.LifetimeEventType)
            {
                case LifetimeManagegementEvent.Enable:
                    {
                        // revert: instead of enabling the game object, we disable it
                        e.GameObject.DisableImmediate();
                        break;
                    }

                case LifetimeManagegementEvent.Disable:
                    {
                        // revert: instead of disabling the game object, we re-enable it
                        e.GameObject.EnableImmediate();
                        break;
                    }

                case LifetimeManagegementEvent.DisableRenderer:
                    {
                        // revert: restore the renderer
                        e.GameObject.SetRendererEnabled(true);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Forward counterpart of RevertManagedGameObjects, applying each lifetime change as it was
    /// recorded.
    /// </summary>
    private void ReplayGameObject(GameObjectLifetimeEvent e)
    {
        switch (e.LifetimeEventType)
        {
            case LifetimeManagegementEvent.Enable:
                e.GameObject.EnableImmediate();
                break;

            case LifetimeManagegementEvent.Disable:
                e.GameObject.DisableImmediate();
                break;

            case LifetimeManagegementEvent.DisableRenderer:
                e.GameObject.SetRendererEnabled(false);
                break;
        }
    }

    private void ReplayTrail(TrailEvent e)
    {
        e.Trail.SetPoints(e.Points);
    }

    private void ReplayForcefield(ForcefieldEvent e)
    {
        e.Forcefield.OnHit(e.Position);
    }

    private void ReplayMist(MistEvent e)
    {
        e.MistTransform.position = e.Position;
        e.MistTransform.localScale = e.Scale;
    }

    private void ReplayDamageIndicator(DamageIndicatorEvent e)
    {
        // The overload that takes bonus damage is used only when BonusDamage is positive.
        if (e.BonusDamage > 0)
        {
            DamageMarker.Instance.Add(e.Origin, e.BaseDamage, e.BonusDamage, e.Color);
        }
        else
        {
            DamageMarker.Instance.Add(e.Origin, e.BaseDamage, e.Color);
        }
    }

    private void ReplayLightning(LightningEvent e)
    {
        // Each lightning event spawns a new instance of Prefab at From's position, then calls Fire
        // on its Lightning component with From, To and Duration.
        GameObject lightningObj = (GameObject)Instantiate(e.Prefab, e.From.position, Quaternion.identity);
        Lightning l = lightningObj.GetComponent<Lightning>();
        l.Fire(e.From, e.To, e.Duration);
    }

}
