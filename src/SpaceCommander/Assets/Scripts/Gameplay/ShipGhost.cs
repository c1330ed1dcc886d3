/*
 * Marks where a ship's planned move ends. Each frame Update reads Ship.MovementAgent.Path, moves
 * this object to the path's end point, draws the path as camera lines and turns the object along
 * the last segment without pitch. Setting Collision swaps every child renderer to the collision or
 * normal ghost material and the line material to invalid or normal. The end-of-simulation event
 * sets it back to false.
 */
using UnityEngine;
using Extensions;

public class ShipGhost : EventReceiverBehaviour
{
	public Material lineMaterial;
	public Material invalidMaterial;
	public Material ghostMaterial;
	public Material ghostCollisionMaterial;

	[HideInInspector]
	public ShipInfo Ship;

	private bool _collision;
	private MeshRenderer[] renderers;

	public bool Collision {
		set
		{
			UpdateMaterials(value);
			_collision = value;
		}
	}

	void Start()
	{
		renderers = GetComponentsInChildren<MeshRenderer>();
		UpdateMaterials(false);

		Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
	}

	void OnEnable()
	{
		// Places the ghost straight away on enable rather than waiting for the next Update call;
		// it does nothing while Ship is null.
		Update();
	}

	void OnDestroy()
	{
		if (Manager<PubSub>.Exists)
		{
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}

	public override void OnEndSimulation()
	{
		Collision = false;
	}

	void Update()
	{
		if (Ship == null)
		{
			return;
		}

		var path = Ship.MovementAgent.Path;

		if (path.Points.Count > 1)
		{
			transform.position = path.EndPoint;

			var angle = DrawPath(path);

			var euler = angle.eulerAngles;

			// Zeroing x drops pitch, so the ghost only turns about y toward the last segment and
			// keeps any z roll.
			euler.x = 0f;
			transform.rotation = Quaternion.Euler(euler);
		}
	}

	void UpdateMaterials(bool collision)
	{
		if (renderers != null)
		{
			Material m = collision ? ghostCollisionMaterial : ghostMaterial;

			foreach (var r in renderers)
			{
				r.sharedMaterial = m;
			}
		}
	}

	Quaternion DrawPath(ShipPath path)
	{
		var pointList = path.Points;

		if (pointList == null || pointList.Count < 2)
		{
			return Quaternion.identity;
		}

		var mt = _collision ? invalidMaterial : lineMaterial;
		float q = 3;
		var c = pointList.Count;
		for (int i = 0; i < pointList.Count - 1; i++)
		{
			CameraEx.DrawLine(Camera.main, mt, pointList[i], pointList[i + 1]);
			// Marks turn boundaries: with SimulationTicksPerTurn 10 a tick is drawn at points 9,
			// 19, 29 and so on. d is the segment scaled by 3, so the tick crosses point i at right
			// angles and spans six segment lengths.
			if (i > 0 && (i + 1) % BattleSimulation.SimulationTicksPerTurn == 0)
			{
				var d = (pointList[i + 1] - pointList[i]) * q;

				CameraEx.DrawLine(Camera.main, mt, pointList[i] + d.RotateY(90f), pointList[i] + d.RotateY(-90f));
			}
		}

		return Quaternion.LookRotation(pointList[c - 1] - pointList[c - 2]);
	}
}
