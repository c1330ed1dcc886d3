/*
 * Editor gizmo that draws a yellow line from each brain to its assigned target; AIOverlord
 * refreshes Brains whenever ships are created or destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIOverloadDebug : MonoBehaviour {

    public List<AIBrain> Brains { get; set; }

    void OnDrawGizmos() {
        if (Brains != null) {
            Gizmos.color = Color.yellow;
            foreach (AIBrain brain in Brains) {
                if (brain.AssignedTarget != null) {
                    Gizmos.DrawLine(brain.transform.position, brain.AssignedTarget.transform.position);
                }
            }
        }
    }
}
