/*
 * Turns transformToOrientate 180° about world up in eighteen 10° steps, 0.05 s apart, and then
 * toggles reversed. ResetOrientation runs the same turn only when reversed is set.
 */
using UnityEngine;
using System.Collections;
using FullSerializer;

public class Orientation : MonoBehaviour
{
	public Transform transformToOrientate;

	private bool reversed;

	private void Start()
	{
		reversed = false;
	}

	public void ReverseOrientation()
	{
		StartCoroutine(_ReverseOrientation());
	}

	private IEnumerator _ReverseOrientation()
	{
		for(int i = 0; i < 180; i += 10)
		{
			transformToOrientate.Rotate(Vector3.up, 10.0f, Space.World);
			yield return new WaitForSeconds(0.05f);
		}

		reversed = !reversed;
	}

	public void ResetOrientation()
	{
		if(reversed)
		{
			StartCoroutine(_ReverseOrientation());
		}
	}
}
