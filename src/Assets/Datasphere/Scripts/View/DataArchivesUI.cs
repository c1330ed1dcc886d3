/*
 * Draws the archive menu on each OnGUI pass in the scaled virtual resolution: a background, two
 * labels, a Home button, and one icon button for each buttonRect entry. Clicking an entry calls
 * DoOption, which loads the matching scene and sets _disableUI. That greys out every button, Home
 * included, on later passes while the load is pending.
 */
using UnityEngine;

public class DataArchivesUI : MonoBehaviour {

	#region Public Component Fields
	public GUISkin skin;
	public Texture2D[] buttonIconTextures;
	public string[] buttonText;
	public Texture2D backgroundTexture;
	public AudioClip blipSound;
	public ScanlineEffect scanlineRenderer;
	public Rect[] buttonRect;
	#endregion

	#region Private Fields
	private bool _disableUI;

	#endregion

	#region Unity Event Handling
	void Start () {
	
	}

	void Update () {
	
	}

	void OnGUI () {
		GUIEx.BeginScaling();
		GUI.skin = skin;
		GUI.DrawTexture(new Rect(0,0,GUIEx.DEFAULT_WIDTH, GUIEx.DEFAULT_HEIGHT), backgroundTexture);

		scanlineRenderer.LabelShadow(new Vector2(70, 70), "DATA ARCHIVES");
		scanlineRenderer.LabelShadow(new Vector3(400, 580), "Please select a file to open");

		GUI.enabled = !_disableUI;

		if (scanlineRenderer.Button(new Rect (20, 680, 80, 80), "Home")) {
			Application.LoadLevel("main_menu");
		}

		// buttonRect sets the count, so buttonText and buttonIconTextures need at least as many
		// entries or indexing throws.
		for(int i = 0; i < buttonRect.Length; ++i) {
			GUIContent content = new GUIContent(buttonText[i], buttonIconTextures[i]);
			if(scanlineRenderer.Button(buttonRect[i], content, skin.GetStyle("Button"))) { 
				DoOption(i);	
			}
		}

		GUIEx.EndScaling();
	}

	#endregion

	#region Private Methods
	private void DoOption(int optionId) {
		// Only indices 0 to 3 load a scene; any other index still disables the UI.
		switch(optionId) {
		case 0: 
			Application.LoadLevel("story");
			break;
		case 1:
			Application.LoadLevel("timeline");
			break;
		case 2:
			Application.LoadLevel("ships_info");
			break;
		case 3:
			Application.LoadLevel("nautilid_intel");
			break;
		}
		_disableUI = true;
	}
	#endregion
}
