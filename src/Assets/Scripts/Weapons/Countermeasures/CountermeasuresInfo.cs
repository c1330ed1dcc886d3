using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A counter measures component attached to a ship. Details the port/starboard point defence arrays.
/// </summary>
public class CountermeasuresInfo : MonoBehaviour 
{
    /// <summary>
    /// The shortest range at which countermeasures can 'detect' a missile and fire. The closer
    /// a missile gets the smaller the arc of coverage becomes.
    /// </summary>
    public float minRange = 20.0f;

    /// <summary>
    /// The maximum range at which countermeasures can 'detect' a missile.
    /// </summary>
    public float maxRange = 100.0f;

    /// <summary>
    /// The angle of coverage; used for vertical and horizontal arc calculations.
    /// </summary>
    public float arcAngleRange = 75.0f;

    /// <summary>
    /// The quadrant of the ship on which the countermeasures are mounted. This should be one of
    /// aft, port, starboard or top.
    /// </summary>
    public Quadrant quadrant;

    /// <summary>
    /// How many points of damage die the countermeasures do to a missile for each barrage fired.
    /// </summary>
    public int damagePoints = 20;


    /// <summary>
    /// The list of missiles detected within range and arc. The direction of the missile is
    /// then worked out; if it can be shot down then one of the countermeasures battery will deal
    /// with the threat.
    /// </summary>
    private List<Missile> missiles;

    private Health health;

    private ShipInfo ship;


    /// <summary>
    /// The health struct for this countermeasures battery
    /// </summary>
    public Health Health
    {
	    get { return health; }
    }


	private void Awake()
    {
        // A Health component is added in Awake, and both its max and current health are set to
        // damagePoints, e.g. 20.
        if (health == null)
            health = this.gameObject.AddComponent<Health>();
        health.CurrentHealth = health.MaxHealth = damagePoints;
        // Quadrant tests use the parent ship's frame, so this component must sit under a ShipInfo.
        ship = this.GetComponentInParent<ShipInfo>();
	}

    /// <summary>
    /// Test if passed point is within the arc of fire by this countermeasures array.
    /// </summary>
    public bool PointInRange(Vector3 targetPoint)
    {
        // First check against distance
        float distance = Vector3.Distance(transform.position, targetPoint);
        // With the defaults, points closer than 20 or farther than 100 are rejected.
        if (distance < this.minRange || distance > this.maxRange)
            return false;

        // Get the direction of the found target point
        Vector3 direction = targetPoint - transform.position;
        // The direction is converted into the ship's local frame, so forward is +z and starboard
        // is +x.
        Vector3 localDirection = ship.transform.InverseTransformDirection(direction);
        localDirection.Normalize();

        Quadrant pointQuadrant;
        // The dominant local axis picks the quadrant. An x/z tie falls to z, and a tie with y goes
        // to Top or Bottom. Example: (0.9, 0.2, 0.4) gives Starboard.
        if (Mathf.Abs(localDirection.x) > Mathf.Abs(localDirection.z))
        {
            if (Mathf.Abs(localDirection.x) > Mathf.Abs(localDirection.y))
            {
                if (localDirection.x < 0.0f)
                    pointQuadrant = Quadrant.Port;
                else
                    pointQuadrant = Quadrant.Starboard;
            }
            else
            {
                if (localDirection.y < 0.0f)
                    pointQuadrant = Quadrant.Bottom;
                else
                    pointQuadrant = Quadrant.Top;
            }
        }
        else
        {
            if (Mathf.Abs(localDirection.z) > Mathf.Abs(localDirection.y))
            {
                if (localDirection.z > 0.0f)
                    pointQuadrant = Quadrant.Fore;
                else
                    pointQuadrant = Quadrant.Aft;
            }
            else
            {
                if (localDirection.y < 0.0f)
                    pointQuadrant = Quadrant.Bottom;
                else
                    pointQuadrant = Quadrant.Top;
            }
        }

        // First check if the missile is within the same quadrant
        if (pointQuadrant != this.quadrant)
            return false;

        // Check the arc angle; skip for heavy batteries
        if (this.arcAngleRange != 90.0f)
        {
            // An arc of exactly 90 skips this test. Otherwise only the horizontal x/z part is
            // used, so height does not narrow the arc.
            Vector2 p2 = new Vector2(localDirection.x, localDirection.z);
            // Unsigned angle from the ship's forward axis, from 0 to 180. Top and Bottom keep it
            // measured from forward.
            float arc = Vector2.Angle(p2, Vector2.up);

            // Change referenced angle on aft and midships 
            // mounting
            switch (quadrant)
            {
                case Quadrant.Aft:
                    // Directly behind gives 180 - 180 = 0, so with a 75 arc, aft accepts 142.5 to
                    // 180 degrees from forward.
                    arc = arc - 180.0f;
                break;

                case Quadrant.Port:
                    // Abeam gives 90 - 90 = 0. Because the angle is unsigned, port and starboard
                    // share the same formula.
                    arc = arc - 90.0f;
                break;

                case Quadrant.Starboard:
                    arc = arc - 90.0f;
                break;
            }

            // With 75 the allowed band is ±37.5. Example: a starboard point 60 degrees off the bow
            // gives -30 and is accepted.
            if (arc < -(this.arcAngleRange / 2.0f) || arc > (this.arcAngleRange / 2.0f))
                return false;
        }

        return true;
    }
}
