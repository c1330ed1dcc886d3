/*
 * Saves a PNG of the screen into a subfolder of the user's Pictures folder whenever screenshotKey
 * is released. Only the first instance survives: it persists across scene loads, and later
 * instances destroy themselves.
 */
using System;
using System.IO;
using UnityEngine;

public class ScreenshotAgent : MonoBehaviour {

    public KeyCode screenshotKey = KeyCode.F10;

    /// <summary>
    /// Static, so all instances share it, and it stays set for the rest of the process.
    /// </summary>
    private static bool started;
    private string path;

    private void Start() {
        if (started) {
            Destroy(gameObject);
            return;
        }

        started = true;
        DontDestroyOnLoad(gameObject);

        path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        path = Path.Combine(path, "StarHammerVPScreenshots");
    }

    private void Update() {
        if (Input.GetKeyUp(screenshotKey)) {
            SaveScreenshot();
        }
    }

    private void SaveScreenshot() {
        // The name is built from the local date and time down to the second, so two shots within
        // the same second get the same name.
        string filename = string.Format("StarHammerVP-{0}-{1:00}-{2:00}-{3:00}_{4:00}_{5:00}.png",
            DateTime.Now.Year,
            DateTime.Now.Month,
            DateTime.Now.Day,
            DateTime.Now.Hour,
            DateTime.Now.Minute,
            DateTime.Now.Second);

        if (!Directory.Exists(path)) {
            try {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex) {
                Debug.LogException(ex);
                return;
            }
        }

        string filepath = Path.Combine(path, filename);
        Application.CaptureScreenshot(filepath);

        Debug.Log("Screenshot saved to " + filepath);
    }

}
