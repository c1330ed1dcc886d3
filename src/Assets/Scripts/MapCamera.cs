/*
 * Orbits a map camera around a focal point on the battle plane, with the grid, focal point and
 * minimum zoom set from BattleAreaSize in OnEnable. Each Update draws ground stems and rings for
 * ships and unvisited waypoints, applies scroll, rotation and zoom input from CameraManager, then
 * repositions the camera. OnGUI draws screen-space markers, names and health bars, plus a zoom
 * slider that writes the same distance field the wheel changes, both kept between minDistance and
 * maxDistance.
 */
using UnityEngine;

public class MapCamera : MonoBehaviour {

	public float maxDistance = 3000;

	public Material humanMarkerMaterial;
	public Material nautilidMarkerMaterial;
	public Material remnantMarkerMaterial;
	public Material waypointMaterial;
	public Color humanColor;
	public Color nautilidColor;
	public Color remnantColor;
	public Color waypointColor;
	public Texture2D humanMarkerTexture;
	public Texture2D nautilidMarkerTexture;
	public Texture2D remnantMarkerTexture;
	public Texture2D waypointMarkerTexture;
	public GUIStyle humanLabelStyle;
	public GUIStyle nautilidLabelStyle;
	public GUIStyle remnantLabelStyle;
	public Texture2D whiteTexture;

	public float distance;
	public float movespeed;
	public float zoomSpeed;

	public GUIStyle zoombarStyle;
	public GUIStyle zoombarThumbStyle;

	/// <summary>
	/// This is the height of the ground plane used for stem bases, marker rings and the focal
	/// point.
	/// </summary>
	private const float BASE_Y = 0;
	private float minDistance;
	/// <summary>
	/// The orbit angle is in degrees and kept in [0,360).
	/// </summary>
	private float lookAngle=315f;
	private float lastWheel;

	private Vector3 focalPoint;

	// Use this for initialization
	void OnEnable () {
		
		// For example, a battle size of 1000 gives grid lines every 100 with majors every 200, a
		// focal point at (500,0,-500) and a minimum distance of 500, all by integer division.
		Grid grid=GetComponent<Grid>();
		int battleSize=BattleManager.Instance.BattleAreaSize;
		grid.Size=battleSize;
		grid.spacing=battleSize/10;
		grid.majorSpacing=battleSize/5;
		this.focalPoint=new Vector3(battleSize/2,BASE_Y,-battleSize/2);
		minDistance=battleSize/2;
		PositionCamera();
	}

	void Update(){
		DrawShipsStems();
		DrawWaypointStems();
		CheckScrolling();
		float rot=CameraManager.GetYRotation();
		if (rot!=0f){
			// For example, rot 10 on a 1920-wide screen with movespeed 1 turns 10*360/1920=1.875
			// degrees.
			float moveDegrees=rot*movespeed*(360f/Screen.width);
			lookAngle-=moveDegrees;
			// A single correction keeps the angle in [0,360) as long as one frame's turn is under
			// 360 degrees.
			if (lookAngle<0f){
				lookAngle+=360f;
			}
			if (lookAngle>=360f){
				lookAngle-=360f;
			}
		}
		float wheelTurn=CameraManager.GetZoom()*100.0f;
		if (wheelTurn!=0f){
			// A positive zoom value reduces the distance; for example, GetZoom 0.1 with zoomSpeed
			// 2 moves 20 units closer before clamping.
			distance-=wheelTurn*zoomSpeed;
			distance=Mathf.Clamp(distance,this.minDistance,this.maxDistance);
		}
		PositionCamera();
	}

	void OnGUI() {
		foreach(ShipInfo ship in  BattleManager.Instance.AllFactionShips(BattleFaction.Human)){
			DrawShipInfo(ship.transform.position, ship, humanMarkerTexture, humanColor, humanLabelStyle);
		}
		foreach(ShipInfo ship in  BattleManager.Instance.AllFactionShips(BattleFaction.Nautilid)){
			DrawShipInfo(ship.transform.position, ship, nautilidMarkerTexture, nautilidColor, nautilidLabelStyle);
		}
		foreach(ShipInfo ship in  BattleManager.Instance.AllFactionShips(BattleFaction.Remnant)){
			DrawShipInfo(ship.transform.position, ship, remnantMarkerTexture, remnantColor, remnantLabelStyle);
		}
		if (BattleManager.Instance.WayPoints!=null){
			foreach(WayPointInfo wp in BattleManager.Instance.WayPoints){
				DrawWaypointMarker(wp.waypointMarker.transform.position, waypointMarkerTexture);
			}
		}
		
		// The slider is 400 px tall, centred vertically at the left edge, and overwrites distance
		// directly.
		distance=GUI.VerticalSlider(new Rect(10,Screen.height/2-200,20,400),distance,this.minDistance,this.maxDistance, zoombarStyle, zoombarThumbStyle);
	}

	void CheckScrolling(){
		float scrollSpeed=Manager<GlobalData>.Instance.Config.ScrollSpeed;
		// direction is a bit mask, with 1 for left, 2 for right, 4 for forward and 8 for back;
		// opposite bits cancel out.
		int direction=CameraManager.GetScrollDirection();
		Vector3 scroll=Vector3.zero;
		// x
		if ((direction & 1)==1){
			scroll+=transform.rotation*Vector3.left*scrollSpeed;
		}
		if ((direction & 2)==2){
			scroll+=transform.rotation*Vector3.right*scrollSpeed;
		}
		// z
		if ((direction & 4)==4){
			Vector3 rot=transform.rotation.eulerAngles;
			// Pitch is zeroed so that forward and back move along the ground instead of toward it.
			rot.x=0;
			scroll+=(Quaternion.Euler(rot)*Vector3.forward*scrollSpeed);
		}
		if ((direction & 8)==8){
			Vector3 rot=transform.rotation.eulerAngles;
			rot.x=0;
			scroll+=(Quaternion.Euler(rot)*Vector3.back*scrollSpeed);
		}

		this.focalPoint+=scroll;
		// Apply limits
		this.focalPoint.x=Mathf.Clamp(this.focalPoint.x,0,BattleManager.Instance.BattleAreaSize);
		this.focalPoint.z=Mathf.Clamp(this.focalPoint.z,-BattleManager.Instance.BattleAreaSize,0);
			
	}

	private void PositionCamera(){
		// The camera sits distance units out horizontally and half that above the focal point; at
		// 315 degrees, sin is about -0.71 and cos about 0.71, which places it toward -x,+z.
		Vector3 offset=new Vector3(Mathf.Sin((this.lookAngle)*Mathf.Deg2Rad),0.5f,Mathf.Cos(this.lookAngle*Mathf.Deg2Rad));
		this.transform.position=focalPoint+(offset*this.distance);
		this.transform.LookAt(focalPoint);
	}

	void DrawShipsStems(){
		foreach(ShipInfo ship in  BattleManager.Instance.AllFactionShips(BattleFaction.Human)){
			DrawMarkerStem(ship.transform.position, this.humanMarkerMaterial);
		}
		foreach(ShipInfo ship in  BattleManager.Instance.AllFactionShips(BattleFaction.Nautilid)){
			DrawMarkerStem(ship.transform.position, this.nautilidMarkerMaterial);
		}
		foreach(ShipInfo ship in  BattleManager.Instance.AllFactionShips(BattleFaction.Remnant)){
			DrawMarkerStem(ship.transform.position, this.remnantMarkerMaterial);
		}
	}

	void DrawWaypointStems(){
		if (BattleManager.Instance.WayPoints!=null){
			foreach(WayPointInfo wp in BattleManager.Instance.WayPoints){
				if (!wp.visited){
					DrawMarkerStem(wp.waypointMarker.transform.position, this.waypointMaterial);
				}
			}
		}
	}

	/// <summary>
	/// Draws a line from the ground plane up to the object, then a 12-segment ring of radius 15
	/// around its ground point. i runs from 0 to 360, so the last point meets the first, and the
	/// first point only seeds last.
	/// </summary>
	private void DrawMarkerStem(Vector3 v, Material mat){
		Vector3 baseV=v;
		Vector3 tipV=v;
		baseV.y=BASE_Y;
		CameraEx.GetLineRenderer(GetComponent<Camera>()).DrawLine(mat, baseV, tipV);
		
		// Draw the Target Marker
		
		Vector3 last=Vector3.zero;
		const int offset=15;
		for(int i=0;i<=360;i+=30){
			Vector3 current=new Vector3(v.x + Mathf.Sin(i*Mathf.Deg2Rad)*offset,BASE_Y,v.z+Mathf.Cos (i*Mathf.Deg2Rad)*offset);
			if (i!=0){
				CameraEx.GetLineRenderer(GetComponent<Camera>()).DrawLine(mat, last, current);
			}
			last=current;
		}
		
	}

	private void DrawShipInfo(Vector3 worldPos, ShipInfo ship, Texture2D markerTexture, Color healthColor, GUIStyle labelStyle){
		Vector3 screen=GetComponent<Camera>().WorldToScreenPoint(worldPos);
		GUI.depth=Mathf.RoundToInt(screen.z);
		// Screen y counts from the bottom while GUI y counts from the top, hence the flip; the
		// marker is centred on the projected point.
		Rect r=new Rect(screen.x-markerTexture.width/2,Screen.height-(screen.y+markerTexture.height/2),markerTexture.width,markerTexture.height);
		GUI.DrawTexture(r, markerTexture);

		// Human ships show their name, and other ships show their description in upper case.
		GUIContent labelContent=new GUIContent((ship.Faction==BattleFaction.Human)?ship.ShipName:ship.Description.ToUpper());
		Vector2 size=labelStyle.CalcSize(labelContent);
		r.y-=(size.y+5);
		r.x-=((size.x/2f)-(markerTexture.width/2));
		r.height=size.y;
		r.width=size.x;
		GUI.Label(r,labelContent,labelStyle);
		// Hit points
		r.Set(r.x,r.y-10,size.x*ship.HealthPC,5);
		GUI.color=healthColor;
		GUI.DrawTexture(r,whiteTexture);
		// Damaged health
		r.Set(r.x+r.width,r.y,size.x-r.width,5);
		healthColor.a=0.5f;
		GUI.color=healthColor;
		GUI.DrawTexture(r,whiteTexture);
		// Restoring GUI.color keeps later GUI drawing from being tinted.
		GUI.color=Color.white;

	}

	private void DrawWaypointMarker(Vector3 worldPos, Texture2D markerTexture){
		// Height is scaled by 5 and the icon's bottom edge sits on the projected point, so the
		// marker floats above the waypoint.
		worldPos.y*=5f;
		Vector3 screen=GetComponent<Camera>().WorldToScreenPoint(worldPos);
		Rect r=new Rect(screen.x-markerTexture.width/2,Screen.height-(screen.y+(markerTexture.height)),markerTexture.width,markerTexture.height);
		GUI.DrawTexture(r, markerTexture);
	}
}
