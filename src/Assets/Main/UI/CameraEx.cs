using UnityEngine;

/// <summary>
/// Camera extensions that draw lines, circles and arcs in the 3D world through the camera's Lines component
/// (added to the camera when it has none). Shapes are drawn for one frame.
/// </summary>
public static class CameraEx
{
    /// <summary>
    /// The camera's Lines component, added when missing; null for no camera.
    /// </summary>
    public static Lines GetLineRenderer(this Camera camera)
    {
        if (camera == null)
        {
            return null;
        }

        Lines lines = camera.GetComponent<Lines>();
        if (lines == null)
        {
            lines = camera.gameObject.AddComponent<Lines>();
        }
        return lines;
    }

    public static void DrawLine(this Camera camera, Material material, Vector3 from, Vector3 to)
    {
        Lines lines = GetLineRenderer(camera);
        if (lines != null)
        {
            lines.DrawLine(material, from, to);
        }
    }

    /// <summary>
    /// A circle of the given radius about centre, in the plane normal to normal, as segments straight lines.
    /// </summary>
    public static void DrawCircle(this Camera camera, Material material, Vector3 centre, Vector3 normal, float radius, int segments)
    {
        DrawArc(camera, material, centre, normal, radius, 0f, 360f, segments);
    }

    /// <summary>
    /// An arc about centre from startAngle to endAngle (degrees, turning about axis the way Quaternion.AngleAxis
    /// does; with axis up, angles are headings as in eulerAngles.y), as segments straight lines.
    /// </summary>
    public static void DrawArc(this Camera camera, Material material, Vector3 centre, Vector3 axis, float radius, float startAngle, float endAngle, int segments)
    {
        Lines lines = GetLineRenderer(camera);
        if (lines == null)
        {
            return;
        }

        segments = Mathf.Max(1, segments);
        Vector3 reference = ArcReference(axis) * radius;
        float step = (endAngle - startAngle) / segments;
        Vector3 last = centre + Quaternion.AngleAxis(startAngle, axis) * reference;
        for (int i = 1; i <= segments; i++)
        {
            Vector3 current = centre + Quaternion.AngleAxis(startAngle + step * i, axis) * reference;
            lines.DrawLine(material, last, current);
            last = current;
        }
    }

    /// <summary>
    /// A circle like DrawCircle whose segments are drawn in dashes: dashSegments drawn, then gapSegments left out.
    /// </summary>
    public static void DrawDashedCircle(this Camera camera, Material material, Vector3 centre, Vector3 normal, float radius, int segments, int dashSegments, int gapSegments)
    {
        Lines lines = GetLineRenderer(camera);
        if (lines == null)
        {
            return;
        }

        segments = Mathf.Max(1, segments);
        dashSegments = Mathf.Max(1, dashSegments);
        gapSegments = Mathf.Max(0, gapSegments);
        int period = dashSegments + gapSegments;
        Vector3 reference = ArcReference(normal) * radius;
        float step = 360f / segments;
        Vector3 last = centre + reference;
        for (int i = 1; i <= segments; i++)
        {
            Vector3 current = centre + Quaternion.AngleAxis(step * i, normal) * reference;
            if ((i - 1) % period < dashSegments)
            {
                lines.DrawLine(material, last, current);
            }
            last = current;
        }
    }

    // unit vector at angle 0 of an arc about axis: forward, or right when the axis is along forward
    private static Vector3 ArcReference(Vector3 axis)
    {
        axis = axis.normalized;
        Vector3 reference = Vector3.forward - axis * Vector3.Dot(Vector3.forward, axis);
        if (reference.sqrMagnitude < 0.0001f)
        {
            reference = Vector3.right - axis * Vector3.Dot(Vector3.right, axis);
        }
        return reference.normalized;
    }
}
