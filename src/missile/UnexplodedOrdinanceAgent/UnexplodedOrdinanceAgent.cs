/*
 * When a ship carrying missiles dies, records its remaining missiles at its first launcher and
 * detonates them there one at a time on later ticks, each after a fresh random delay. Only the
 * list is serialized, because member serialization is opt-in.
 */
using UnityEngine;
using System.Collections.Generic;
using FullSerializer;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class UnexplodedOrdinanceAgent : EventReceiverBehaviour
{
    [fsProperty]
	private List<UnexplodedOrdance> unexplodedOrdinance;
	
	void Start()
	{
		unexplodedOrdinance = new List<UnexplodedOrdance>();
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnTick, this);
	}

	void OnDestroy()
	{
		if (Manager<PubSub>.Exists)
		{
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}
	
	public override void OnShipDestroyed(ShipDestroyedEventArgs e)
	{
		ShipInfo victim = e.Victim;
		if (victim.Missiles > 0 && victim.UseUnexplodedOrdinance)
		{
			UnexplodedOrdance ord = new UnexplodedOrdance();
			// A ship with no launchers records nothing, even with missiles left.
			if (victim.MissileLaunchers.Length > 0)
			{
				ord.LauncherTransform = victim.MissileLaunchers[0].transform;
				ord.Count = victim.Missiles;
				ord.MissileType = victim.MissileLaunchers[0].ArmedMissileType;
				ord.NextExplosion = RandomEx.Range(150,400);
				unexplodedOrdinance.Add(ord);
			}
		}
	}
	
	public override void OnTick()
	{
		if (unexplodedOrdinance.Count > 0)
		{
			for (int i=0;i<unexplodedOrdinance.Count;i++)
			{
				var ordin = unexplodedOrdinance[i];
				ordin.NextExplosion--;
				if (ordin.NextExplosion <= 0)
				{
					var go = ShipFactory.Instance.CreateMissile(ordin.MissileType, ordin.LauncherTransform.position, Quaternion.identity);
					var missile = go.GetComponent<Missile>();
					missile.Detonate(false);
					ordin.Count--;
					if (ordin.Count <= 0)
					{
						unexplodedOrdinance.RemoveAt(i);
						// Stepping the index back keeps the loop from skipping the entry that
						// moved into slot i.
						i--;
					}
					else
					{
						ordin.NextExplosion = RandomEx.Range(150,400);
					}
				}
			}
		}
	}
}

/// <summary>
/// Per-wreck state: countdown in ticks to the next detonation, and missiles left.
/// </summary>
[System.Serializable]
public class UnexplodedOrdance
{
	public Transform LauncherTransform;
	public int Count;
	public MissileType MissileType;
	public int NextExplosion;
}
