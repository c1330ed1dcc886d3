/*
 * At Start, if the ShipInfo on the same object is dormant, turns the lens flare off and swaps in
 * the dormant material; Awaken restores the flare and the active material. Each reference is
 * optional and skipped when null.
 */
using UnityEngine;

public class DormancyController : MonoBehaviour
{
    public MeshRenderer MeshRenderer;
    public Material DormantMaterial;
    public Material ActiveMaterial;
    public LensFlare Flare;

    ShipInfo Ship;

    // Use this for initialization
    void Start()
    {
        Ship = GetComponent<ShipInfo>();

        if (Ship.IsDormant)
        {
            if (Flare != null)
                Flare.enabled = false;

            if (MeshRenderer != null && DormantMaterial != null)
                MeshRenderer.material = DormantMaterial;
        }
    }

    /// <summary>
    /// IsDormant is not checked here, so calling Awaken on an active ship only reapplies the active
    /// look.
    /// </summary>
    public void Awaken()
    {
        if (Flare != null)
            Flare.enabled = true;

        if (MeshRenderer != null && ActiveMaterial != null)
            MeshRenderer.material = ActiveMaterial;
    }
}
