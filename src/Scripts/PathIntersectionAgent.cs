/*
 * Previews where a team's planned paths meet by stepping each ship's collision zone along its path
 * points, one point per physics step. Test clears the Collision flag on the ships' ghosts and then
 * starts the coroutine. A new run sets cancel and waits until a running one finishes. At the end
 * every collision zone is put back to its local origin.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

using System;

public class PathIntersectionAgent : MonoBehaviour
{
	public static PathIntersectionAgent Instance;

	private bool testing;
	private bool cancel;

	public bool IsBusy
	{
		get
		{
			return testing;
		}
	}

	void Awake()
	{
		Instance = this;
	}

	public void Test(int team)
	{
		// Takes ships of the given faction, leaving out proxies and child ships.
		List<ShipInfo> ships = UnityEngine.Object.FindObjectsOfType<ShipInfo>().Where(x=> x.Faction == team && !x.IsProxy && !x.IsChild).ToList();

		foreach(var s in ships)
		{
			if(s.Ghost != null)
			{
				ShipGhost ghost = s.Ghost.GetComponent<ShipGhost>();
				if(ghost != null)
				{
					ghost.Collision = false;
				}
			}
		}

		StartCoroutine(_Test(ships));
	}

	
	private IEnumerator _Test(List<ShipInfo> ships)
	{
		
		if(testing)
		{
			cancel = true;

			// Waits frame by frame until the running coroutine sees cancel and clears testing.
			while(testing)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		
		testing = true;
		cancel = false;
		
		// At most 75 path points are visited. A ship whose path is shorter stays at the last point
		// it reached.
		for(int i = 0; i < 75; i++)
		{
			foreach(var s in ships)
			{
				var path = s.MovementAgent.Path;
				if(i < path.PointsCount)
				{
					Transform cz = s.CollisionZoneRoot;
					if(cz != null)
					{
						cz.position = path.Points[i];
						cz.rotation = path.Orientation(i);
					}
				}
				
				if(cancel)
				{
					// Setting i past 75 ends the outer loop after the break, so the run goes
					// straight to the reset.
					i = 76;
					break;
				}
				
				
			}
			
			if(!cancel)
			{
				// Lets a physics step run with the zones at this point before moving on.
				yield return new WaitForFixedUpdate();
			}
			
			
		}
		
		foreach(var s in ships)
		{
			if(s.CollisionZoneRoot != null)
			{
				s.CollisionZoneRoot.transform.localPosition = Vector3.zero;
				s.CollisionZoneRoot.transform.localRotation = Quaternion.identity;
			}
		}
		
		testing = false;
	}
}
