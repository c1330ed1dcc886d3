/*
 * Shared obstacle base; Asteroid uses size for model scale and position shift.
 */
using UnityEngine;

public class Obstacle : EventReceiverBehaviour
{
	public int size;
}
