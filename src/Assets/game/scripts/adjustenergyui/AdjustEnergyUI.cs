/*
 * Runs a modal energy-split dialog. AdjustEnergy opens it for a ship: it copies the ship's pending
 * powers and positions a crosshair inside a triangle whose corners stand for weapons, shields and
 * engines. While the mouse button is held, Update drags the crosshair, and UpdateStats turns its
 * distance to each corner into three shares that sum to 1. PresentUI must be called from a GUI
 * pass to draw the dialog. Close records Result, writes the settings and crosshair UV back to the
 * ship only on OK, and fades out before disabling the component.
 */
using UnityEngine;
using System.Collections;
using CalriVik.Alchemy;

public class AdjustEnergyUI : MonoBehaviour 
{
	/// <summary>
	/// EDGE_LENGTH is 342 pixels, the distance over which a corner's share falls from 1 to 0. The
	/// X/Y pairs are the corner positions in window-local pixels.
	/// </summary>
	const float EDGE_LENGTH = (365 - 23);
	const float WEAPON_X = 256;
	const float WEAPON_Y = 60;
	const float SHIELD_X = 62;
	const float SHIELD_Y = 394;
	const float ENGINE_X = 450;
	const float ENGINE_Y = 394;

	public static AdjustEnergyUI Instance;
	public GUISkin skin;
	public Texture2D backgroundTexture;
	public Texture2D crosshairTexture;

	public GUIStyle largeLabelStyle;
	public GUIStyle largeNumberStyle;
		
	public Vector2 weaponLabelPos;
	public Vector2 shieldLabelPos;
	public Vector2 engineLabelPos;

	public Vector2[] polyPoints;

	private ShipInfo ship;
	private AdjustEnergySettings settings;
	private Rect windowRect;
	private Vector2 crosshairPos;
	private float alpha;
	private float alphaDelta;
    public Texture2D white;
	private DialogResult _result;
	private TextRepository generalStrings;
	private Polygon2D triangle;

	public DialogResult Result
	{
		get{ return _result;}
		private set{_result = value;}
	}
	
	public AdjustEnergySettings Settings
	{
		get{ return settings;}
	}
	
	void Awake()
	{
		// The component starts disabled, so Update and FixedUpdate do nothing until AdjustEnergy
		// enables it.
		enabled = false;
		Instance = this;
		generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");
	}

	void Update()
	{
		if(Input.GetMouseButton(0))
		{
			// Input.mousePosition has a bottom-left origin, so y is flipped to match the GUI
			// rectangle.
			Vector2 mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if(windowRect.Contains(mousePos))
				UpdateStats(mousePos);
		}

		if(Input.GetKeyUp(KeyCode.Escape))
		{
			Close (DialogResult.No);		
		}

		if(Input.GetKeyUp(KeyCode.Return))
		{
			Close (DialogResult.OK);		
		}
		
	}
		
	void FixedUpdate()
	{
		// At 0.05 per fixed step, a fade in or out takes 20 fixed steps.
		alpha = Mathf.Clamp01(alpha + alphaDelta);
	}

	public void PresentUI()
	{
	
		GUI.color = new Color(1, 1, 1, alpha);
		GUI.skin = skin;


		GUI.depth = -20;
		
		GUI.DrawTexture(windowRect, backgroundTexture);
		
		// A positive bonus is appended; for example, Weapons 0.4 with AttackBonus 0.1 shows
		// "40%+10%".
		if(ship.AttackBonus > 0)
			GUI.Label(new Rect(windowRect.x + weaponLabelPos.x, windowRect.y + weaponLabelPos.y, 80, 40), 
				      string.Format("{0}%+{1}%", Mathf.RoundToInt(settings.Weapons * 100),  Mathf.RoundToInt(ship.AttackBonus * 100)), 
			          largeNumberStyle);
		else
			GUI.Label(new Rect(windowRect.x + weaponLabelPos.x, windowRect.y + weaponLabelPos.y, 80, 40), 
			          string.Format("{0}%", Mathf.RoundToInt(settings.Weapons * 100)), 
			          largeNumberStyle);

		GUI.Label(new Rect(windowRect.x + weaponLabelPos.x, windowRect.y + weaponLabelPos.y + 40, 80, 20), generalStrings.GetString(20), largeLabelStyle);
		
		
		if(ship.DefenceBonus > 0)
			GUI.Label(new Rect(windowRect.x + shieldLabelPos.x, windowRect.y + shieldLabelPos.y, 80, 40), 
				      string.Format("{0}%+{1}%", Mathf.RoundToInt(settings.Shields * 100),  Mathf.RoundToInt(ship.DefenceBonus * 100)), 
				      largeNumberStyle);
		else
			GUI.Label(new Rect(windowRect.x + shieldLabelPos.x, windowRect.y + shieldLabelPos.y, 80, 40), 
			          string.Format("{0}%", Mathf.RoundToInt(settings.Shields * 100)), 
			          largeNumberStyle);

		GUI.Label(new Rect(windowRect.x + shieldLabelPos.x, windowRect.y + shieldLabelPos.y + 40, 80, 20), generalStrings.GetString(21), largeLabelStyle);
		
		if(ship.PropulationBonus > 0)
			GUI.Label(new Rect(windowRect.x + engineLabelPos.x, windowRect.y + engineLabelPos.y, 80, 40), 
				      string.Format("{0}%+{1}%", Mathf.RoundToInt(settings.Propulsion * 100),  Mathf.RoundToInt(ship.PropulationBonus * 100)), 
				      largeNumberStyle);
		else
			GUI.Label(new Rect(windowRect.x + engineLabelPos.x, windowRect.y + engineLabelPos.y, 80, 40), 
			          string.Format("{0}%", Mathf.RoundToInt(settings.Propulsion * 100)), 
			          largeNumberStyle);

		GUI.Label(new Rect(windowRect.x + engineLabelPos.x, windowRect.y + engineLabelPos.y + 40, 80, 20), generalStrings.GetString(22), largeLabelStyle);
		
		
		// The texture is drawn offset by fixed 64 and 58 pixels from the crosshair point.
		Rect crosshairRect = new Rect(crosshairPos.x - 64, crosshairPos.y - 58, crosshairTexture.width, crosshairTexture.height);
		GUI.DrawTexture(crosshairRect, crosshairTexture);
		
		// Buttons are disabled once fading out has begun, so they cannot close the dialog twice.
		GUI.enabled = alphaDelta > 0;
		if(GUI.Button(new Rect(windowRect.center.x - 200, windowRect.yMax, 100, 40), generalStrings.GetString(24)))
		{
			Close(DialogResult.No);
		}
		
		if(GUI.Button(new Rect(windowRect.center.x + 100, windowRect.yMax, 100, 40), generalStrings.GetString(23)))
		{
			Close(DialogResult.OK);
		}

		GUI.color = Color.white;
		GUI.enabled = true;
	}
	
	public void AdjustEnergy(ShipInfo ship)
	{
		enabled = true;

		this.ship = ship;

		alpha = 0;
		alphaDelta = 0.05f;
		
		settings = new AdjustEnergySettings();
		settings.Ship = ship;
		settings.Weapons = ship.PendingAttackPower;
		settings.Shields = ship.PendingDefencePower;
		settings.Propulsion = ship.PendingPropulsionPower;

		// The window is centred horizontally and raised 100 pixels above the vertical centre.
		windowRect = new Rect((Screen.width - backgroundTexture.width) / 2,
									(Screen.height - backgroundTexture.height) / 2 - 100,
		                              backgroundTexture.width, backgroundTexture.height);

		if(ship.PowerUV == Vector2.zero)
			ship.PowerUV = new Vector2(0.5f, 0.7f);
		
		// 388 is the span from SHIELD_X to ENGINE_X, and 334 is the span from WEAPON_Y to
		// SHIELD_Y. The default UV (0.5, 0.7) therefore lands at local (256, 293.8), directly
		// below the weapon corner.
		crosshairPos = new Vector2(windowRect.x + SHIELD_X + (ship.PowerUV.x * 388), 
		                           windowRect.y + WEAPON_Y + (ship.PowerUV.y * (384 - 50)));

		triangle = new Polygon2D(polyPoints);

		AudioManager.Instance.Play(AudioEffectType.AdjustEnergyStart);

		Result = DialogResult.None;
	}
	
	private bool UpdateStats(Vector2 mousePos)
	{
		Vector2 wp = new Vector2(windowRect.x, windowRect.y);
		Vector2 localMouse = mousePos - wp;


		// Positions outside the triangle are first clipped onto its boundary, so the crosshair
		// never leaves it.
		if(!triangle.PointInside(localMouse))
		{
			localMouse = Clip(localMouse);

		}

		// Each share is 1 at its own corner and 0 at EDGE_LENGTH or farther. At the weapon corner
		// (256,60), both other corners are about 386 pixels away, so the result is weapons 1,
		// shields 0, engines 0.
		float weapons = (1 - (Mathf.Min(EDGE_LENGTH, Vector2.Distance(localMouse, new Vector2(WEAPON_X, WEAPON_Y))) / EDGE_LENGTH));
		float shields = (1 - (Mathf.Min(EDGE_LENGTH, Vector2.Distance(localMouse, new Vector2(SHIELD_X, SHIELD_Y))) / EDGE_LENGTH));
		float engines = (1 - (Mathf.Min(EDGE_LENGTH, Vector2.Distance(localMouse, new Vector2(ENGINE_X, ENGINE_Y))) / EDGE_LENGTH));
		
		// Despite its name, this is the plain total; dividing by it normalises the three shares to
		// sum to 1.
		float inv_total_power = weapons + shields + engines;
		
		settings.Weapons = weapons * (1 / inv_total_power);
		settings.Shields = shields * (1 / inv_total_power);
		settings.Propulsion = engines * (1 / inv_total_power);

		crosshairPos = localMouse + wp;

		return true;
	}
	
	private void Close(DialogResult result)
	{
		Result = result;
		if(result == DialogResult.OK)
		{
			settings.Ship.SetPendingEnergySettings(settings);
			// This inverts the UV mapping in AdjustEnergy, so reopening the dialog restores the
			// crosshair. On cancel, the ship keeps its previous settings and UV.
			Vector2 UV = new Vector2((crosshairPos.x - SHIELD_X - windowRect.x) / 388, 
			                         (crosshairPos.y - WEAPON_Y - windowRect.y) / (384 - 50));

			settings.Ship.PowerUV = UV;

			AudioManager.Instance.Play(AudioEffectType.AdjustEnergyExit);
		}
		else
		{
			AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
		}

		StartCoroutine(_FadeOut());
	}

	Vector2 Clip(Vector2 pos)
	{
		// polyPoints is expected to hold the apex at index 0, then the bottom-left and
		// bottom-right corners. A point above the apex snaps to the apex. A point at or below the
		// base snaps to the nearer base corner, or drops vertically onto the base. Any other point
		// moves horizontally onto the left or right slanted edge.
		if(pos.y < polyPoints[0].y)
		{
			pos = polyPoints[0];
		}
		else if(pos.y >= polyPoints[2].y)
		{
			if(pos.x < polyPoints[1].x)
			{
				pos = polyPoints[1];
			}
			else if(pos.x > polyPoints[2].x)
			{
				pos = polyPoints[2];
			}
			else
			{
				pos = MathUtils.LineIntersectionPoint(pos, new Vector2(pos.x, polyPoints[0].y), polyPoints[1], polyPoints[2]);
			}
		}
		else if(pos.x < polyPoints[0].x)
		{
			pos = MathUtils.LineIntersectionPoint(pos, new Vector2(polyPoints[0].x, pos.y), polyPoints[0], polyPoints[1]);
		}
		else
		{
			pos = MathUtils.LineIntersectionPoint(pos, new Vector2(polyPoints[0].x, pos.y), polyPoints[0], polyPoints[2]);
		}

		return pos;
	}

	IEnumerator _FadeOut()
	{
		alphaDelta = -0.05f;
		
		// Waits until FixedUpdate has brought alpha to 0, then disables the component, which also
		// stops input handling.
		while(alpha > 0)
		{
			yield return new WaitForFixedUpdate();
		}
		
		enabled = false;
	}
}
