using UnityEngine;

public class AIShipMovementAgent : MovementAgent, IBattleCommandExecutor
{
	public bool AllowBobWhenNoPath;

	private Vector3 	startPos;
	private Vector3 	targetPos;
	private Quaternion 	targetRotation;
	private Quaternion	tickStartRotation;
	private float		decel;
	private float 		t;

	//Bob code
	private bool		bob;
	private Vector3		initialPos;
	private float		ticks;

	public float TotalDistanceMoved { get; set; }

	public override void BeginMovement ()
	{
		if ( HasPath )
		{
			isMoving			= true;
			// The first Tick copies targetPos into startPos, so the path starts from where the
			// ship is now.
			targetPos 			= transform.position;
			Complete			= false;
			Tick();
		}
		else if ( AllowBobWhenNoPath )
		{
			bob = true;
			initialPos = transform.position;
			targetPos = initialPos;
			ticks = 0;
		}
	}


	void Update ()
	{
		if ( isMoving || bob )
		{
			Vector3 pos		= transform.position;
			// t advances by ten per second of frame time, so each lerp spans 0.1 s, which is one
			// simulation tick at 10 ticks per second. Clamp01 holds the ship at the tick's end
			// point if the next Tick is late.
			float tIncrement	= Time.deltaTime*10f;
			t 					= Mathf.Clamp01( t+tIncrement );
			transform.position 			= Vector3.Lerp( startPos, targetPos,		t );

			if ( isMoving )
			{
				transform.rotation 	= Quaternion.Lerp( tickStartRotation, targetRotation, 	t );
				TotalDistanceMoved 		+= Vector3.Distance(transform.position, pos);
			}
		}
	}

	public override void Tick ()
	{
		if ( isMoving )
		{
			if ( Path.PointsCount == 0 )
			{
				// Path used up: snap to destination height, keep only yaw so the ship ends level,
				// and zero its speed.
				targetPos.y = Ship.DestinationHeight;
				transform.position = targetPos;
				Vector3 euler = transform.rotation.eulerAngles;
				transform.rotation = Quaternion.AngleAxis( euler.y, Vector3.up );
				Ship.Velocity = 0;
				isMoving = false;
				Complete = true;
				HasPath = false;
			}
			else
			{
				if ( Ship.IsStunned )
				{
					// A stunned ship drifts along its current heading at last tick's speed. No
					// path point is consumed and its rotation is held.
					startPos = targetPos;
					targetPos = startPos + transform.forward * Ship.Velocity;
					tickStartRotation = targetRotation;
				}
				else
				{
					startPos = targetPos;
					targetPos = Path.Points[0];
					// Velocity is distance per tick, the length of this path segment.
					Ship.Velocity = Vector3.Distance(startPos, targetPos);
					tickStartRotation = targetRotation;
					targetRotation 		= Quaternion.LookRotation( targetPos - startPos );
					Vector3 newEuler 	= targetRotation.eulerAngles;

					//This doesn't work because the initial pitch is forced to 90 somewhere
					//Easier to mesh to swipe up rather than force hold and rotate, as the ship can be thrust
					//forward after they've done their thing
					if ( Ship.MaxPitch <= 1 )
					{
						newEuler.x = 0;
						targetRotation 	= Quaternion.Euler( newEuler );
					}
					//From 25->335
					else if ( ( newEuler.x > 25 && newEuler.x < 180 ) || ( newEuler.x < 335 && newEuler.x > 180 ) )
					{
						newEuler.x = ( newEuler.x > 180 ) ? 335 : 25;
						targetRotation 	= Quaternion.Euler( newEuler );
					}


					Path.Points.RemoveAt ( 0 );
				}

				t = 0;
			}
		}
		else if ( bob )
		{
			// Bobbing ends one tick before the turn does (tick 74 of 75) and restores the starting
			// position.
			if ( ticks == BattleSimulation.SimulationTicksPerTurn - 1 )
			{
				bob = false;
				transform.position = initialPos;
			}
			else
			{
				targetRotation 	= transform.rotation;
				startPos		= targetPos;
				// ticks is incremented before use. The -1 shifts the angle by a whole -720
				// degrees, so this equals sin(720*ticks/75): two full bobs of amplitude 1 per
				// turn, e.g. tick 1 gives about +0.17.
				float y = initialPos.y + Mathf.Sin ( 720 * ( ( ticks += 1 )/BattleSimulation.SimulationTicksPerTurn - 1 ) * Mathf.Deg2Rad);
				targetPos.y = y;
				t = 0;
			}
		}
	}

	private bool CheckForObstacle()
	{
		// Seven rays across -45..45 degrees in 15 degree steps, each starting beyond the ship's
		// collision exclusion radius.
		for ( int theta = -45; theta <= 45; theta+=15 )
		{
			Vector3 dir = VectorUtils.RotateY( transform.forward, theta * Mathf.Deg2Rad );
			Ray r = new Ray( transform.position + dir*Ship.CollisionExclusionZoneRadius, dir );

			int layerMask = 1 << LayerMask.NameToLayer("Pickable");
			RaycastHit hit;

			float distance = Ship.MaxVelocity*5; //IDK, something big

			if ( Physics.Raycast( r, out hit, distance, layerMask) )
			{
				ShipInfo otherShip = hit.collider.GetComponentInChildren<ShipInfo>();

				// Only same-faction ships block: one with higher initiative, or else any with a
				// lower ShipId, even if its initiative is lower.
				if ( otherShip != null && otherShip.Faction == Ship.Faction )
				{
					//of the same faction sigh.
					//I can't just root them because that screws up collisions
					//I will need to give this some thought as it could be shit with e.g. scipio/melios and
					//cargo skimmers - maybe instead, give priority rating, whereby ships can't slow to avoid
					//othere ships of the same priority. That means cargo skimmers can bimble away and won't
					//inconveniently fly into incoming projectiles, but loads of other shit will still be fucking
					//wrong.

					//Initiative is based on raw speed + agility, so going backwards, you can have two ships of
					//the same speed and priority never resolve.

					if ( otherShip.Brain.Initiative > Ship.Brain.Initiative )
					{
						//this ship's in the way. Who thought this was a good idea?!
						return true;
					}
					else if ( otherShip.ShipId < Ship.ShipId )
					{
						//resolve by ship id when otherwise tied.
						return true;
					}
				}
			}
		}

		return false;
	}
}
