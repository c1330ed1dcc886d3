/*
 * Loads a text asset once in Start, splits it on newlines, and draws each line as a shadowed label
 * on every pass; Home and "<<" both leave the scene.
 */
using UnityEngine;

public class NautilidUI : MonoBehaviour {

	public GUISkin skin;
	public Texture2D backgroundTexture;
	public ScanlineEffect scanlineEffect;
	public TextAsset nautilidInfoText;
	public AudioClip blipSound;

	string[] _lines;

	// Use this for initialization
	void Start () {
		_lines = nautilidInfoText.text.Split('\n');
	}
	
	void OnGUI () {
		GUI.skin = skin;
		
		GUIEx.BeginScaling();
		
		GUI.DrawTexture(new Rect(0,0,GUIEx.DEFAULT_WIDTH, GUIEx.DEFAULT_HEIGHT), backgroundTexture);
		
		if (GUI.Button(new Rect (20, 680, 80, 80), "Home")) {
			Application.LoadLevel("main_menu");
		}
		scanlineEffect.LabelShadow(new Vector2(350, 70), "FILE : NAUTILID_INTEL");
		for(int i = 0; i < _lines.Length; ++i) { 
			// Lines stack 25 units apart from y 150, so index 3 sits at y 225.
			scanlineEffect.LabelShadow(new Vector2(150, 150 + i * 25), _lines[i]);	
		}

		if (GUI.Button(new Rect (50, 50, 100, 60), "<<")) {
			Application.LoadLevel("data_archives");
		}
		
		GUIEx.EndScaling();
	}
}
