/*
 * Forwards error and exception log messages to a remote reporting endpoint as form posts. Start
 * keeps the object alive across scene loads, waits five frames, then hooks HandleLog into Unity's
 * log callback. HandleLog keeps only errors and exceptions and passes them to LogEx, which formats
 * a text block and posts it from a coroutine.
 */
using UnityEngine;
using System.Collections;

public class ExceptionLogger : MonoBehaviour
{

    public string url =
         @"http://reports.example/report.php?product_id=";

    public string productId="2";



    string log = "nothing";
    string trace = "trace";

    IEnumerator Start()
    {

        DontDestroyOnLoad(gameObject);

        // wait 5 frames
        for (int frameCounter = 0; frameCounter < 5; frameCounter++)
        {
            yield return new WaitForEndOfFrame();
        }

        // Registering only after the frame wait means errors logged during those first frames are
        // not reported.
        Application.RegisterLogCallback(HandleLog);
    }

    void OnDisable()
    {
        // Remove callback when object goes out of scope
        Application.RegisterLogCallback(null);
    }

    void Update()
    {

    }


    void HandleLog(string logString, string stackTrace, LogType logType)
    {
        if (logType == LogType.Exception || logType == LogType.Error)
        {
            log = logString;
            trace = stackTrace;
            LogEx(log, trace);
        }

    }

    /// <summary>
    /// send an exception to a server
    /// </summary>
    /// <param name="message"></param>
    void LogEx(string message, string stackTrace)
    {
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			WWWForm form = new WWWForm();

			// The placeholders are reordered, so the text reads product id first, then UTC date
			// and time, then the message and the stack trace.
			string text = string.Format("{4} - {0} {3}\nException : {1}\n {2}\n------\n", System.DateTime.UtcNow.ToLongDateString(), message, stackTrace, System.DateTime.UtcNow.ToLongTimeString(), productId);

			form.AddField("data", text);

			StartCoroutine(_PostData(form));
		}
		else
		{
			Debug.LogWarning("Unable to post expection data, because there is no internet connection");
		}
    }


    IEnumerator _PostData(WWWForm form)
    {
        using (WWW www = new WWW(url + productId, form))
        {
            yield return www;
        }
    }
}
