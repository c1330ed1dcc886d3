/*
 * Holds a launcher and widget id; DisableMovement switches off the collider.
 */
using UnityEngine;

public class AreaOfEffectMarker : MonoBehaviour
{
    public MissileLauncher Launcher;
    public int WidgetId;

    public void DisableMovement()
    {
        GetComponent<Collider>().enabled = false;
    }
}
