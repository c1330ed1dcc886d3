/*
 * Gives event-receiving components one base type with an empty virtual handler per game event, so
 * a subclass overrides only the events it needs and any other call does nothing. A receiver
 * subscribes itself through Manager<PubSub> and overrides the matching handler, as the explosion
 * component does in Awake for OnResumingMission.
 */
using UnityEngine;

public class EventReceiverBehaviour : MonoBehaviour {

	/// <summary>
	/// Returns 0 unless a subclass overrides it; nothing in this class reads the value.
	/// </summary>
	public virtual int Order {
		get { return 0; }
	}

	/// <summary>
	/// Every handler here has an empty body, so an override needs no base call and an event a
	/// subclass does not override is silently ignored.
	/// </summary>
	public virtual void OnWeaponFired(WeaponInfo weaponInfo) {
	}

	public virtual void OnScenarioStarting()
	{
	}

	public virtual void OnScenarioEnded(ScenarioEndedEventArgs args)
	{
	}

	public virtual void OnChangeActiveShip(ShipInfo shipInfo)
	{
	}

	public virtual void OnShipDamaged(ShipDamagedEventArgs args)
	{
	}

	public virtual void OnShipDestroyed(ShipDestroyedEventArgs args)
	{
	}

	public virtual void OnShipDestroyedByFlagship(ShipInfo ship)
	{
	}
	
	public virtual void OnShipSelectorShipChanged(ShipInfo newShip)
	{
	}

	public virtual void OnRequestEndTurn()
	{
	}

	public virtual void OnMissileLaunched(Missile missile)
	{
	}

	public virtual void OnMissileDetonate(Missile missile)
	{
	}

	public virtual void OnShipCreated(GameObject shipObject)
	{
	}

	public virtual void OnStartSimulation()
	{
	}

	public virtual void OnEndSimulation()
	{
	}

	public virtual void OnStartTeamUpdates(int round)
	{
	}

	public virtual void OnCollisionDetected(CollisionEventArgs args)
	{
	}

	public virtual void OnCollisionEnded(CollisionEventArgs args)
	{
	}

	public virtual void OnMusicVolumeChanged(float newVol)
	{
	}

	public virtual void OnCloseOptions()
	{
	}

	public virtual void OnOptionSelected(int optionId)
	{
	}

	public virtual void OnOpeningCinematicComplete()
	{
	}

	public virtual void OnTutorialSequenceComplete(string sequenceName)
	{
	}

	public virtual void OnDronesLaunched()
	{
	}

	public virtual void OnCountermeasuresLaunched(Countermeasures c)
	{
	}
	
	public virtual void OnStartFleetLoadout()
	{
	}

	public virtual void OnStartHub()
	{
	}

	public virtual void OnStartCrewSkills()
	{
	}

	public virtual void OnSelectCrewMember()
	{
	}

	public virtual void OnDronesDocked(UnityEngine.GameObject droneSquadron)
	{
	}

	public virtual void OnNewObjective(int objectiveIndex)
	{
	}

	public virtual void OnFailedObjective(int objectiveIndex)
	{
	}

	public virtual void OnAllowInputChanged(bool allow)
	{
	}

	public virtual void OnTick()
	{
	}

	public virtual void OnStartReplay()
	{
	}

	public virtual void OnEndReplay()
	{
	}

	public virtual void OnCompleteHub(int hubNo)
	{
	}

	public virtual void OnUnlockCrewMember(string characterId)
	{
	}

	/// <summary>
	/// The explosion component overrides this to rebuild its lingering fire particles when a
	/// mission resumes.
	/// </summary>
	public virtual void OnResumingMission()
	{
	}
}
