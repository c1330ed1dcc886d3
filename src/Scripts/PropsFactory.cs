/*
 * Instantiates props from a prototype array matched by case-insensitive name and gives each
 * instance a name with a running counter. It can also report a prototype's renderer bounds size.
 * An unknown name logs a warning and returns null from CreateProp, and returns a zero vector from
 * PropDimensions.
 */
using System;
using System.Linq;

using UnityEngine;

public class PropsFactory : MonoBehaviour
{
	public static PropsFactory Instance;
	
	public GameObject[] propPrototypes;
	
	public int propId;
	
	void Awake()
	{
		propId = 0;
		Instance = this;
	}
	
	public GameObject CreateProp(string propName, Vector3 position, Quaternion rotation, Vector3 localScale)
	{
		var prototype = propPrototypes.Where(x=> string.Compare(x.name, propName, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
		
		if(prototype == null)
		{
			Debug.LogWarning("WARNING: Prop prototype not found :" + propName);
			return null;
		}

		GameObject go = (GameObject)Instantiate(prototype, position, rotation);
		
		go.transform.localScale = localScale;
		// The name uses propName as passed, not the prototype's name. Example: "rock" with propId
		// 7 becomes "rock_0007".
		go.name = string.Format("{0}_{1:0000}", propName, propId);
		propId++;
		
		return go;
	}
	
	public Vector3 PropDimensions(string propName)
	{
		var prototype = propPrototypes.Where(x=> string.Compare(x.name, propName, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
		
		if(prototype == null)
		{
			return Vector3.zero;
		}
		
		MeshRenderer mr = prototype.GetComponent<MeshRenderer>();
		if(mr == null)
		{
			// A prototype without a MeshRenderer also yields a zero size, the same as an unknown
			// name.
			return Vector3.zero;
		}
		
		return mr.bounds.size;
	}
} 
