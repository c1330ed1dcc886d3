// Stand-in for the TrashMan object pool: spawn instantiates the prefab, despawnAfterDelay destroys the copy later.
using UnityEngine;

public static class TrashMan {
	public static GameObject spawn(GameObject prefab, Vector3 position, Quaternion rotation) {
		GameObject go = (GameObject)Object.Instantiate(prefab, position, rotation);
		go.SetActive(true);
		return go;
	}
	public static void despawnAfterDelay(GameObject go, float delayInSeconds) { if (go != null) Object.Destroy(go, delayInSeconds); }
}
