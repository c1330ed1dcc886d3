/*
 * TurnOff stops emission on every listed legacy particle emitter.
 */
using UnityEngine;

public class EnginesParticles : MonoBehaviour
{ 
    public ParticleEmitter[] engines;

    public void TurnOff()
    {
        foreach (var pe in engines)
            pe.emit = false;
    }
}
