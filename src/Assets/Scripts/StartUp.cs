/*
 * Drives the boot sequence. Awake creates the SteamManager object and registers the general string
 * repository. Start then runs as a coroutine: it applies saved audio volumes, shows three splash
 * logos in turn, and either loads the main menu or opens the serial entry dialog. OnGUI draws the
 * current splash and its fade to black, plus a loading label once _Load begins. The dialog's
 * buttons call OnValidateSerial, OnEnterSerial and OnCancelSerial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.Cloud.Analytics;

using Steamworks;

public class StartUp : MonoBehaviour {

	#region Public Inspector Fields
	// reference to the volume mixer
	public AudioMixer mixer;
	
	// splash screen and black-background values
	public Texture2D calriVikLogo;
	public Texture2D torletroLogo;
	public Texture2D soldaLixLogo;
	public Texture2D black;

	public GUIStyle loadingStyle;
	
	public GameObject confirmPanel;
	
		// serial verification
	public int expiryYear;
    public int expiryMonth;
    public int expiryDayOfMonth;

	public TextAsset serials;
	
	public GameObject serialEntryDialog;
	
	public UIInput serialField;
	public UIButton proceedButton;
	public UILabel serialOKLabel;
	#endregion
	
	#region Private Fields
	// reference for currently displayed splash logo
	private Texture2D splashImage;
	private float alpha;
	private TextRepository generalStrings;
	#endregion
	
	#region Private Constant Fields
	// private string handle for serial number
	private const string SERIAL_KEY = "Serial_Key";
    private const string STEAM_CHECK = "SteamStart";
	#endregion
	
	#region Unity Event Handling
	// Use this for initialization
	void Awake () {
        new GameObject("SteamManager").AddComponent<SteamManager>();
        serialEntryDialog.SetActive (false);
		// initialize loading data for loading screen
		generalStrings = new TextRepository();
		// Loaded in Awake so the loading label's string is ready before OnGUI first needs it.
		generalStrings.LoadFromResource("generalStrings");
		RepositoryManager<TextRepository>.Instance.RegisterRepository("generalStrings", generalStrings);
	}

	IEnumerator Start () {
		// Each step is awaited, so the splashes start only after the mixer volumes are set, and
		// the serial check waits for the last splash.
		yield return StartCoroutine(_Configure());
		yield return StartCoroutine(_ShowSplash(torletroLogo));
		yield return StartCoroutine(_ShowSplash(calriVikLogo));
        yield return StartCoroutine(_ShowSplash(soldaLixLogo));
        
        yield return new WaitForSeconds(0.5f);

        Debug.Log("start serial check");
        bool ok = SerialCheck();
        
        if (ok) {
            StartCoroutine(_Load());
        } else {
            // With the dialog open, the field takes focus and Proceed stays disabled until
            // OnValidateSerial accepts the entry.
            serialEntryDialog.SetActive(true);
            serialField.isSelected = true;
            proceedButton.isEnabled = false;
        }
	}
	
	void OnGUI() {
		if (splashImage != null) {
			// draw the currently displayed splash logo
			GUI.color = Color.white;
			// Centers the logo; a 512-pixel-wide logo on a 1920-pixel screen starts at x 704.
			float startX = (Screen.width - splashImage.width) / 2;
			float startY = (Screen.height - splashImage.height) / 2;
			GUI.DrawTexture(new Rect(startX, startY, splashImage.width, splashImage.height), splashImage);
			
			// use fade in alpha value to fade display to black
			if (alpha > 0) {
                // The black overlay grows more opaque as alpha climbs, so the logo fades out
                // rather than in.
                GUI.color = new Color(1, 1, 1, Mathf.Clamp01(alpha));
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), black);
			}
		}
		if (loading) {
			GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2,
				200, 50), generalStrings.GetString(33), loadingStyle);
		}
	}
	#endregion
	
	#region Private Methods

	private bool SerialCheck() {
        
        // A PlayerPrefs flag limits the activation report to the first run where the flag is
        // unset, which sends an activate event keyed on the Steam user ID. The result is true on
        // every path.
        int visited = PlayerPrefs.GetInt(STEAM_CHECK, 0);

        if (visited == 0) {
            PlayerPrefs.SetInt(STEAM_CHECK, 1);
            string key = "Key:" + SteamUser.GetSteamID();
            GA.API.Design.NewEvent(key);

            UnityAnalytics.CustomEvent("activate", new Dictionary<string, object>() {
                { "platform", "steam" },
                { "key", key }
            });
        }
		return true;
	}

	private bool CheckKey(string key) {
        return false;    
	}

	#endregion

	#region Serial Key screen related
	
	public void OnEnterSerial() {
		// This only trims before hashing, so an upper-case match relies on OnValidateSerial having
		// already rewritten the field.
		string enteredSerial = Sha1.Sha1.Sha1Sum(serialField.value.Trim());
		if (CheckKey(enteredSerial)) {

            UnityAnalytics.CustomEvent("activate", new Dictionary<string, object>() {
                { "platform", "store" },
                { "key", enteredSerial }
            });

            string key = "Key:" + enteredSerial;
            GA.API.Design.NewEvent(key);

			PlayerPrefs.SetString(SERIAL_KEY, enteredSerial);
			StartCoroutine(_Load());
	        serialEntryDialog.SetActive(false);
		}
	}
	
	public void OnValidateSerial() {
        // Rewrites the field to trimmed upper case before hashing, so the hash matches the text
        // the player sees.
        serialField.value = serialField.value.Trim().ToUpper(); 

		string enteredSerial = Sha1.Sha1.Sha1Sum(serialField.value);
		bool serialOK = CheckKey(enteredSerial);
		proceedButton.isEnabled = serialOK;
		serialOKLabel.enabled = serialOK;
	}

	public void OnCancelSerial() {
		Application.Quit();
	}
	#endregion

	#region Coroutines
	// Show a splash screen
	IEnumerator _ShowSplash(Texture2D texture) {
		alpha = 0;
		splashImage = texture;
		yield return new WaitForSeconds(0.5f);
		while (alpha <= 1) {
			// At a speed of 3 per second the fade takes about a third of a second; at 60 fps alpha
			// gains 0.05 a frame and passes 1 after about 21 frames.
			alpha += Time.deltaTime * 3;
			yield return new WaitForEndOfFrame();
		}
		splashImage = null;
		yield return new WaitForSeconds(0.1f);
	}
	
	IEnumerator _Configure() {
		Manager<GlobalData>.Instance.LoadConfig();
		yield return new WaitForSeconds(0.5f);
		ConfigData config = Manager<GlobalData>.Instance.Config;
		mixer.SetFloat("SFXVol", config.SfxVol);
		mixer.SetFloat("MusicVol", config.MusicVol);
	}
	
	bool loading = false;
	
	IEnumerator _Load() {
		loading = true;
		// The short wait lets OnGUI draw the loading label before the scene load starts.
		yield return new WaitForSeconds(0.2f);
		Application.LoadLevel("main_menu");
	}
	#endregion
}
