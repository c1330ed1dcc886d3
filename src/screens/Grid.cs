using UnityEngine;

/// <summary>
/// The battle grid: the battle area runs from 0 to Size on x and from 0 to -Size on z, with GridPlanes height planes
/// GridPlaneSpacing apart. Each battle camera carries one and draws it on the plane at height Y through its
/// Lines (minor lines every spacing, major lines every majorSpacing) while Show is set. The grid of the active camera
/// (CameraManager), or else of the camera last enabled, is the active grid, whose spacing positions snap to.
/// </summary>
public class Grid : MonoBehaviour
{
    public const int GridPlanes = 10;
    public const float GridPlaneSpacing = 10f;

    private static float y;

    /// <summary>
    /// Height of the plane that the grid is drawn on and the cursor moves on.
    /// </summary>
    public static float Y
    {
        get { return y; }
        set { y = value; }
    }

    public static Grid ActiveGrid { get; private set; }

    public int Size = 1000;
    public float spacing = GridPlaneSpacing;
    public float majorSpacing = GridPlaneSpacing * 5f;
    // top of the battle area
    public float height = GridPlanes * GridPlaneSpacing;
    public bool Show;

    public Material lineMaterial;
    public Material majorLineMaterial;

    /// <summary>
    /// The volume ships may move in.
    /// </summary>
    public Bounds BattlefieldBounds
    {
        get
        {
            Bounds bounds = new Bounds();
            bounds.SetMinMax(new Vector3(0f, 0f, -Size), new Vector3(Size, height, 0f));
            return bounds;
        }
    }

    /// <summary>
    /// v with x and z moved to the nearest point of the active grid (height unchanged).
    /// </summary>
    public static Vector3 Snap(Vector3 v)
    {
        float s = ActiveGrid != null && ActiveGrid.spacing > 0f ? ActiveGrid.spacing : GridPlaneSpacing;
        v.x = Mathf.Round(v.x / s) * s;
        v.z = Mathf.Round(v.z / s) * s;
        return v;
    }

    /// <summary>
    /// Makes this the active grid (its camera became the active one).
    /// </summary>
    public void Activate()
    {
        ActiveGrid = this;
    }

    void OnEnable()
    {
        ActiveGrid = this;
    }

    void OnDestroy()
    {
        if (ActiveGrid == this)
        {
            ActiveGrid = null;
        }
    }

    void LateUpdate()
    {
        if (!Show || Size <= 0 || spacing <= 0f)
        {
            return;
        }

        Camera cam = GetComponent<Camera>();
        if (cam == null)
        {
            cam = Camera.main;
        }
        Lines lines = CameraEx.GetLineRenderer(cam);
        if (lines == null)
        {
            return;
        }

        for (float d = 0f; d <= Size; d += spacing)
        {
            Material material = IsMajor(d) ? majorLineMaterial : lineMaterial;
            if (material == null)
            {
                continue;
            }
            lines.DrawLine(material, new Vector3(d, y, 0f), new Vector3(d, y, -Size));
            lines.DrawLine(material, new Vector3(0f, y, -d), new Vector3(Size, y, -d));
        }
    }

    private bool IsMajor(float d)
    {
        if (majorSpacing <= 0f)
        {
            return false;
        }
        float r = Mathf.Repeat(d, majorSpacing);
        return r < 0.001f || majorSpacing - r < 0.001f;
    }
}
