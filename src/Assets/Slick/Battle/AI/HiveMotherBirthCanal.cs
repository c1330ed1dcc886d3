/*
 * Spawns child ships from a parent ship on a battle tick schedule. Start registers it as an
 * auxiliary executor with the battle simulation and subscribes to ship-destroyed events. When the
 * parent is the victim, it deregisters, which stops further ticks. Each Tick adds to a serialized
 * counter, and GiveBirth resets it, spawns the child and tries to path it forward.
 */
using UnityEngine;
using FullSerializer;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class HiveMotherBirthCanal : EventReceiverBehaviour, IBattleCommandExecutor
{
	public ShipType childType;
	public float childFrequencyInTicks;
	[fsProperty]
	private float nextBirth;

	void Start () 
	{
		BattleSimulation.Instance.RegisterAuxillaryExecutor(this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
		Ship = GetComponentInParent<ShipInfo>();
		if (null == Ship)
			Debug.LogWarning("HiveMotherBirthCanal can't find a ShipInfo");
	}

	void OnDestroy()
	{
		if (Manager<PubSub>.Exists)
			Manager<PubSub>.Instance.Unsubscribe(this);
	}

	public override void OnShipDestroyed(ShipDestroyedEventArgs e)
	{
		if (e.Victim == Ship)
		{
			BattleSimulation.Instance.DeregisterAuxillaryExecutor(this);
		}
	}

	public bool Complete { get; set; }

	public ShipInfo Ship { get; set; }

	public void Tick()
	{
		// A ship at full health adds 1 per tick, so with childFrequencyInTicks of 10 the child
		// appears on the eleventh tick, because the test is strictly greater than.
		nextBirth += Ship.LifePoints / Ship.MaxLifePoints;
		
		if (nextBirth > childFrequencyInTicks)
		{
			GiveBirth();
		}
	}

	public void Cancel()
	{

	}

	void GiveBirth()
	{
		GameObject child = ShipFactory.Instance.CreateShip(childType, transform.position, transform.eulerAngles, true);
		nextBirth = 0f;

		ShipInfo shipInfo = child.GetComponent<ShipInfo>();
		MovementAgent movementAgent = child.GetComponent<MovementAgent>();
		bool success = movementAgent.Path.FindPath(shipInfo, child.transform.position + (child.transform.forward*20f), shipInfo.MaxVelocity);

		if (success)
		{
			movementAgent.HasPath = true;
		}



		BattleManager.Instance.AddShip(child);
	}
}
