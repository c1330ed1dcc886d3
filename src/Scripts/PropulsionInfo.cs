/*
 * Holds a ship's speed limits and plays a looping 3D engine sound from a child object placed
 * behind the ship. Both engine methods do nothing when no loop clip is assigned.
 */
using UnityEngine;

public class PropulsionInfo : MonoBehaviour 
{
	
	public float MinVelocity = 0.1f;
	public float MaxVelocity = 0.5f;
	
	public AudioClip EngineLoop;
	public UnityEngine.Audio.AudioMixerGroup EngineGroup;
	
	private AudioSource engineLoopSource;
	
	
	public float BurstVelocity 
	{
		get 
		{
			// Burst speed is 90% of the maximum; with the default 0.5 it is 0.45.
			return MaxVelocity * 0.9f;
		}
	}
	
	public void StartEngineLoop(float space)
	{
		if(EngineLoop == null)
		{
			return;
		}
		
		GameObject go = new GameObject("EngineLoop");
		go.transform.parent = transform;
		// The sound source sits space units behind the ship, along its negative forward axis.
		go.transform.position = transform.position + (-transform.forward * space);
		
		engineLoopSource = go.AddComponent<AudioSource>();
		engineLoopSource.clip = EngineLoop;
		engineLoopSource.loop = true;
		engineLoopSource.spatialBlend = 1.0f;
		engineLoopSource.maxDistance = 100.0f;
		// Volume falls off linearly to silence at 100 units.
		engineLoopSource.rolloffMode = AudioRolloffMode.Linear;
		engineLoopSource.outputAudioMixerGroup = EngineGroup;
		engineLoopSource.Play();
	}
	
	public void StopEngineLoop()
	{
		if(EngineLoop == null)
		{
			return;
		}
		
		if(engineLoopSource != null)
		{
			engineLoopSource.Stop();
		}
	}
}
