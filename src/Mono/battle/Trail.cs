/*
 * Keeps a LineRenderer trail of the object's recent positions, newest first. Update samples the
 * position every updateFrequency seconds, growing the trail up to trailSegments while the object
 * moves and shrinking it to minSegments while it stands still. Simulation events turn sampling on
 * and off and redraw the line, and ticks pass the trail to RecorderAgent when record is set.
 */
using UnityEngine;
using System.Collections.Generic;
using FullSerializer;

[fsObject(MemberSerialization = fsMemberSerialization.Default)]
[RequireComponent(typeof(LineRenderer))]

public class Trail : EventReceiverBehaviour
{
    public int trailSegments = 10;
    public int minSegments = 5;
	public float updateFrequency = 0.1f;
	public bool record;
	
	LineRenderer line;
	
	[fsProperty]
	Vector3 lastPos = Vector3.zero;
	
	[fsProperty]
	float updateCounter = 0.1f;
	
	
	public bool UpdateTrail
	{
		get;
		set;
	}
	
	
	[fsProperty]
	List<Vector3> points;
	public List<Vector3> Points
	{
		get { return points; }
	}

    //
    // Awake
    //
    void Awake()
    {
        line = GetComponent<LineRenderer>();
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnTick, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
    }

    /// <summary>
    /// Replaces the trail with a copy of the given positions and redraws it.
    /// </summary>
    public void SetPoints(Vector3[] p)
    {
        points = new List<Vector3>(p);
        RebuildLineRenderer();
    }

    //
    // OnEnable
    //
    void OnEnable()
    {
		if (points != null)
		{
        	points.Clear();
		}
		else
		{
        	points = new List<Vector3>(trailSegments);
		}

        line.SetVertexCount(1);

		if(BattleManager.Instance != null)
		{
			BattlePhase phase = BattleManager.Instance.Phase;
		
			bool isPlanningOrSimulation = phase == BattlePhase.Simulation || BattlePhase.Planning == phase;
			// Outside planning and simulation, only non-recording trails start updating; OnEnable
			// never turns UpdateTrail off.
			if(isPlanningOrSimulation || record == false)
				UpdateTrail = true;
		}

    }

    //
    // OnDestroy
    //
    void OnDestroy()
    { 
        // unsubscribe from events here
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    //
    // OnStartSimulation
    //
    public override void OnStartSimulation()
    {
        UpdateTrail = true;
        OnTick();
    }

    public override void OnTick()
    {
        if (record)
        {
            RecorderAgent.Instance.RecordTrail(this);
        }
    }

    //
    // OnEndSimulation
    //
    public override void OnEndSimulation()
    {
        // Records the final tick before sampling stops.
        OnTick();
        UpdateTrail = false;
        RebuildLineRenderer();
    }

    //
    // OnResumingMission
    //
    public override void OnResumingMission()
    {
        UpdateTrail = false;
        RebuildLineRenderer();
    }

    //
    // Update
    //
    void Update()
    {
		if(!UpdateTrail)
			return;
        
		updateCounter += Time.deltaTime;
		
		if(updateCounter > updateFrequency )
		{
			// Subtracting instead of zeroing keeps the overshoot, so samples stay on the
			// updateFrequency cadence.
			updateCounter -= updateFrequency;
		
    
	        // check for distance to be appropriate
	        if (transform.position != lastPos)
	        {
	            // insert position
	            points.Insert(0, transform.position);
	
	            // remove last
	            if (points.Count > trailSegments)
	            {
	                // With trailSegments 10, the insert makes 11 points and this removes index 10,
	                // the oldest.
	                points.RemoveAt(trailSegments);
	            }
				RebuildLineRenderer();
	        }
	        else 
	        {
	            // While the object stands still, the tail loses one point per sample until
	            // minSegments remain.
	            if(points.Count > 0 && points.Count > minSegments)
	            {
	                points.RemoveAt(points.Count - 1);
	                RebuildLineRenderer();
	            }
	        }
        }
		else
		{
			// Between samples, the newest point follows the object so the line stays attached to
			// it.
			if(transform.position != lastPos && points.Count > 0)
			{
				points[0] = transform.position;
                line.SetPosition(0, points[0]);
			}
		}
			
		lastPos = transform.position;	
    }

    //
    // RebuildLineRenderer
    //
    void RebuildLineRenderer()
    {
        // apply to path
        line.SetVertexCount(points.Count);
        for (int i = 0; i < points.Count; i++)
        {
            line.SetPosition(i, points[i]);
        }
    }
}
