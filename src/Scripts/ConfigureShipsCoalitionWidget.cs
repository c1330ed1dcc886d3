using UnityEngine;

/// <summary>
/// Set-up step: place the Coalition strike group on the starting pad. In a skirmish it shows the points left,
/// picks a fleet automatically and can hide the fleet (it is then picked automatically); in the mission
/// simulator it shows the command points (ships) left.
/// </summary>
public class ConfigureShipsCoalitionWidget : MonoBehaviour
{

	public UILabel pointsLabel;
	public UILabel commandPointsLabel;
	public UIButton autoSelectButton;
	public UIToggle showFriendliesToggle;

	SkirmishUI skirmishUI;
	bool showFriendlies = true;
	bool initialised;

	/// <summary>
	/// Shows the widget.
	/// </summary>
	/// <param name="ui">the set-up screen</param>
	/// <param name="skirmish">true for a skirmish (points), false for the mission simulator (command points)</param>
	public void Show(SkirmishUI ui, bool skirmish)
	{
		skirmishUI = ui;
		Initialise();
		gameObject.SetActive(true);

		pointsLabel.gameObject.SetActive(skirmish);
		autoSelectButton.gameObject.SetActive(skirmish);
		showFriendliesToggle.gameObject.SetActive(skirmish);
		commandPointsLabel.gameObject.SetActive(!skirmish);
		showFriendliesToggle.value = showFriendlies;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the points left to spend on the strike group (skirmish).
	/// </summary>
	public void UpdatePoints(int available, int max)
	{
		pointsLabel.text = string.Format("{0} / {1}", available, max);
	}

	/// <summary>
	/// Shows how many more ships the strike group may take (mission simulator).
	/// </summary>
	public void UpdateCommandPoints(int commandPoints)
	{
		commandPointsLabel.text = commandPoints.ToString();
	}

	public void OnClickAutoSelect()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.AutoSelectFriendlies();
	}

	public void OnClickShowFriendlies()
	{
		showFriendlies = !showFriendlies;
		showFriendliesToggle.value = showFriendlies;
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.ChangeFriendlyVisibility(showFriendlies);
	}

	void OnClickToggle(GameObject go)
	{
		OnClickShowFriendlies();
	}

	void Initialise()
	{
		if (initialised)
		{
			return;
		}
		initialised = true;
		autoSelectButton.onClick.Add(new EventDelegate(OnClickAutoSelect));
		UIEventListener.Get(showFriendliesToggle.gameObject).onClick += OnClickToggle;
	}
}
