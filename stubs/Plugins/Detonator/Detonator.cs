// Stand-in for the Detonator explosion asset: holds its settings; Explode records it and destroys the object destroyTime seconds later; draws nothing.
using UnityEngine;

public class Detonator : MonoBehaviour {
	public float duration = 3f;
	public float destroyTime = 7f;
	public bool exploded;

	public void Explode() {
		exploded = true;
		if (destroyTime > 0f) Destroy(gameObject, destroyTime);
	}
}
