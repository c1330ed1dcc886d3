/*
 * Exposes a public HubUI field for a scene to assign; it has no behaviour.
 */
using UnityEngine;

public class HubDeveloperHelper : MonoBehaviour
{
    public HubUI hubUI;
}
