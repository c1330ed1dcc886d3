/*
 * Keeps a scene-wide list of mines, which other code fills through RegisterMine and reads through
 * the static Instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class MineAgent : MonoBehaviour {
	public static MineAgent Instance;

	private List<GameObject> mines;

	public List<GameObject> Mines {
		get{return mines;}
	}

	void Awake(){
		// Instance points at the last agent to run Awake.
		Instance=this;
		this.mines=new List<GameObject>();
	}

	public void RegisterMine(GameObject mine){
		mines.Add(mine);
	}

}
