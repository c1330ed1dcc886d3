/*
 * Reads the build string from the GA settings at start, stores it in GlobalData and logs it, then
 * draws it with the previewer text at the bottom left at GUI depth -1, above OnGUI scripts with a
 * higher depth.
 */
using UnityEngine;

public class Version : MonoBehaviour {

    public string previewer;
    public GUIStyle style;

    private string version;

	// Use this for initialization
	void Start ()
	{
	    version = GA.SettingsGA.Build;
        Manager<GlobalData>.Instance.Version = version;

        Debug.Log("Build version is " + version);
	}

    void OnGUI()
    {
        GUI.depth = -1;

        GUI.Label(
            new Rect(20, Screen.height - 50, 100, 20), 
            previewer,
            style);

        GUI.Label(
            new Rect(20, Screen.height - 30, 100, 30), 
            version,
            style);
    }
}
