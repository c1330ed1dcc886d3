/*
 * Starts loading the battle scene asynchronously while drawing a pulsing, slowly drifting loading
 * label with a text spinner.
 */
using UnityEngine;
using CalriVik.Alchemy;

public class LoadBattleScene : MonoBehaviour
{
    public GUISkin skin;

    private float timer = 0f;

	private const string twirl = "|/-\\|/-\\";

	private TextRepository generalStrings;

	private float y = 10f;
	
	void Start()
	{
		generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");

		Application.LoadLevelAsync("battle");
	}
	
	void Update()
	{
		// just for anim
		timer += Time.deltaTime * 8f;
	}
	
	void OnGUI()
	{
        GUI.skin = skin;

        GUI.color = new Color(0.27f, 0.5f, 0.7f, Mathf.PingPong(Time.time, 1));

		GUIEx.BeginScaling();

		y += Time.deltaTime * 2;

		char spinner = twirl[(int)timer % twirl.Length];
		if(generalStrings != null)
		{
			// Nothing is drawn if the GeneralStrings repository was not found.
			GUI.Label(new Rect(10, y, 300, 50), generalStrings.GetString(33, "...Loading...") + spinner);	
		}

		GUIEx.EndScaling();
	}
}
