/*
 * Accumulates fractional missile growth on a ship and adds a whole missile once it passes 1.
 */
using UnityEngine;

[RequireComponent(typeof(ShipInfo))]
public class MissileRegenerator : MonoBehaviour
{
    float missileGrown;
    ShipInfo ship;
    // Use this for initialization
    void Start()
    {
        ship = GetComponent<ShipInfo>();
    }

    public void Regenerate(float amount)
    {
        missileGrown += amount;

        // The total must be strictly above 1, and at most one missile is added per call; the
        // excess carries over.
        if (missileGrown > 1)
        {
            Debug.Log(ship + " grown a new missile!");
            missileGrown -= 1;
            ship.Missiles++;
        }
    }
}
