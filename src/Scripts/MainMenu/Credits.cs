/*
 * Cycles through the credit lines in a loop and shows each in the top-right corner for
 * timeForEachCredit seconds. The _Expand coroutine first reveals each line one character every
 * 0.01 s. Update counts the timer down only while no expansion is running, then advances
 * currentLine, wrapping back to the first line. OnGUI draws the revealed part with a blinking
 * white bar.
 */
using UnityEngine;
using System.Collections;

public class Credits : MonoBehaviour
{
    public GUIStyle creditStyle;
    public Texture whiteTexture;

    public float timeForEachCredit;

	public CreditLine[] lines;
	
	// Use this for initialization
	void Start ()
	{
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
        currentLine = 0;
		// This must come before _Expand starts and before OnGUI reads currentLineText.
		ConfigureLine ();
		charCount = 0;
        timer = timeForEachCredit;


        StartCoroutine(_Expand());
	}
	
	// Update is called once per frame
	void Update ()
	{
        if (!expanding)
        {
            timer -= Time.deltaTime;

            if (timer < 0f)
            {
                currentLine++;

                if (currentLine >= lines.Length)
                {
                    currentLine = 0;

                }

                ConfigureLine();
                timer = timeForEachCredit;
                StartCoroutine(_Expand());
            }
        }
	}

    IEnumerator _Expand()
    {
        expanding = true;
        charCount = 0;

        
        while (charCount < currentLineText.Length)
        {
            charCount++;
            yield return new WaitForSeconds(0.01f);
        }

        expanding = false;
    }

	
	void OnGUI() 
	{
        // The text is revealed from its end: with a 10-character line and charCount 3, only the
        // last 3 characters show.
        string croppedCredits = currentLineText.Substring(currentLineText.Length - charCount);

        GUI.depth = -1;

        float topBar = 10f;
        
		GUI.Label(new Rect(Screen.width - 460, topBar, 450f, 30f), croppedCredits, creditStyle);


        // Casting Time.time * 2 to int flips its parity every half second, so the bar is visible
        // for half of each second.
        if ((int)(Time.time * 2) % 2 == 0)
        {
            Vector2 textSize = creditStyle.CalcSize(new GUIContent(croppedCredits));

            GUI.DrawTexture(new Rect(Screen.width - textSize.x - 25, topBar, 12, 30), whiteTexture);
        }
	}

	private void ConfigureLine()
	{
		currentLineText = generalStrings.GetStringFormatted(lines[currentLine].textId, lines[currentLine].creditee);
	}

    private TextRepository generalStrings;
    private string currentLineText;

    private int currentLine;
    private int charCount;
    private float timer;
    private bool expanding;

}
