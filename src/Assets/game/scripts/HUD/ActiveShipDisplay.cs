/*
 * Inspector-set textures, rectangles and colours for a HUD panel about the active ship, plus
 * private panel state; the file has no behaviour.
 */
#pragma warning disable 0168
using UnityEngine;

public class ActiveShipDisplay : MonoBehaviour 
{
	public GUISkin skin;

	public Texture2D[] MissileTexture;
	public Vector2[] MissileIconSize;

	public Texture2D blackTexture;
	public Texture2D shieldTexture;
	public Texture2D weaponTexture;
	public Texture2D repairTexture;
	public Rect shipDescriptionRect;
	public Rect statusLabelRect;
	public Rect statusRect;
	public Rect missileAreaRect;
	public Rect repairIconRect;
	public Color statusColor;
	public Color warningColor;
	public Texture2D edgeTexture;

	private ShipInfo _activeShip;
	private SlidingUIPanel _panel;
	private float sliderValue;
}
