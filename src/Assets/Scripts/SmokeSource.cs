/*
 * Holds one GameObject reference, serialized but hidden from the Inspector.
 */
using UnityEngine;

public class SmokeSource : MonoBehaviour {
	[HideInInspector] public GameObject smoke;
	
}
