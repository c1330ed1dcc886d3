/*
 * Spawns one random model as a child, scaled by size and given a random rotation. The asteroid
 * then shifts itself by half its size along +x and −z. Each frame it spins about a random unit
 * axis at 0.5 to 2 degrees per second.
 */
using System;
using UnityEngine;
using FullSerializer;

public class Asteroid : Obstacle
{
	public GameObject[] models;

	private Vector3 rotationVector;
	private float rotationSpeed;

	private void Start()
	{
		// The integer Range excludes its upper bound, so any model index can be picked.
		GameObject model = GameObject.Instantiate(models[UnityEngine.Random.Range(0, models.Length)]);
		model.transform.parent = this.gameObject.transform;
		model.transform.localScale = new Vector3(size,size,size);
		model.transform.localPosition = Vector2.zero;
		model.transform.localRotation = Quaternion.Euler(UnityEngine.Random.Range(0,360), UnityEngine.Random.Range(0,360), UnityEngine.Random.Range(0,360));

		Vector3 pos = transform.position;
		pos.x += (float)size / 2;
		pos.z -= (float)size / 2;

		transform.position = pos;

		rotationVector = new Vector3(UnityEngine.Random.Range(-1f,1f), UnityEngine.Random.Range(-1f,1f),UnityEngine.Random.Range(-1f,1f));
		rotationVector.Normalize();

		rotationSpeed = UnityEngine.Random.Range(0.5f, 2.0f);
	}

	private void Update()
	{
		transform.Rotate(rotationVector * Time.deltaTime * rotationSpeed, Space.Self);
	}
}
