/*
 * Shows a paged story screen, drawing each page's lines and image in OnGUI. Arrow buttons step
 * through the pages, and going past either end leaves for the archives. _pageNo indexes pageText,
 * imageTexture and imagePositionRect together. PreparePage must run after every change to it, so
 * that _page holds that page's lines.
 */
using UnityEngine;


public class StoryUI : MonoBehaviour
{
	public Texture2D backgroundTexture;
	public GUISkin skin;
	public AudioClip blipSound;
	public Texture2D lightOn;
	public Texture2D lightOff;
	
	public TextAsset[] pageText;
	public Texture2D[] imageTexture;
	public Rect[] imagePositionRect;
	
	public Color imageTintColor;
	
	public int lineSpacing;
 
	public ScanlineEffect _scanlineRenderer;
	
	int _pageNo;
	string[] _page;
	float _dimRow;
	
	bool _showUI = true;
	
	
	void Start ()
	{
		_pageNo = 0;
		PreparePage(_pageNo);
		
		
	}
	
	void Update ()
	{


	}
	 
	void OnGUI()
	{ 
		GUI.skin = skin;
		
		GUIEx.BeginScaling();
		
		GUI.DrawTexture(new Rect(0,0,GUIEx.DEFAULT_WIDTH,GUIEx.DEFAULT_HEIGHT), backgroundTexture);
		_scanlineRenderer.LabelShadow(new Vector2(350,70), "FILE : NAUTILID_INVASION" );
			
			DisplayPage();
			
			// After BackToMenu sets _showUI to false, Home and both arrows are drawn disabled
			// while the next level loads.
			GUI.enabled = _showUI;
			
			if (GUI.Button(new Rect(20,680,80,80),"Home"))
			{
				Application.LoadLevel("main_menu");
			}
		
			// PREV
			if (GUI.Button(new Rect(50,50,100,60),"<<"))
			{
				if(_pageNo > 0)
				{
					_pageNo--;
					PreparePage(_pageNo);	
				}
				else
					BackToMenu();
			}
			// NEXT
			if (GUI.Button(new Rect(874,50,100,60),">>"))
			{
				if(_pageNo < pageText.Length -1)
				{
					_pageNo++;
					PreparePage(_pageNo);	
				}
				else
					BackToMenu();
			}
			
			int offset = 584;
			// There is one indicator light per page, 26 px apart: with three pages they sit at x
			// 584, 610 and 636, and the current page's light is lit.
			for(int i = 0 ; i < pageText.Length ; i++)
			{
				_scanlineRenderer.DrawTexture(new Rect(offset, 70, 24,24), (i==_pageNo) ? lightOn : lightOff);
				offset += 26;
			
			}
		
		
		GUIEx.EndScaling();
	}
	
	
	void DisplayPage()
	{
			int offsetY = 110;
			
			foreach(string str in _page)
			{
				_scanlineRenderer.LabelShadow(new Vector2(80, offsetY), str);
				offsetY += lineSpacing;
			}
				
				
			// Both arrays are indexed by page, so each needs at least as many entries as pageText.
			_scanlineRenderer.DrawTexture(imagePositionRect[_pageNo], imageTexture[_pageNo]);
	}
	
	void PreparePage(int pageNo)
	{
		_page = pageText[pageNo].text.Split(new char[]{'\n'});
	}


	
	void BackToMenu()
	{
		_showUI = false;
		
		Application.LoadLevel("data_archives") ;
	}
	

 
}
