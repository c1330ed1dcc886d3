/*
 * Draws a flat circle of line segments around the object each frame while Show is set, and draws
 * nothing in the map camera mode. Awake clones a loaded material so each ring's tint can change
 * without touching the shared asset, and OnDestroy frees that clone.
 */
using UnityEngine;

public class HighlightRing : MonoBehaviour
{
	public bool Show { get; set; }
	public Vector3 Offset { get; set; }

	private Color highlightColor;
	public Color Color
	{
		get { return highlightColor; }
		set 
		{ 
			highlightColor = value;
			// This needs Awake to have run first, because lineMaterial is created there.
			lineMaterial.SetColor("_TintColor", value); 
		}
	}
	public float Radius { get; set; }
	private Material lineMaterial;
	
	void Awake()
	{
		Material lineMaterialOrigin = Resources.Load<Material>("HighlightLineMaterial");
		
		lineMaterial = Instantiate<Material>(lineMaterialOrigin);
		
		if( lineMaterial == null)
		{
			Debug.LogError("ERROR: cannot find highlightmaterial");
		}
	}
	
	void OnDestroy()
	{
		Destroy(lineMaterial);
	}

	void Update()
	{
		if( !Show || (CameraManager.Instance != null && CameraManager.Instance.ActiveMode == CameraMode.Map) )
			return;
		
		Vector3 prevPoint = Vector3.zero;
		float height = transform.position.y;
		
		// Steps of 6 degrees give 61 points from 0 to 360 inclusive, so 60 segments close the
		// ring; the point at 0 only seeds prevPoint.
		for (float theta = 0; theta <= 360; theta += 6)
		{
			float x = Mathf.Sin(theta*Mathf.Deg2Rad) * Radius;
			float z = Mathf.Cos(theta*Mathf.Deg2Rad) * Radius;
			
			Vector3 endpoint = new Vector3(x+transform.position.x, height, z+transform.position.z);
			
			endpoint += Offset;
			
			if( theta != 0)
			{
				Lines lineRenderer = Camera.main.GetLineRenderer();
				
				if( lineRenderer != null)
					lineRenderer.DrawLine(lineMaterial, prevPoint, endpoint);
			}
			
			prevPoint = endpoint;
		}
	}
	
	public void ShowHighlight(Color color)
	{
		Color = color;
		Show = true;
	}
}
