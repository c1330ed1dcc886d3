/*
 * Builds one location button per SkirmishUI.skirmishLocations entry, once, and hooks up the fleet
 * size buttons. The chosen location is kept in SkirmishUI.LocationIndex and the fleet size index
 * in this widget. Show applies both again: it clamps the remembered size, restores the location
 * highlight, and enables proceed only when LocationIndex is non-negative. Choosing a location
 * loads its scenario through SkirmishUI and places the orbit camera from the grid size. Proceed
 * hands the fleet size index to SkirmishUI.SetEnemyFleetSize before switching to enemy set-up.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Skirmish set-up step: choose the battlefield (one button per SkirmishUI.skirmishLocations entry; choosing one
/// loads its props and shows the starting pad) and the fleet size (an index into SkirmishUI.points), then go on
/// to place the enemy fleet.
/// </summary>
public class SelectSkirmishLocationWidget : MonoBehaviour
{

	public UIGrid locationGrid;
	public GameObject locationButtonPrefab;
	public UILabel locationNameLabel;
	public UIButton[] fleetSizeButtons;
	public UILabel fleetPointsLabel;
	public UIButton proceedButton;
	public UIButton backButton;
	public Color selectedColor = Color.yellow;
	public Color unselectedColor = Color.white;

	SkirmishUI skirmishUI;
	List<GameObject> locationButtons = new List<GameObject>();
	/// <summary>
	/// This starts at 0, so the first Show selects the first entry of SkirmishUI.points.
	/// </summary>
	int fleetSize;
	bool initialised;

	public void Show(SkirmishUI ui)
	{
		skirmishUI = ui;
		// skirmishUI must be assigned before Initialise, which reads skirmishLocations from it.
		Initialise();
		gameObject.SetActive(true);

		SelectFleetSize(fleetSize);
		proceedButton.isEnabled = skirmishUI.LocationIndex >= 0;
		HighlightLocation(skirmishUI.LocationIndex);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Chooses a battlefield: loads its scenery and points the camera at it.
	/// </summary>
	public void SelectLocation(int index)
	{
		SkirmishLocation location = skirmishUI.skirmishLocations[index];
		skirmishUI.LocationIndex = index;
		skirmishUI.LoadLocation(location.scenarioId, false);

		OrbitCamera cam = FindObjectOfType<OrbitCamera>();
		if (cam != null)
		{
			// The camera starts above the grid at half its size along x and minus half along z;
			// for a Size of 1000 that is (500, 100, -500).
			cam.Initialise(new Vector3(skirmishUI.grid.Size / 2, 100, -skirmishUI.grid.Size / 2), 135, 20);
		}

		locationNameLabel.text = location.name;
		proceedButton.isEnabled = true;
		HighlightLocation(index);
	}

	/// <summary>
	/// Chooses the fleet size, an index into SkirmishUI.points.
	/// </summary>
	public void SelectFleetSize(int size)
	{
		// Clamping keeps the index inside points: with three entries, 5 becomes 2 and -1 becomes
		// 0.
		fleetSize = Mathf.Clamp(size, 0, skirmishUI.points.Length - 1);
		fleetPointsLabel.text = skirmishUI.points[fleetSize].ToString();
		// Buttons are matched to sizes by position, so fleetSizeButtons must be in the same order
		// as points.
		for (int i = 0; i < fleetSizeButtons.Length; i++)
		{
			UILabel label = fleetSizeButtons[i].GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.color = i == fleetSize ? selectedColor : unselectedColor;
			}
		}
	}

	public void OnClickProceed()
	{
		// Proceed does nothing until a location has been chosen, whatever the button state.
		if (skirmishUI.LocationIndex < 0)
		{
			return;
		}
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.SetEnemyFleetSize(fleetSize);
		skirmishUI.ChangeState(SkirmishUIState.ConfigEnemy);
	}

	public void OnClickBack()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
		skirmishUI.ChangeState(SkirmishUIState.SelectGameType);
	}

	void OnClickLocation(GameObject button)
	{
		int index = locationButtons.IndexOf(button);
		if (index != -1)
		{
			AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
			SelectLocation(index);
		}
	}

	void OnClickFleetSize(GameObject button)
	{
		// UIEventListener passes the clicked game object, so the button's position in the array
		// gives the size index.
		for (int i = 0; i < fleetSizeButtons.Length; i++)
		{
			if (fleetSizeButtons[i].gameObject == button)
			{
				AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
				SelectFleetSize(i);
			}
		}
	}

	void HighlightLocation(int index)
	{
		for (int i = 0; i < locationButtons.Count; i++)
		{
			UILabel label = locationButtons[i].GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.color = i == index ? selectedColor : unselectedColor;
			}
		}
	}

	void Initialise()
	{
		if (initialised)
		{
			return;
		}
		initialised = true;

		for (int i = 0; i < skirmishUI.skirmishLocations.Length; i++)
		{
			SkirmishLocation location = skirmishUI.skirmishLocations[i];
			GameObject button = NGUITools.AddChild(locationGrid.gameObject, locationButtonPrefab);
			button.name = "Location_" + location.scenarioId;
			UILabel label = button.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.text = location.name;
			}
			UIEventListener.Get(button).onClick += OnClickLocation;
			locationButtons.Add(button);
		}
		locationGrid.repositionNow = true;

		foreach (UIButton b in fleetSizeButtons)
		{
			UIEventListener.Get(b.gameObject).onClick += OnClickFleetSize;
		}
		proceedButton.onClick.Add(new EventDelegate(OnClickProceed));
		backButton.onClick.Add(new EventDelegate(OnClickBack));
	}
}
