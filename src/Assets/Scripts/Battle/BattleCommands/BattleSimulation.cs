/*
 * Runs one battle turn as a coroutine. StartSimulationTimeslice groups the commands into a queue
 * per ship, rebuilds the weapon and ship lists from the scene, starts ship movement and launches
 * _Simulation. _Simulation runs SimulationTicksPerTurn ticks. Each tick it runs the command
 * executors, then weapons, ships and auxiliary executors, then applies pending removals and
 * publishes OnTick. A ship's next queued command starts only when its current executor reports
 * Complete. At the end of the turn it cancels what is left, waits for every weapon to finish, sets
 * TimesliceComplete and publishes OnEndSimulation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BattleSimulation : EventReceiverBehaviour
{
	public const int 				SimulationTicksPerSecond 		= 10;
	public const float				SimulationLengthInSeconds		= 7.5f;
	/// <summary>
	/// 10 × 7.5 gives 75 ticks per turn. The int cast would round down a fractional product.
	/// </summary>
	public const int 				SimulationTicksPerTurn			= ( int )(SimulationTicksPerSecond * SimulationLengthInSeconds);
	/// <summary>
	/// Assigned in Awake, so the most recently awoken simulation is the one reachable here.
	/// </summary>
	public static BattleSimulation 	Instance;

	/// <summary>
	/// Executors for commands now in progress. When one completes, the next queued command for its
	/// Ship is started.
	/// </summary>
	private List<IBattleCommandExecutor>		executors = new List<IBattleCommandExecutor>();
	/// <summary>
	/// Per-ship command queues in the order they were passed to StartSimulationTimeslice. The head
	/// is removed once it has been started.
	/// </summary>
	private Dictionary<ShipInfo, List<BattleCommandInfo>>		shipCommands = new Dictionary<ShipInfo, List<BattleCommandInfo>>();
	private List<IBattleCommandExecutor>		weapons = new List<IBattleCommandExecutor>();
	private List<IBattleCommandExecutor> 		ships = new List<IBattleCommandExecutor>();
	/// <summary>
	/// Removals are deferred to this list and applied after the tick's foreach loops over weapons
	/// and ships. Removing during those loops would throw for a modified collection.
	/// </summary>
	private List<IBattleCommandExecutor>		executorsToRemove = new List<IBattleCommandExecutor>();
	/// <summary>
	/// Iterated by index, so register and deregister change this list directly.
	/// </summary>
	private List<IBattleCommandExecutor>		auxillaryExecutor = new List<IBattleCommandExecutor>();
	private int									ticks;
	/// <summary>
	/// Reset only by StartSimulationTimeslice. totalTicks keeps counting across turns.
	/// </summary>
	private int									totalTicks;

	public bool TimesliceComplete { get; set; }
	public int Ticks { get { return ticks; } }
	public int TotalTicks { get { return totalTicks; } }
	/// <summary>
	/// 75 at the start of a turn and 0 when the turn's loop ends.
	/// </summary>
	public int TicksRemaining { get { return SimulationTicksPerTurn - ticks; } }

	void Awake()
	{
		Instance = this;
		// True until the first timeslice starts, because nothing is running yet.
		TimesliceComplete = true;
	}

	void OnDestroy()
	{
		// Skips unsubscribing when the PubSub manager no longer exists.
		if ( Manager< PubSub >.Exists )
		{
			Manager< PubSub >.Instance.Unsubscribe( this );
		}
	}

	public void RegisterAuxillaryExecutor( IBattleCommandExecutor executor )
	{
		auxillaryExecutor.Add ( executor );
	}

	public void DeregisterAuxillaryExecutor( IBattleCommandExecutor executor )
	{
		auxillaryExecutor.Remove ( executor );
	}

	public void RegisterWeapon( IBattleCommandExecutor weapon )
	{
		weapons.Add( weapon );
	}

	public void DeregisterWeapon( IBattleCommandExecutor weapon )
	{
		// Deferred: the weapon stays in the list until the end of the current tick.
		executorsToRemove.Add( weapon );
	}

	public void AddShip( ShipInfo ship )
	{
		// Added directly, and movement begins at once rather than at the next
		// StartSimulationTimeslice.
		ships.Add ( ship );
		MovementAgent ma = ship.MovementAgent;
		if ( ma != null ) ma.BeginMovement ();
	}

	public void RemoveShip( ShipInfo shipInfo )
	{
		Debug.Log("Remove "+shipInfo);

		//To avoid an Antimatter Enforcer style 5 minutes of doing nothing as you plod through destroyed ship commands
		//AI (and maybe player too for QoL) may as well just trash ordered commands when the ship is destroyed
		if ( shipCommands.ContainsKey ( shipInfo ) )
		{
			shipCommands.Remove( shipInfo );
		}

		// Removal covers the ship and its weapons, since ShipInfo is itself a ticked executor. A
		// command executor the ship already has in progress is left in executors.
		executorsToRemove.AddRange( weapons.Where( x=> x.Ship == shipInfo ) );
		executorsToRemove.Add ( shipInfo );
	}

	public void StartSimulationTimeslice( List<BattleCommandInfo> commands )
	{
		TimesliceComplete = false;
		executors.Clear();
		shipCommands.Clear ();

		// Commands keep their given order within each ship's list, so commands for one ship run in
		// sequence.
		foreach ( BattleCommandInfo bci in commands )
		{
			if ( !shipCommands.ContainsKey ( bci.Ship ) )
			{
				shipCommands.Add ( bci.Ship, new List<BattleCommandInfo>() );
			}

			shipCommands[ bci.Ship ].Add ( bci );
		}

		//Ships and weapons of destroyed ships hang around for about 9 months of CAWE-induced agony because
		//things get de-registered and then re-added. Increasing code complexity and probability of introducing
		//hard-to-diagnose bugs such as the one below
		IEnumerable< WeaponInfo > allWeapons = FindObjectsOfType ( typeof( WeaponInfo ) ).Cast< WeaponInfo >();
		// The lists are rebuilt from the scene each turn. Weapons on live ships come back even if
		// they were deregistered earlier, so pending removals from the last turn are dropped.
		weapons = allWeapons.Where( x => x.Ship.IsAlive ).Cast< IBattleCommandExecutor >().ToList ();
		executorsToRemove.Clear();

		IEnumerable< ShipInfo > allShips = FindObjectsOfType ( typeof ( ShipInfo ) ).Cast< ShipInfo >();
		// Proxy ships are not ticked by the simulation.
		ships = allShips.Where( x => !x.IsProxy ).Cast< IBattleCommandExecutor >().ToList ();

		ticks = 0;
		Manager< PubSub >.Instance.Publish( GameEvent.OnStartSimulation, null );

		foreach ( IBattleCommandExecutor s in ships )
		{
			MovementAgent ma = s.Ship.MovementAgent;
			if ( ma != null ) ma.BeginMovement ();
		}

		StartCoroutine( _Simulation() );
	}

	private IEnumerator _Simulation()
	{

		//Get the first command for each ship and begin it
		foreach ( ShipInfo si in shipCommands.Keys )
		{
			// Starts only the head command of each queue. The rest follow as executors complete.
			StartNextCommand( si );
		}

		while ( ticks < SimulationTicksPerTurn )
		{
			float startTime = Time.time;

			int i = 0;
			//Loop through live commands and tick
			for ( i = 0; i < executors.Count; )
			{
				IBattleCommandExecutor executor = executors[i];
				executor.Tick();

				if ( executor.Complete )
				{
					executors.RemoveAt( i );
					// The next command's executor is appended, and because Count is rechecked it
					// is ticked in this same tick. Example: a ship has A then B; A completes at
					// index 0, and B is added at the end and ticked before the loop ends.
					StartNextCommand( executor.Ship );
				}
				else
				{
					i++;
				}
			}

			//Tick weapons
			foreach ( IBattleCommandExecutor weapon in weapons )
			{
				// Each weapon is wrapped on its own, so one throwing weapon is logged and the rest
				// still tick.
				try
				{
					if ( weapon != null ) weapon.Tick ();
				}
				catch ( NullReferenceException nrex )
				{
					DebugConsole.SubmitException("Null Reference Exception Ticking weapon", nrex);
				}
				catch ( Exception ex )
				{
					DebugConsole.SubmitException("Exception Ticking weapon " + weapon.ToString(), ex);
				}
			}

			//Tick Ships
			foreach ( IBattleCommandExecutor ship in ships )
			{
				try
				{
					if ( ship != null ) ship.Tick ();
				}
				catch ( MissingReferenceException mrex )
				{
					Debug.LogError ( mrex );
				}
				catch ( NullReferenceException nrex )
				{
					DebugConsole.SubmitException("Null Reference Exception Ticking ship", nrex);
				}
				catch ( Exception ex )
				{
					DebugConsole.SubmitException("Exception moving ship " + ship.ToString(), ex);
				}
			}

			//Tick Auxillary Executors
			for ( i = 0; i < auxillaryExecutor.Count; i++ )
			{
				IBattleCommandExecutor aux = auxillaryExecutor[ i ];
				try
				{
					if ( aux != null ) aux.Tick ();
				}
				catch ( Exception ex )
				{
					DebugConsole.SubmitException("Exception ticking aux exectutor :" + aux.ToString(), ex );
				}
			}

			//Remove all destroyed ships from ship and weapon lists
			if ( executorsToRemove.Count > 0 )
			{
				// Applied only now, after every foreach over weapons and ships in this tick has
				// finished.
				foreach ( IBattleCommandExecutor e in executorsToRemove )
				{
					weapons.Remove( e );
					ships.Remove( e );
				}
			}

			//Send message to notify animations
			Manager< PubSub >.Instance.Publish( GameEvent.OnTick, null );

			ticks++;
			totalTicks++;

			//Wait for frame
			float deltaTime = 0.1f;
			// Adjust delta time to account for elapsed tick processing time and ensure a more consistent simulation time
			float elapsed = Time.time - startTime;
			// Waits 0.1 s, matching SimulationTicksPerSecond, less the Time.time difference since
			// this tick began.
			deltaTime -= elapsed;
			yield return new WaitForSeconds( deltaTime );
		}

		//Cancel any unfinished executors
		if ( executors.Count > 0 )
		{
			foreach ( IBattleCommandExecutor e in executors )
			{
				// Command queues that never started are dropped when the next timeslice clears
				// shipCommands.
				e.Cancel();
			}
		}

		//cancel all weapons
		foreach ( IBattleCommandExecutor w in weapons )
		{
			w.Cancel();
		}

		//...and wait until they're all done
		bool ready = false;
		// Polls once per frame until every weapon reports Complete. With no weapons, it exits
		// after one frame.
		while ( !ready )
		{
			ready = true;
			foreach ( IBattleCommandExecutor w in weapons )
			{
				if (!w.Complete )
				{
					ready = false;
				}
			}
			yield return new WaitForEndOfFrame();
		}

		// Signals that StartSimulationTimeslice may be called for the next turn.
		TimesliceComplete = true;
		Manager<PubSub>.Instance.Publish( GameEvent.OnEndSimulation, null );
	}

	private void StartNextCommand( ShipInfo si )
	{
		BattleCommandInfo cmd = null;

		if ( si == null )
		{
			Debug.Log ("si is null");
		}

		// The head command is removed even if starting it throws, so the queue still advances. No
		// executor is added for that command.
		if ( shipCommands.ContainsKey(si) && shipCommands[ si ].Count > 0 )
		{
			try
			{
				cmd = shipCommands[ si ][ 0 ];
				Debug.Log("Start command "+cmd.Command+" for "+cmd.Ship.Description);
				switch ( cmd.Command )
				{
					// Unlisted commands fall to the default case and add no executor.
					case BattleCommand.ChangeOrientation:
						RotateShip( cmd.Ship, cmd.FloatValue );
						break;

					case BattleCommand.HoldFire:
						HoldFire( cmd.Ship );
						break;

					case BattleCommand.AutoFire:
						AutoFire( cmd.Ship );
						break;

					case BattleCommand.TargetEnemy:
						TargetEnemy( cmd.Ship, cmd.Target );
						break;

					case BattleCommand.StopRepairs:
						StopRepairs( cmd.Ship );
						break;

					case BattleCommand.AdjustEnergyDistribution:
						AdjustEnergy( cmd.Ship, cmd.EnergySettings );
						break;

					case BattleCommand.FireMissiles:
						FireMissiles( cmd.MissileLaunchSettings );
						break;

					case BattleCommand.LaunchDrones:
						LaunchDrones( cmd.Ship );
						break;

					case BattleCommand.FireCountermeasures:
						FireCountermeasures( cmd.Ship, cmd.Destination );
						break;

					case BattleCommand.RamEnemy:
						RamEnemy( cmd.Ship, cmd.Target );
						break;

					case BattleCommand.FireWeapon:
						FireWeapon( cmd.Weapon, cmd.IntValue );
						break;

					case BattleCommand.LayMine:
						LayMine( cmd.Ship );
						break;

					default:
						break;
				}
			} catch ( Exception ex )
			{
				// Sends an error event holding the command, the ship type or "**No Ship**", the
				// message and the stack trace.
				GA.API.Error.NewEvent( 
				GA_Error.SeverityType.error,
				string.Format( "Exception processing command {0} for ship {1}\n{2}\n{3}", 
				              cmd.Command.ToString(), 
				              cmd.Ship != null ? cmd.Ship.ShipType.ToString() : "**No Ship**",
				              ex.Message,
				              ex.StackTrace)
				);
				Manager< DebugConsole >.Instance.Log( ex );
			}

			shipCommands[ si ].RemoveAt( 0 );
		}
	}

	private void RotateShip( ShipInfo ship, float targetAngle )
	{
		// The rotation agent is itself the executor. If the ship has no such component, nothing is
		// added.
		ShipRotationAgent shipAgent = ship.GetComponent< ShipRotationAgent >();

		if ( shipAgent != null )
		{
			shipAgent.RotateTo( targetAngle );
			executors.Add( shipAgent );
		}
	}

	private void HoldFire( ShipInfo ship )
	{
		ship.ChangeWeaponsMode( WeaponMode.HoldFire, null );
		// The mode change takes effect at once. A NullCommandExecutor is added so this ship's
		// chain moves on through the executor loop.
		executors.Add ( new NullCommandExecutor( ship ) );
	}

	private void AutoFire( ShipInfo ship )
	{
		ship.ChangeWeaponsMode( WeaponMode.AutoFire, null );
		executors.Add ( new NullCommandExecutor( ship ) );
	}

	private void TargetEnemy ( ShipInfo ship, ShipInfo target )
	{
		//Design Note: This shouldn't happen, since ships are forced into preserve lag on destruction of target
		//However, this protects against the ship having been queued to receive the command before target
		//was destroyed. This has been fixed as of V1.09h.
		if ( target != null && target.IsAlive )
		{
			// A dead or missing target leaves the weapon mode unchanged, but the command is still
			// consumed.
			ship.ChangeWeaponsMode( WeaponMode.TargetedFire, target );
		}
		executors.Add ( new NullCommandExecutor( ship ) );
	}

	private void StopRepairs( ShipInfo ship )
	{
		ship.StopRepairs();
		executors.Add ( new NullCommandExecutor( ship ) );
	}

	private void AdjustEnergy ( ShipInfo ship, AdjustEnergySettings energySettings )
	{
		executors.Add ( new AdjustEnergyExecutor(ship, energySettings) );
	}

	private void FireMissiles( MissileLaunchSettings settings )
	{
		executors.Add ( new FireMissileCommandExecutor( settings ) );
	}

	private void LaunchDrones( ShipInfo ship )
	{
		executors.Add ( new LaunchDronesExecutor( ship ) );
	}

	private void FireCountermeasures( ShipInfo ship, Vector3 target )
	{
		executors.Add ( new FireCounterMeasuresExecutor( ship, target ) );
	}

	private void RamEnemy( ShipInfo ship, ShipInfo target )
	{
		executors.Add ( new RamExecutor( ship, target ) );
	}

	private void FireWeapon( WeaponInfo weapon, int ticksDelay )
	{
		// The delay in ticks is handed to the weapon. The executor is keyed on the weapon's ship,
		// so that ship's chain continues.
		weapon.DelayedFire ( ticksDelay );
		executors.Add ( new NullCommandExecutor( weapon.Ship ) );
	}

	private void LayMine( ShipInfo ship )
	{
		executors.Add ( new LayMineExecutor( ship ) );
	}
}
