using UnityEngine;

namespace Extensions
{
    /// <summary>
    /// Vector3 extension methods: turns about the Y and Z axes by angles in radians.
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// v turned about the Y axis by angle radians (see VectorUtils.RotateY).
        /// </summary>
        public static Vector3 RotateY(this Vector3 v, float angle)
        {
            return VectorUtils.RotateY(v, angle);
        }

        /// <summary>
        /// v turned about the Z axis by angle radians, the way Quaternion.Euler(0, 0, degrees) * v does:
        /// right turns towards up.
        /// </summary>
        public static Vector3 RotateZ(this Vector3 v, float angle)
        {
            float sin = Mathf.Sin(angle);
            float cos = Mathf.Cos(angle);
            return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
        }
    }
}
