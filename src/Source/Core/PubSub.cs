/*
 * Routes game events from publishers to subscribed receivers. Each event keeps its own receiver
 * list sorted by ascending Order. Publish walks that list and calls the matching virtual method
 * through InvokeReceiver. Removals queued with DelayedUnsubscribe take effect at the start of the
 * next Publish, before any dispatch. In this document, Repairbot and RecorderAgent subscribe in
 * Awake or Start, and Repairbot unsubscribes when destroyed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This class will manage messages between MonoBehaviour classes. This approach helps to avoid
/// hard-coded references between classes and help to keep the game expandable because we know what
/// classes are listening to certain events.
/// Events will be received in a certain order from components with the lower <see cref="EventReceiverBehaviour.Order"/>
/// value. This allows us to control the order in which each component is updated/processed.
/// </summary>
public class PubSub : MonoBehaviour
{
    /// <summary>
    /// Receiver list per event, replaced with a freshly sorted copy after each new subscription.
    /// </summary>
    Dictionary<GameEvent, List<EventReceiverBehaviour>> _subscribers;
    /// <summary>
    /// Receivers queued by DelayedUnsubscribe; the capacity of 10 only presizes the list.
    /// </summary>
    List<EventReceiverBehaviour> _subscribersToRemove;

    void Awake()
    {
        Debug.Log("PubSub is awake");
        _subscribers = new Dictionary<GameEvent, List<EventReceiverBehaviour>>();
        _subscribersToRemove = new List<EventReceiverBehaviour>(10);
    }

    /// <summary>
    /// Once destroyed the dictionary is null, so this instance must not be used for Subscribe,
    /// Unsubscribe or Publish afterwards.
    /// </summary>
    void OnDestroy()
    {
        _subscribers = null;
    }

    /// <summary>
    /// Add a new subscription.
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="eb"></param>
    public void Subscribe( GameEvent eventName, EventReceiverBehaviour eb )
    {
        if ( !_subscribers.ContainsKey( eventName ) )
        {
            _subscribers.Add( eventName, new List<EventReceiverBehaviour>() );
        }

        // A repeated subscription to the same event is ignored, so a receiver is called at most
        // once per Publish.
        if ( !_subscribers[ eventName ].Contains( eb ) )
        {
            _subscribers[ eventName ].Add( eb );

            // LINQ OrderBy is stable, so equal Orders keep subscription order: A(0), B(0), C(-1)
            // subscribed in that order dispatch as C, A, B.
            _subscribers[ eventName ] = _subscribers[ eventName ].OrderBy( x => x.Order ).ToList();
        }
    }

    /// <summary>
    /// Subscriptions will the removed at the beginning of the next frame.
    /// </summary>
    public void DelayedUnsubscribe( EventReceiverBehaviour eb )
    {
        // The receiver stays in every list until the next Publish of any event removes it.
        _subscribersToRemove.Add( eb );
    }

    /// <summary>
    /// Remove a subscription.
    /// </summary>
    /// <param name="eb"></param>
    public void Unsubscribe( EventReceiverBehaviour eb )
    {
        // Removes the receiver from every event's list; List.Remove does nothing when it is
        // absent.
        foreach ( var sub in _subscribers.Values)
        {
            sub.Remove(eb);

            sub.OrderBy(x => x.Order);
        }
    }

    /// <summary>
    /// Remove all subscriptions.
    /// </summary>
    public void UnSubscribeAll()
    {
        _subscribers.Clear();
        _subscribersToRemove.Clear();
    }

    /// <summary>
    /// Publishes events to all listening receivers.
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="param"></param>
    public void Publish( GameEvent eventName, object param )
    {
        // Queued removals are applied first, so a receiver queued during an earlier dispatch is
        // not called for this event.
        if ( _subscribersToRemove.Count > 0 )
        {
            foreach ( var sub in _subscribersToRemove )
            {
                this.Unsubscribe( sub );
            }
            _subscribersToRemove.Clear();
        }

        if ( _subscribers.ContainsKey( eventName ) )
        {
            int i = 0;
            // The list and its Count are read again on every pass, so a Subscribe during dispatch,
            // which swaps in a new sorted list, is seen from the current index on.
            while ( i < _subscribers[ eventName ].Count )
            {
                var receiver = _subscribers[ eventName ][ i ];
                // Unity's overloaded null check also treats destroyed components as null, so
                // destroyed receivers left in the list are skipped.
                if ( receiver != null )
                {
                    // Only MissingReferenceException is caught; any other exception from a handler
                    // leaves the loop and reaches the caller, so later receivers miss the event.
                    try
                    {
                        this.InvokeReceiver( receiver, eventName, param );
                    }
                    catch ( MissingReferenceException ex )
                    {
                        Debug.LogError( "Error raising event : " + eventName.ToString() );
                        Debug.LogException( ex, this.gameObject );
                    }
                }

                i++;
            }
        }
    }

    /// <summary>
    /// Casts param to the type each handler takes: a param of the wrong type throws
    /// InvalidCastException, and a null param for an int, float or bool event throws
    /// NullReferenceException when unboxed.
    /// </summary>
    private void InvokeReceiver( EventReceiverBehaviour receiver, GameEvent eventName, object param )
    {
        switch ( eventName )
        {
            case GameEvent.OnWeaponFired:
                receiver.OnWeaponFired( (WeaponInfo)param );
                break;
            case GameEvent.OnScenarioStarting:
                receiver.OnScenarioStarting();
                break;
            case GameEvent.OnScenarioEnded:
                receiver.OnScenarioEnded( (ScenarioEndedEventArgs)param );
                break;
            case GameEvent.OnChangeActiveShip:
                receiver.OnChangeActiveShip( (ShipInfo)param );
                break;
            case GameEvent.OnShipDamaged:
                receiver.OnShipDamaged( (ShipDamagedEventArgs)param );
                break;
            case GameEvent.OnShipDestroyed:
                receiver.OnShipDestroyed( (ShipDestroyedEventArgs)param );
                break;
            case GameEvent.OnShipDestroyedByFlagship:
                receiver.OnShipDestroyedByFlagship( (ShipInfo)param );
                break;
            case GameEvent.OnShipSelectorShipChanged:
                receiver.OnShipSelectorShipChanged( (ShipInfo)param );
                break;
            case GameEvent.OnRequestEndTurn:
                receiver.OnRequestEndTurn();
                break;
            case GameEvent.OnMissileLaunched:
                receiver.OnMissileLaunched( (Missile)param );
                break;
            case GameEvent.OnMissileDetonate:
                receiver.OnMissileDetonate( (Missile)param );
                break;
            case GameEvent.OnShipCreated:
                receiver.OnShipCreated( (GameObject)param );
                break;
            case GameEvent.OnStartSimulation:
                receiver.OnStartSimulation();
                break;
            case GameEvent.OnEndSimulation:
                receiver.OnEndSimulation();
                break;
            case GameEvent.OnStartTeamUpdates:
                receiver.OnStartTeamUpdates( (int)param );
                break;
            case GameEvent.OnCollisionDetected:
                receiver.OnCollisionDetected( (CollisionEventArgs)param );
                break;
            case GameEvent.OnCollisionEnded:
                receiver.OnCollisionEnded( (CollisionEventArgs)param );
                break;
            case GameEvent.OnMusicVolumeChanged:
                receiver.OnMusicVolumeChanged( (float)param );
                break;

            case GameEvent.OnCloseOptions:
                receiver.OnCloseOptions();
                break;

            case GameEvent.OnOptionSelected:
                receiver.OnOptionSelected( (int)param );
                break;

            case GameEvent.OnOpeningCinematicComplete:
                receiver.OnOpeningCinematicComplete();
                break;

            case GameEvent.OnTutorialSequenceComplete:
                receiver.OnTutorialSequenceComplete( (string)param );
                break;

            case GameEvent.OnDronesLaunched:
                receiver.OnDronesLaunched();
                break;

            case GameEvent.OnCountermeasureLaunched:
                receiver.OnCountermeasuresLaunched( (Countermeasures)param );
                break;

            case GameEvent.OnStartFleetLoadout:
                receiver.OnStartFleetLoadout();
                break;

            case GameEvent.OnStartHub:
                receiver.OnStartHub();
                break;

            case GameEvent.OnStartCrewSkills:
                receiver.OnStartCrewSkills();
                break;

            case GameEvent.OnSelectCrewMember:
                receiver.OnSelectCrewMember();
                break;

            case GameEvent.OnDronesDocked:
                receiver.OnDronesDocked( (GameObject)param );
                break;

            case GameEvent.OnNewObjective:
                receiver.OnNewObjective( (int)param );
                break;

            case GameEvent.OnFailedObjective:
                receiver.OnFailedObjective( (int)param );
                break;

            case GameEvent.OnInputAllowedChanged:
                receiver.OnAllowInputChanged( (bool)param );
                break;

            case GameEvent.OnTick:
                receiver.OnTick();
                break;

            case GameEvent.OnStartReplay:
                receiver.OnStartReplay();
                break;

            case GameEvent.OnEndReplay:
                receiver.OnEndReplay();
                break;

            case GameEvent.OnUnlockCrewMember:
                receiver.OnUnlockCrewMember( (string)param );
                break;

            case GameEvent.OnCompleteHub:
                receiver.OnCompleteHub( (int)param );
                break;

            case GameEvent.OnResumingMission:
                receiver.OnResumingMission();
                break;

            // An event with no case here is logged and no receiver is called.
            default:
                Debug.LogError( "Not handler for event : " + eventName );
                break;
        }
    }
}
