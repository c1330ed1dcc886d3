using UnityEngine;

/// <summary>
/// A ship class button in the skirmish set-up's ship grids (icon and class name). Drag it onto the battlefield,
/// or click it and then click the battlefield, to place a group of that class there (SkirmishUI.AddShip).
/// SkirmishUI greys it out when the class costs more than the points left.
/// </summary>
public class ShipSelectionWidget : MonoBehaviour
{

	public UITexture texture;
	public UILabel shipTypeLabel;

	ShipType shipType;
	SkirmishUI skirmishUI;
	bool pressed;
	bool armed;

	public ShipType ShipType
	{
		get { return shipType; }
		set
		{
			shipType = value;
			gameObject.name = "Ship_" + value;
			texture.mainTexture = ShipFactory.Instance.GetIcon(value);
			TextRepository generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
			// Without the "generalStrings" repository the label shows the enum name instead of a
			// translated description.
			shipTypeLabel.text = generalStrings != null ? generalStrings.GetString(ShipFactory.Instance.GetDescriptionId(value)) : value.ToString();
		}
	}

	SkirmishUI Skirmish
	{
		get
		{
			// Looked up on first use and kept; the search is repeated only while none has been
			// found.
			if (skirmishUI == null)
			{
				skirmishUI = FindObjectOfType<SkirmishUI>();
			}
			return skirmishUI;
		}
	}

	void Update()
	{
		// click-to-place: the next press on the battlefield (not on the UI) places the ship
		if (armed && Input.GetMouseButtonDown(0) && UICamera.hoveredObject == null)
		{
			armed = false;
			Skirmish.AddShip(shipType);
		}
	}

	/// <summary>
	/// Clears both flags so that a hidden button neither places a ship on the next battlefield
	/// press nor takes a later release for a drop.
	/// </summary>
	void OnDisable()
	{
		armed = false;
		pressed = false;
	}

	// NGUI: pressed on this button, released anywhere
	void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			pressed = true;
			Skirmish.IsDragging = true;
		}
		else if (pressed)
		{
			pressed = false;
			Skirmish.IsDragging = false;
			// A release over any UI, this button included, places nothing. A release on the button
			// counts as a click (OnClick).
			if (UICamera.hoveredObject == null)
			{
				// dragged off the button and dropped on the battlefield
				Skirmish.AddShip(shipType);
			}
		}
	}

	// NGUI: pressed and released on this button
	void OnClick()
	{
		// A second click disarms. That click's press is over the button, so Update does not place
		// a ship with it.
		armed = !armed;
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
	}
}
