using UnityEngine;

/// <summary>
/// Skirmish set-up step: place the Nautilid fleet. Shows the points left, picks a fleet automatically, and can
/// hide the enemy fleet (the fleet is then picked automatically and kept a surprise).
/// </summary>
public class ConfigureShipsNautilidWidget : MonoBehaviour
{

	public UILabel pointsLabel;
	public UIButton autoSelectButton;
	public UIToggle showEnemiesToggle;

	SkirmishUI skirmishUI;
	bool showEnemies = true;
	bool initialised;

	public void Show(SkirmishUI ui)
	{
		skirmishUI = ui;
		Initialise();
		gameObject.SetActive(true);
		showEnemiesToggle.value = showEnemies;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the points left to spend on the enemy fleet.
	/// </summary>
	public void UpdatePoints(int available, int max)
	{
		pointsLabel.text = string.Format("{0} / {1}", available, max);
	}

	public void OnClickAutoSelect()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.AutoSelectEnemies();
	}

	public void OnClickShowEnemies()
	{
		showEnemies = !showEnemies;
		showEnemiesToggle.value = showEnemies;
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.ChangeEnemyVisibility(showEnemies);
	}

	void OnClickToggle(GameObject go)
	{
		OnClickShowEnemies();
	}

	void Initialise()
	{
		if (initialised)
		{
			return;
		}
		initialised = true;
		autoSelectButton.onClick.Add(new EventDelegate(OnClickAutoSelect));
		UIEventListener.Get(showEnemiesToggle.gameObject).onClick += OnClickToggle;
	}
}
