/*
 * Armour base component that caches its ship and the hull bounds, and classifies impact points
 * into hull quadrants.
 */
using UnityEngine;

namespace VOSMT_3D
{
	public class Armour : EventReceiverBehaviour 
	{
		protected ShipInfo Ship = null;
		protected Bounds bounds;

		protected virtual void Awake () 
		{
			Ship = transform.root.GetComponent<ShipInfo>();
			if(Ship != null)
			{
				bounds = Ship.CalcSize();
			}
			
		}

		public static Quadrant DetermineQuadrant(Transform transform, Vector3 impactPoint)
		{
			// A default Bounds has zero size, so this overload skips per-axis scaling.
			return DetermineQuadrant(transform, new Bounds(), impactPoint);
		}

		public static Quadrant DetermineQuadrant(Transform transform, Bounds bounds, Vector3 impactPoint)
		{
			// Dividing the local offset by the hull size makes elongated hulls classify
			// proportionally. For example, a hull 2 wide and 10 long hit at local (1,0,3) scales
			// to (0.5,0,0.3), so the result is Starboard rather than Fore.
			Vector3 L = impactPoint - transform.position;
			
			Vector3 localPoint = transform.InverseTransformDirection(L);
			if(bounds.size != Vector3.zero)
			{
				localPoint.x /= bounds.size.x;
				localPoint.y /= bounds.size.y;
				localPoint.z /= bounds.size.z;
			}
			
			localPoint.Normalize();
			
			// The largest axis wins. Ties between x and z fall to the z branch, and ties with y
			// give Top or Bottom.
			if(Mathf.Abs(localPoint.x) > Mathf.Abs(localPoint.z))
			{
				if(Mathf.Abs(localPoint.x) > Mathf.Abs(localPoint.y))
				{
					if(localPoint.x < 0)
						return Quadrant.Port;
					else
						return Quadrant.Starboard;
				}
				else
				{
					if(localPoint.y < 0)
						return Quadrant.Bottom;
					else
						return Quadrant.Top;
				}
			}
			else
			{
				if(Mathf.Abs(localPoint.z) > Mathf.Abs(localPoint.y))
				{
					if(localPoint.z > 0)
						return Quadrant.Fore;
					else
						return Quadrant.Aft;
				}
				else
				{
					if(localPoint.y < 0)
						return Quadrant.Bottom;
					else
						return Quadrant.Top;
				}
			}
		}
	}
}
