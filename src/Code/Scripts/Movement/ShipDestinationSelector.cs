using FullSerializer;
using UnityEngine;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class ShipDestinationSelector : EventReceiverBehaviour 
{
    private const float MouseMoveThreshold = 5.0f;
	
	public Material turnRangeMaterial;
    public Material gridTurnRangeMaterial;
	
	public Texture2D endmarkerTexture;
	
	[fsProperty]
	public bool ShowTurnRange { get; set; }
	
	private ShipInfo ship;
	
	[fsProperty]
	private float 	height;
	
	private bool	selecting;
	
	private Plane 	plane;
	
	private float	scaledMouseMoveThreshold;

	private ShipPath path;
	
	private Vector3 lastMousePos;
		
	// Use this for initialization
	private void Start () 
	{
		// The threshold scales with screen height relative to 1080. For example, on a 720-pixel
		// screen 5 becomes about 3.33.
		scaledMouseMoveThreshold = MouseMoveThreshold * (Screen.height / 1080f);

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartReplay, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndReplay, this);
		
		plane = new Plane(new Vector3(0, 1, 0), 0);
		selecting = false;
		
		ship = GetComponent<ShipInfo>();
		path = ship.MovementAgent.Path;
		
		height = ship.transform.position.y;
	}

    private void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }
	
	// Update is called once per frame
	private void Update () 
	{
		if (ShowTurnRange && !ship.IsNavigationOffline && CameraManager.Instance != null &&
            CameraManager.Instance.ActiveMode != CameraMode.Map)
		{
            //Show movement arc on map
            var pointHeight = ship.transform.position.y;
            if ( ship.Ghost != null )
	        {
                pointHeight = ship.Ghost.transform.position.y;
	        }
            MovementArcUtils.DrawArc(ship, pointHeight, turnRangeMaterial);
			
            //If the point is not on the grid, draw the arc on the grid too
            if ( pointHeight != 0.0f )
            {
                MovementArcUtils.DrawArc(ship, 0.0f, gridTurnRangeMaterial);
            }
		}
		
		if (selecting)
		{
			var destinationPoint = DetermineDestinationPoint();
		
			if (destinationPoint != Vector3.zero)
			{
				var pointInArc = MovementArcUtils.PointInArc(ship, destinationPoint);
	
				if (!pointInArc)
				{
					// Points outside the arc are clipped to its edge rather than rejected.
					destinationPoint = MovementArcUtils.ClipPointToArc(ship, destinationPoint);
				}

				if (path.FindPath(ship, destinationPoint, ship.Velocity))
				{
					ship.MovementAgent.HasPath = true;
				}
			}
			else
			{
				Debug.LogWarningFormat(this, "{0} - skipped path search. Unable to determine destination point", name );
			}
		}
	}

	private void OnGUI()
	{
		if (selecting)
		{
			if (path.PointsCount > 1)
			{
                Vector3 v = Camera.main.WorldToScreenPoint(path.StartPoint);
                // Markers are drawn only for points in front of the camera. GUI y is measured from
                // the top, hence Screen.height minus y.
                if (v.z > 0)
                {
                    GUI.DrawTexture(new Rect(v.x - endmarkerTexture.width / 2, Screen.height - (v.y + endmarkerTexture.height / 2), endmarkerTexture.width, endmarkerTexture.height), endmarkerTexture);
                }
                v = Camera.main.WorldToScreenPoint(path.EndPoint);
				if (v.z > 0)
				{
                    GUI.DrawTexture(new Rect(v.x - endmarkerTexture.width / 2, Screen.height - (v.y + endmarkerTexture.height / 2), endmarkerTexture.width, endmarkerTexture.height), endmarkerTexture);
				}
			}
		}
	}
	
	public override void OnStartSimulation()
	{
		// Starting a simulation or replay cancels any selection in progress.
		selecting = false;
	}
	
	public override void OnEndSimulation()
	{
		// Picks up the altitude reached, so the next plane change starts from it.
		height = this.transform.position.y;
	}

    public override void OnStartReplay()
    {
        selecting = false;
    }

	public bool SetDestination(Vector3 v)
	{
		var success = false;

		// Points outside the battlefield are rejected, and HasPath is left unchanged.
		if (Grid.ActiveGrid.BattlefieldBounds.Contains(v))
		{
			success = path.FindPath(ship, v, ship.Velocity);		
			ship.MovementAgent.HasPath = success;
		}
		
		return success;
	}

    /// <summary>
    /// Recalculates the path. This is to check that the destination point is still in the arc.
    /// An example of this is when a ship applies more thrusters, which widens the arc so the destination
    /// point will now be in the arc. It's a bit of unwanted UI magic to update the marker whenever the
    /// thrusters are adjusted.
    /// </summary>
    public void Recalculate()
    {
        //Don't recalculate if there is nothing to fix
        if (!MovementArcUtils.PointInArc(ship, path.EndPoint))
        {
            path.CreateDefault(ship);
        }
    }

	public void ChangePlane(int dir)
	{
		Debug.Log(name + " - Change plane " + dir);
        GA.API.Design.NewEvent("ChangePlane", (float)dir);

		// The path is fetched again rather than relying on the reference taken in Start.
		path = ship.MovementAgent.Path;

		//do nothing if there is no path
		if (path.PointsCount == 0)
			return;
		
		var v = path.EndPoint;
		var dh = ship.DestinationHeight;
		
		// Steps one grid plane, snaps to a plane, then clamps to the battle area. For example,
		// spacing 10, height 23 and dir 1 give 33, which snaps to 30.
		height = height + (dir * Grid.GridPlaneSpacing);
		
		height = Mathf.Round(height / Grid.GridPlaneSpacing) * Grid.GridPlaneSpacing;
		
		height = Mathf.Clamp(height, 0, BattleManager.Instance.BattleAreaHeight);
		
		v.y = height;
		
		var oldH = ship.DeltaHeight;
		
		var cpOld = path.Points;
		
		if (path.FindPath(ship, v, ship.Velocity))
		{
			ship.MovementAgent.HasPath = true;
            ship.Moved = true;
			PathIntersectionAgent.Instance.Test(0);
		}
		else
		{
			Debug.LogWarning("Unable to change height!");
			// A failed search restores the previous heights and path points, so the old
			// destination stays.
			ship.DeltaHeight = oldH;
			ship.DestinationHeight = dh;
			ship.MovementAgent.Path.Points = cpOld;
			height = dh;
		}
	}
	
	public void BeginSelectLocation()
	{
		selecting = true;
		// A far-off position guarantees the first check exceeds the threshold and picks up the
		// real mouse position.
		lastMousePos = new Vector3(-99999, -99999, -99999);
		path = ship.MovementAgent.Path;
	}
	
	public void EndSelectLocation()
	{
		selecting = false;
	}
	
	public void Cancel()
	{
		selecting = false;
	}	

	private Vector3 DetermineDestinationPoint()
	{
		var mousePos = Input.mousePosition;
		
		//check we have moved further then threshold before determining a new destination again
        if (Vector3.Distance(mousePos, lastMousePos) > scaledMouseMoveThreshold)
        {
            lastMousePos = mousePos;
        }
		
		// The plane normal is up, so a distance of -height puts the plane at y = height.
		plane.distance = -height;
		
		var ray = Camera.main.ScreenPointToRay(lastMousePos);
		
		float distance = 0;

        if (plane.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }

        // Vector3.zero also means no hit, and Update skips the path search when it gets it.
        return Vector3.zero;
	}
}
