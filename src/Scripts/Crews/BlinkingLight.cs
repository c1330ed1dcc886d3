/*
 * Flashes the first child MeshRenderer: it is hidden for interval seconds, then shown for duration
 * seconds, looping until destroyed; if no renderer is found, nothing starts.
 */
using System.Collections;
using UnityEngine;

public class BlinkingLight : MonoBehaviour
{
    private MeshRenderer cardRenderer;
    public float interval = 10.0f;	
	public float duration = 0.1f;	
		 
	void Start () 
	{
        cardRenderer = GetComponentInChildren<MeshRenderer>();
		
        if (cardRenderer != null)
			StartCoroutine(_Blink());
	}
	
	void OnDestroy() 
	{
		StopAllCoroutines();
	}
	
	IEnumerator  _Blink() 
	{
		while (true) 
		{
            cardRenderer.enabled = false;
			yield return new WaitForSeconds (interval);
            cardRenderer.enabled = true;
			yield return new WaitForSeconds (duration);
		}
	}
}
