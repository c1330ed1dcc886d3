/*
 * Pages through ship entries held in the parallel arrays shipInfoText and shipImageTexture.
 * PreparePage caches the current page's text lines and image, and OnGUI draws them through
 * ShowPage along with "<<" and ">>" buttons and a row of page lights. Stepping past either end
 * returns to the data archives scene.
 */
using UnityEngine;

public class ShipsUI : MonoBehaviour {

	public GUISkin skin;
	public Texture2D backgroundTexture;
	public ScanlineEffect scanlineRenderer;
	public Texture2D[] shipImageTexture;
	public TextAsset[] shipInfoText;
	public Texture2D lightOn;
	public Texture2D lightOff;
	public AudioClip blipSound;
	
	private string[] _lines;
	private int _pageNo;
	private Texture2D _shipTexture;
	
	// Use this for initialization
	void Start () {
		PreparePage(0);
	}
	
	/// <summary>
	/// Both arrays need an entry for pageNo; Start calls this with 0, so neither may be empty.
	/// </summary>
	void PreparePage(int pageNo) {
		_lines = shipInfoText[pageNo].text.Split('\n');
		_shipTexture = shipImageTexture[pageNo];
	}

	void OnGUI () {
		GUI.skin = skin;
		
		GUIEx.BeginScaling();
		
		GUI.DrawTexture(new Rect(0,0,GUIEx.DEFAULT_WIDTH, GUIEx.DEFAULT_HEIGHT), backgroundTexture);
		scanlineRenderer.LabelShadow(new Vector2(350, 70), "FILE : ALLIANCE_VESSEL_SPECS");
		
		if (GUI.Button(new Rect (20, 680, 80, 80), "Home")) {
			Application.LoadLevel("main_menu");
		}
		
		ShowPage();
		
		// play navigation buttons
		if (GUI.Button(new Rect (50, 50, 100, 60), "<<")) {
			if (_pageNo > 0) {
				_pageNo--;
				PreparePage(_pageNo);
			} else {
				BackToMenu();
			}
		}
		
		if (GUI.Button(new Rect (874, 50, 100, 60), ">>")) {
			if (_pageNo < shipInfoText.Length-1) {
				_pageNo++;
				PreparePage(_pageNo);
			} else {
				BackToMenu();
			}
		}
		
		int startX = 660;
		for (int i = 0; i < shipInfoText.Length; i++) {
			// Each light sits 26 units right of the previous one, so with three pages the lights
			// are at x 660, 686 and 712, and the lit one marks _pageNo.
			scanlineRenderer.DrawTexture(new Rect (startX, 70, 24, 24), i == _pageNo ? lightOn : lightOff);
			startX += 26;
		}
		
		GUIEx.EndScaling();
	}
	
	void ShowPage() {
		for(int i = 0; i < _lines.Length; ++i) { 
			scanlineRenderer.LabelShadow(new Vector2(70, 150 + i * 30), _lines[i]);	
		}
		
		// A null image entry is allowed; that page then shows only text.
		if (_shipTexture != null) {
			scanlineRenderer.DrawTexture(new Rect(620, 445, 256, 192), _shipTexture);
		}
	}

	void BackToMenu() {
		Application.LoadLevel("data_archives");
	}
}
