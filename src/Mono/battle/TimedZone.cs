/*
 * Tracks whether the flagship is within Radius of this zone's centre, measured on the horizontal
 * plane. Outside simulation, Update draws the outline and updates InZone and HasBeenWithinZone,
 * which stays true once set. At the end of each simulation the check runs again, and one round is
 * used up if the flagship is inside.
 */
using UnityEngine;

public class TimedZone : EventReceiverBehaviour
{
    public Material zoneOutlineMaterial;

    public Transform Flagship;
	
	bool show;

	public float Radius
	{
		get;
		set;
	}
	
	public bool InZone
	{
		get;
		set;
	}
	
	public bool HasBeenWithinZone
	{
		get;
		set;
	}
	
	public int RoundsRemaining
	{
		get;
		set;
	}

    
    void Start()
    {
        show = BattleManager.Instance.Phase == BattlePhase.Planning;
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
    }

    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public override void OnStartSimulation()
    {
        show = false;
    }

	public override void OnEndSimulation()
    {
        show = true;
		Vector3 pos = transform.position;
		// Copying the flagship's height makes the test horizontal: with the zone at the origin,
		// the flagship at (3, 5, 4) and radius 6, the distance is 5, so the flagship is in the
		// zone.
		pos.y = Flagship.position.y;
		InZone = Vector3.Distance(pos, Flagship.position) < Radius;
		if(InZone)
		{
			RoundsRemaining--;
		}

	}
	
	void Update()
	{
		if(show)
		{
			
			Vector3 pos = transform.position;
			pos.y = Flagship.position.y;
			CameraEx.DrawCircle(Camera.main, zoneOutlineMaterial, pos, Vector3.up, Radius, 60);
			
			if(Vector3.Distance(pos, Flagship.position) < Radius)
			{
				HasBeenWithinZone = true;
				InZone = true;
			}
			else 
			{
				InZone = false;
			}
		}
	}
	
}
