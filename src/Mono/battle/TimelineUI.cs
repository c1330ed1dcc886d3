/*
 * Shows a scrollable text timeline. Start splits the TextAsset into lines once. Each OnGUI draws
 * 16 lines, starting at the row picked by a vertical slider.
 */
using UnityEngine;


public class TimelineUI : MonoBehaviour
{
	public GUISkin skin;
	
	public Texture2D backgroundTexture;
	
	public ScanlineEffect scanlineRenderer;

	public TextAsset timelineText;
	
	
	public AudioClip blipSound;
	
	
	string[] _lines;
	int _baseLine;
	float _sliderPos;

	void Start ()
	{
		_lines = timelineText.text.Split(new char[]{'\n'});
				
		_baseLine = 0;
	}

	void OnGUI()
	{
		GUI.skin = skin;
		
		GUIEx.BeginScaling();
		
		GUI.DrawTexture(new Rect(0,0,GUIEx.DEFAULT_WIDTH,GUIEx.DEFAULT_HEIGHT), backgroundTexture);
		scanlineRenderer.LabelShadow(new Vector2(350,70), "FILE : TIMELINE (1980-present)" );
	
		
			if (GUI.Button(new Rect(20,680,80,80),"Home"))
			{
				Application.LoadLevel("main_menu");
			}
			// PREV
			if (GUI.Button(new Rect(50,50,100,60),"<<"))
			{
				Application.LoadLevel("data_archives") ;
			
			}
			
		
			for(int i = 0 ; i < 16 ; i++)
			{
				int j = _baseLine + i;
				// Skips rows past the end when fewer than 16 lines remain below _baseLine.
				if(j < _lines.Length)
					scanlineRenderer.LabelShadow(new Vector2(70, 150 + (i * 30) ), _lines[j] );
			}
		
			
			
			_sliderPos = GUI.VerticalSlider(new Rect(920,150,60,350), _sliderPos, 0, _lines.Length - 10);
			_baseLine = Mathf.RoundToInt(_sliderPos);
		
		
		GUIEx.EndScaling();
	}

}
