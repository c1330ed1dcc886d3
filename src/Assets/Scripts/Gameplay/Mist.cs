/*
 * Marks one mist trail: a particle system stretched between two points, plus the fields needed to
 * rebuild it after loading. Public fields are serialized unless marked fsIgnore, so the projectile
 * and shield references are dropped. ReconnectProjectile restores the projectile by its saved
 * object name.
 */
using System;
using UnityEngine;
using FullSerializer;

[RequireComponent(typeof(ParticleSystem))]
[fsObject(MemberSerialization = fsMemberSerialization.OptOut)]
[Serializable]
public class Mist : MonoBehaviour
{
    [fsIgnore]
    public ParticleSystem Particles
    {
        get { return particles; }
    }

    // save values
    public Vector3 TrailStart;
    public Vector3 TrailEnd;
    public int Age;
    public string ProjectileControllerName;

    [fsIgnore]
    public ProjectileController Projectile;
    [fsIgnore]
    public Shields[] Collisions;
    [fsIgnore]
    private ParticleSystem particles;


    void Awake()
    {
        particles = GetComponent<ParticleSystem>();
    }

    void Start()
    {
        ParticleManager.Instance.Add(this.particles, int.MaxValue, false);
    }

    public void ReconnectProjectile()
    {
        if (!string.IsNullOrEmpty(ProjectileControllerName))
        {
            // GameObject.Find looks up by name, so this relies on the projectile keeping a name
            // unique in the scene. If nothing is found, Projectile stays null.
            GameObject projectile = GameObject.Find(ProjectileControllerName);
            if (projectile != null)
            {
                Projectile = projectile.GetComponent<ProjectileController>();
            }
        }
    }
}
