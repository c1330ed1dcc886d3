using System;
using UnityEngine;

/// <summary>
/// The battle cameras: one camera object per CameraMode (config, set in the inspector), of which one is active at a
/// time. Keeps the camera target (a ship) for all of them, and reads the camera controls from the input: scrolling
/// with the arrow keys, zoom with the mouse wheel, turning by dragging with the right mouse button.
/// </summary>
public class CameraManager : MonoBehaviour
{
	[Serializable]
	public class CameraConfig
	{
		public CameraMode mode;
		public KeyCode shortcutKey;
		public GameObject camera;
	}

	public static CameraManager Instance;

	public CameraConfig[] config;

	private Transform target;
	private bool started;

	/// <summary>
	/// The orbit camera (CameraMode.Default).
	/// </summary>
	public OrbitCamera Orbit { get; private set; }

	public CameraMode ActiveMode { get; private set; }

	/// <summary>
	/// What the cameras look at; setting it points every camera that follows a target at it.
	/// </summary>
	public Transform Target
	{
		get { return target; }
		set
		{
			target = value;
			if (config != null)
			{
				foreach (CameraConfig cfg in config)
				{
					SetTarget(cfg.camera, value);
				}
			}
		}
	}

	void Awake()
	{
		Instance = this;
		CameraConfig orbit = FindConfig(CameraMode.Default);
		if (orbit != null && orbit.camera != null)
		{
			Orbit = orbit.camera.GetComponent<OrbitCamera>();
		}
		if (Orbit == null)
		{
			Orbit = FindObjectOfType<OrbitCamera>();
		}
	}

	void Start()
	{
		ChangeCamera(ActiveMode);
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Makes the camera of mode the active one.
	/// </summary>
	public void ChangeCamera(CameraMode mode)
	{
		if (started && mode == ActiveMode)
		{
			return;
		}

		CameraConfig chosen = FindConfig(mode);
		if (chosen == null || chosen.camera == null)
		{
			Debug.LogWarning("CameraManager: no camera configured for " + mode);
			return;
		}

		foreach (CameraConfig cfg in config)
		{
			if (cfg != chosen && cfg.camera != null && cfg.camera != chosen.camera)
			{
				cfg.camera.SetActive(false);
			}
		}

		chosen.camera.tag = "MainCamera";
		chosen.camera.SetActive(true);
		SetTarget(chosen.camera, target);
		Grid grid = chosen.camera.GetComponent<Grid>();
		if (grid != null)
		{
			grid.Activate();
		}

		ActiveMode = mode;
		started = true;
	}

	/// <summary>
	/// The scroll directions asked for (ScrollDirection flags).
	/// </summary>
	public static int GetScrollDirection()
	{
		int direction = ScrollDirection.None;
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			direction |= ScrollDirection.Left;
		}
		if (Input.GetKey(KeyCode.RightArrow))
		{
			direction |= ScrollDirection.Right;
		}
		if (Input.GetKey(KeyCode.UpArrow))
		{
			direction |= ScrollDirection.Up;
		}
		if (Input.GetKey(KeyCode.DownArrow))
		{
			direction |= ScrollDirection.Down;
		}
		return direction;
	}

	/// <summary>
	/// Zoom asked for this frame: positive zooms in.
	/// </summary>
	public static float GetZoom()
	{
		return Input.GetAxis("Mouse ScrollWheel");
	}

	/// <summary>
	/// Turn about the vertical axis asked for this frame: the horizontal mouse movement while the right button is
	/// held.
	/// </summary>
	public static float GetYRotation()
	{
		if (Input.GetMouseButton(1))
		{
			return Input.GetAxis("Mouse X");
		}
		return 0f;
	}

	private CameraConfig FindConfig(CameraMode mode)
	{
		if (config == null)
		{
			return null;
		}
		foreach (CameraConfig cfg in config)
		{
			if (cfg.mode == mode)
			{
				return cfg;
			}
		}
		return null;
	}

	private static void SetTarget(GameObject cameraObject, Transform target)
	{
		if (cameraObject == null)
		{
			return;
		}

		OrbitCamera orbit = cameraObject.GetComponent<OrbitCamera>();
		if (orbit != null)
		{
			orbit.Target = target;
		}
		OverheadCamera overhead = cameraObject.GetComponent<OverheadCamera>();
		if (overhead != null)
		{
			overhead.Target = target;
		}
		FixedCamera fixedCamera = cameraObject.GetComponent<FixedCamera>();
		if (fixedCamera != null)
		{
			fixedCamera.Target = target;
		}
	}
}
