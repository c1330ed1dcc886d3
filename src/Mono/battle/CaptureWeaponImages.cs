/*
 * Photographs each weapon entry in turn. Capture starts a coroutine that moves the main camera to
 * a fixed diagonal offset from the entry's lookAt object and aims it there. It then sets the
 * orthographic size from distance and saves a screenshot named after the entry.
 */
using UnityEngine;
using System.Collections;

public class CaptureWeaponImages : MonoBehaviour 
{
    [System.Serializable]
    public class CaptureImageWeaponsInfo
    {
        public string name;
        public GameObject lookAt;
        public float distance;
    }
    public CaptureImageWeaponsInfo[] weapons;
    public void Capture()
    {
        StartCoroutine(_Capture());
    }


    IEnumerator _Capture()
    {
        // Capture weapon images
        Vector3 offset = new Vector3(-1.0f, 1.0f, 1.0f);
        
        foreach(var w in weapons)
        {
            Vector3 v = w.lookAt.transform.position;
            // The offset becomes (-10, 10, 10), so an object at the origin is viewed from (-10,
            // 10, 10).
            v += offset * 10.0f;;
            
            Camera.main.transform.position = v;
            Camera.main.transform.LookAt(w.lookAt.transform.position);

            Camera.main.orthographicSize = w.distance;
            yield return new WaitForEndOfFrame();
            
            // Two end-of-frame waits let the new camera pose render before the screenshot is
            // taken.
            yield return new WaitForEndOfFrame();
            Application.CaptureScreenshot(w.name + ".png");
            
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }

    }
}
