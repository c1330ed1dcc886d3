/*
 * Holds a static instance, a look-ahead tick count and per-ship reduced-velocity bookkeeping, with
 * no behaviour.
 */
using UnityEngine;
using System.Collections.Generic;
using CalriVik.Alchemy;
using VOSMT_3D;

public class AntiCollisionAgent : MonoBehaviour 
{
	public static AntiCollisionAgent Instance;
	public int lookAheadTicks = 5;

	List<ShipInfo> entities;
	MovementUtils movementUtils;

	Dictionary<ShipInfo, float> reducedVelocity;
}
