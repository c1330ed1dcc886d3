/*
 * Spins its object every frame at speedX, speedY and speedZ degrees per second around its local
 * axes.
 */
using UnityEngine;

public class RotationController : MonoBehaviour {
	public float speedX = 20.0f;
	public float speedY = 30.0f;
	public float speedZ = 40.0f;

	private Transform tr;

	void Awake() {
        tr = GetComponent<Transform>();
    }

	void Update () {
		tr.Rotate(speedX * Time.deltaTime, speedY * Time.deltaTime, speedZ * Time.deltaTime);
	}

}
