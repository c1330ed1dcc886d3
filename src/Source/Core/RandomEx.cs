using UnityEngine;

/// <summary>
/// Random numbers for the battle, drawn in turn from a sequence generated up front, so that the same
/// sequence can be played again.
/// </summary>
public class RandomEx
{
    private static RandomEx instance;

    private float[] values = new float[0];
    private int next;

    public static RandomEx Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RandomEx();
            }
            return instance;
        }
    }

    /// <summary>
    /// Makes a new sequence of count numbers and starts from its first.
    /// </summary>
    public void Generate(int count)
    {
        values = new float[count];
        for (int i = 0; i < count; i++)
        {
            values[i] = Random.value;
        }
        next = 0;
    }

    private float Next()
    {
        if (values.Length == 0)
        {
            Generate(2000);
        }
        float value = values[next];
        next = (next + 1) % values.Length;
        return value;
    }

    /// <summary>
    /// 0 to 1, both included.
    /// </summary>
    public float value
    {
        get { return Next(); }
    }

    /// <summary>
    /// A random point on the sphere of radius 1.
    /// </summary>
    public static Vector3 onUnitSphere
    {
        get
        {
            float z = Range(-1f, 1f);
            float angle = Range(0f, 2f * Mathf.PI);
            float r = Mathf.Sqrt(1f - z * z);
            return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
        }
    }

    /// <returns>min to max, max excluded (min when max &lt;= min)</returns>
    public static int Range(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }
        return Mathf.Min(max - 1, min + (int)(Instance.Next() * (max - min)));
    }

    /// <returns>min to max, both included</returns>
    public static float Range(float min, float max)
    {
        return min + Instance.Next() * (max - min);
    }
}
