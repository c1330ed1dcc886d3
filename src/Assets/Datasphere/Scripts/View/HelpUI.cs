/*
 * Shows one of two full-screen help pages. A toggle button flips _pageNo between 0 and 1, and a
 * Home button loads the main menu and disables all buttons through _showing.
 */
using UnityEngine;

public class HelpUI : MonoBehaviour {

	#region Public Component Field
	public Texture2D[] helpPageTexture;
	public AudioClip selectedSound;
	public GUISkin skin;
	public ScanlineEffect scanlineEffect;

	#endregion

	#region Private Fields
	private int _pageNo;

	private bool _showing;

	#endregion

	#region Unity Event Handling
	void Start () {
		_pageNo = 0;
	}

	void Update () {
	
	}

	void OnGUI () {
		GUI.skin = skin;
		GUIEx.BeginScaling();
		// helpPageTexture needs at least two entries, since _pageNo reaches 1.
		GUI.DrawTexture(new Rect(0,0,GUIEx.DEFAULT_WIDTH, GUIEx.DEFAULT_HEIGHT), helpPageTexture[_pageNo]);
		
		GUI.enabled = !_showing;
	
		if (scanlineEffect.Button(new Rect (20, 680, 80, 80), "Home")) {
			Application.LoadLevel("main_menu");
			_showing = true;
		}

        string toggleButtonText = _pageNo == 0 ? "Combat" : "How to Play";

		if (scanlineEffect.Button(new Rect (850, 680, 150, 80), toggleButtonText)) {
			if(_pageNo == 0) {
				_pageNo = 1;
			} else {
				_pageNo = 0;
			}
		}

		GUIEx.EndScaling();	

	}
	#endregion
}
