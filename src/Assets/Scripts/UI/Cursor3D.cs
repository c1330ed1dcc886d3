using System.Linq;
using UnityEngine;

/// <summary>
/// A directionless cursor normally positioned using mouse movement. The cursor hovers above or below a plane based on 
/// either the scroll wheel or by using the up/down movement inputs. Snaps grid based on location.
/// </summary>
public class Cursor3D : MonoBehaviour 
{
    /// <summary>
    /// The lower/upper boundary for the cursor movement. By default 1 & 10.
    /// </summary>
    public float minY = 1.0f;
    public float maxY = 10.0f;

    /// <summary>
    /// A material used to draw a plain line.
    /// </summary>
    public Material lineMaterial;


    /// <summary>
    /// The color of the 3D cursor mesh when in a valid location.
    /// </summary>
    public Color validLocationColor;


    /// <summary>
    /// The color of the 3D cursor mesh when in an invalid location.
    /// </summary>
    public Color invalidLocationColor;


    private bool showLine;

    private Vector3 lineEnd;

    /// <summary>
    /// The plane which defines the height; that is, all movements are based on a position above or below this plane.
    /// </summary>
    private Plane plane;

    private bool validLocation;


    private float vol;


    void Awake()
    {
        // Horizontal plane through y = 0. UpdatePosition moves it to the cursor's current height.
        plane = new Plane(Vector3.up, 0.0f);
        validLocation = true;
    }


    public bool Valid
    {
        get { return validLocation; }
        set 
        {
            // The material is touched only when the value changes. Renderer.material gives this
            // renderer its own material instance, so the tint affects only this cursor.
            if (value != validLocation)
            {
                Color tintColor = (value == true) ? validLocationColor : invalidLocationColor;
                gameObject.GetComponent<Renderer>().material.SetColor("_tint_color", tintColor);

                validLocation = value;
            }
        }
    }


    /// <summary>
    /// Force the 3D cursor to show its line. This is separate from the mouse-over style highlighting; 
    /// it is useful when you've already clicked a location but want to keep the line.
    /// </summary>
    /// <param name="origin"></param>
    public void ShowLine(Vector3 origin)
    {
        // Keeps the line visible until showLine is cleared, independent of mouse movement.
        this.lineEnd = origin;
        this.showLine = true;
    }


    /// <summary>
    /// Moves the cursor position (x/z) based on the mouse position.
    /// </summary>
    public void UpdatePosition()
    {
        // Update the plane height
        plane.distance = -transform.position.y;

        // First update the 3dCursor
        Ray cursorRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        // The plane is raised to the cursor's own height (distance -y for an up normal, e.g. y 4
        // gives -4), so only x and z change. If the ray is parallel to the plane or meets it
        // behind the camera, the position is left as it was.
        float rayDistance = 0.0f;
        if (plane.Raycast(cursorRay, out rayDistance))
        {
            Vector3 cursorLoc = cursorRay.GetPoint(rayDistance);
            // Snapping happens after the intersection, so the cursor jumps between grid cells.
            cursorLoc = Grid.Snap(cursorLoc);

            transform.position = cursorLoc;
        }
    }


    private void Update()
    {
        // Drawn every frame from the cursor's position to the point passed to ShowLine.
        if (showLine)
        {
            // Draw the lines
            CameraEx.DrawLine(Camera.main, lineMaterial, transform.position, lineEnd);
        }
    }
}
