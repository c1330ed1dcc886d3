using System;
using UnityEngine;

[Serializable]
public class InputManagerButton
{
	#region Fields

	/// <summary>
	/// Top left corner positon (negative values -> from right and/or bottom )
	/// </summary>
	public Vector2 position;


	/// <summary>
	/// Displayed when not clicked.
	/// </summary>
	public Texture2D normal;

	/// <summary>
	/// Displayed when clicked.
	/// </summary>
	public Texture2D pressed;

	/// <summary>
	/// Displayed when the mouse is above.
	/// </summary>
	public Texture2D hover;

	public int ToolTipTextId;

	/// <summary>
	/// The GUI style.
	/// </summary>
	private GUIStyle style;

	#endregion

	#region Public Methods

	/// <summary>
	/// Gets the style.  Will be null if this button has not been initialized yet.
	/// </summary>
	/// <value>The style.</value>
	public GUIStyle Style
	{
		get{ return this.style; }
	}

	/// <summary>
	/// Get the calculated rectangle for this button
	/// </summary>
	public Rect Area
	{
		// Recomputed on each read, so it follows screen size changes. Width and height come from
		// the normal texture, so that texture must be assigned.
		get
		{
			// Calculate rectangle
			Rect ret = new Rect(
				position.x, 
				position.y, 
				normal.width, 
				normal.height);

			// 'Upper left' coordinates are negative
			if(ret.x < 0)
			{
				// Example: x = -100 on a 1920-wide screen gives 1820. The button's left edge then
				// sits 100 pixels in from the right edge.
				ret.x = Screen.width + ret.x;
			}

			if(ret.y < 0)
			{
				ret.y = Screen.height + ret.y;
			}
		
			return ret;
		}
	}

	/// <summary>
	/// Initialize the style, must be done once
	/// </summary>
	public void Init()
	{
		style = new GUIStyle();
		style.normal.background = normal;
		style.hover.background = hover;
		style.active.background = pressed;
		style.normal.textColor = Color.gray;
		style.alignment = TextAnchor.MiddleCenter;
	}

	/// <summary>
	/// Initialize style based on already existing one
	/// </summary>
	/// <param name="baseStyle">Base style.</param>
	public void Init(GUIStyle baseStyle)
	{
		// Copied, so later changes here leave baseStyle untouched. Text colour and alignment come
		// from the base.
		style = new GUIStyle(baseStyle);
		style.normal.background = normal;
		style.hover.background = hover;
		style.active.background = pressed;
	}

	#endregion
}
