using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-wide registry of deployed countermeasures. It is used to make enemy weapon rays more
/// likely to miss.
/// </summary>
public class CountermeasureAgent : MonoBehaviour 
{
    public static CountermeasureAgent Instance;

    private List<Countermeasures> countermeasures;


    /// <summary>
    /// Returns a list of all registered Countermeasures in the scene.
    /// </summary>
    public List<Countermeasures> CounterMeasures
    {
        get { return countermeasures; }
    }


    void Awake()
    {
        Instance = this;
        countermeasures = new List<Countermeasures>();
    }

    /// <summary>
    /// Register a countermeasures instance as active.
    /// </summary>
    public void Register(Countermeasures c)
    {
        // Duplicates are ignored, so a deployment counts at most once in the registered-list pass.
        if (countermeasures.Contains(c) == false)
            countermeasures.Add(c);
    }


    /// <summary>
    /// Deregister a countermeasures instance as active. You may want to do this
    /// when a piece of deployed countermeasures has been destroyed, for example.
    /// </summary>
    public void Deregister(Countermeasures c)
    {
        countermeasures.Remove(c);
    }

    /// <summary>
    /// Returns a 'deflection' factor that can be applied to a 'miss' 
    /// check for a passed ray. This is used to deflect incoming weapon
    /// rays by applying a scale factor to the chance of a miss. If the
    /// source ray is within the range of a countermeasures deployment then
    /// the miss chance is increased.
    /// </summary>
    public float GetDeflectionFactor(Ray source, int firerFaction)
    {
        // Starts at 1 and adds 1 for each enemy deployment. Example: one collider hit plus one
        // registered deployment in range gives 3.
        float scale = 1.0f;
        int cmLayerMask = LayerMask.GetMask("Countermeasures");
        RaycastHit[] hits = Physics.RaycastAll(source, float.MaxValue, cmLayerMask);

        if (hits != null && hits.Length > 0)
        {
            foreach (var hit in hits)
            {
                // A deployment can count twice: once through its collider on the ray and again
                // through the registered list.
                Countermeasures cm = hit.transform.root.GetComponent<Countermeasures>();
                if (cm != null)
                {
                    // Countermeasures of the firer's own faction never add deflection.
                    if (cm.Faction != firerFaction)
                    {
                        scale = scale + 1.0f;
                    }
                }
            }
        }

        // Now check the registered list
        if (countermeasures.Count > 0)
        {
            foreach (var cm in countermeasures)
            {
                float distance = Vector3.Distance(source.origin, cm.transform.position);
                // Only the ray's origin is tested. The radius is converted from metres at 1:10, so
                // 200 m becomes 20 units.
                if (distance < (cm.RangeRadiusInMetres / 10.0f))
                {
                    if (cm.Faction != firerFaction)
                    {
                        scale = scale + 1.0f;
                    }
                }
            }
        }

        return scale;
    }
}
