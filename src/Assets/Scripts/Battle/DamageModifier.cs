/*
 * Scales incoming damage by a per-face multiplier on top of the Armour base behaviour. Awake
 * copies the six public face values into an array indexed by Quadrant. ModifierDamage then looks
 * up the face that Armour.DetermineQuadrant reports for an impact point and multiplies the damage
 * by it.
 */
using UnityEngine;
using VOSMT_3D;

public class DamageModifier : Armour 
{
    public float front = 1.0f;
    public float left = 1.0f;
    public float right = 1.0f;
    public float rear = 1.0f;
    public float top = 1.0f;
    public float bottom = 1.0f;
    /// <summary>
    /// Filled only in Awake, so editing the public face values after Awake has no effect on
    /// results.
    /// </summary>
    private float[] modifier = new float[6];

    public float[] Modifiers { get { return modifier; } }

    // Use this for initialization
    protected override void Awake()
    {
        // Armour's own setup runs before the face array is filled.
        base.Awake();

        // Quadrant.Fore        = 4    front
        // Quadrant.Aft         = 5    rear
        // Quadrant.Port        = 2    left     
        // Quadrant.Starboard   = 3    right
        // Quadrant.Top         = 0    top
        // Quadrant.Bottom      = 1    bottom
        modifier[(int)Quadrant.Fore] = this.front;
        modifier[(int)Quadrant.Aft] = this.rear;
        modifier[(int)Quadrant.Port] = this.left;
        modifier[(int)Quadrant.Starboard] = this.right;
        modifier[(int)Quadrant.Top] = this.top;
        modifier[(int)Quadrant.Bottom] = this.bottom;
    }

    public float ModifierDamage(Vector3 impactPoint, float damage, bool applyCriticalTrait)
    {
        Quadrant quadrant = Armour.DetermineQuadrant(this.transform, impactPoint);
        int index = (int)quadrant;
        float factor = modifier[index];

        // Apply critical modifier if any is in place
        if (applyCriticalTrait && factor > 0.0f)
        {
            factor = SkillsAgent.Instance.ApplyFlagshipCriticalModifier(factor);
        }

        // Example: rear = 0.5 and damage 20 gives 10.
        return damage * factor;
    }
}
