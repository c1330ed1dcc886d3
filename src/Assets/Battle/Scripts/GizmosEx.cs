using UnityEngine;

/// <summary>
/// Gizmo helpers missing from Unity's Gizmos: a circle on the horizontal plane drawn as line segments.
/// Gizmos are editor-only, so at run time nothing shows.
/// </summary>
public static class GizmosEx {

    public static void DrawCircle(Vector3 centre, float radius, int segments) {
        if (segments < 3 || radius <= 0f)
            return;

        float step = (Mathf.PI * 2f) / segments;
        Vector3 previous = centre + new Vector3(radius, 0f, 0f);
        for (int i = 1; i <= segments; i++) {
            float angle = step * i;
            Vector3 next = centre + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
            Gizmos.DrawLine(previous, next);
            previous = next;
        }
    }
}
