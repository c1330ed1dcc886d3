/*
 * Lists the completed campaign missions held by SkirmishUI as a grid of buttons, built once on the
 * first Show, and lets the player pick one to replay. A pick writes the game type and scenario id
 * back into SkirmishUI and has it load that scenario's location, so the choice lasts while the
 * widget is hidden and shown again. Show finds the stored id in the list again to restore the
 * highlight and the proceed button. Proceed moves SkirmishUI to strike group set-up, and back
 * returns to the game type choice.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Mission simulator step of the skirmish set-up: choose a completed campaign mission (SkirmishUI.CompletedMissions)
/// to replay; its scenario is loaded with its own starting pad, then the player places a strike group.
/// </summary>
public class MissionSimulatorWidget : MonoBehaviour
{

	public UIGrid missionGrid;
	public GameObject missionButtonPrefab;
	public UILabel missionNameLabel;
	public UILabel missionDescriptionLabel;
	public UIButton proceedButton;
	public UIButton backButton;
	public Color selectedColor = Color.yellow;
	public Color unselectedColor = Color.white;

	SkirmishUI skirmishUI;
	TextRepository hubStrings;
	/// <summary>
	/// missionButtons and missions are filled in the same loop, so button i stands for mission i;
	/// OnClickMission relies on this to turn a clicked button into a mission.
	/// </summary>
	List<GameObject> missionButtons = new List<GameObject>();
	List<HubScenarioInfo> missions = new List<HubScenarioInfo>();
	bool initialised;

	public void Show(SkirmishUI ui)
	{
		skirmishUI = ui;
		// skirmishUI must be set first because Initialise reads CompletedMissions from it.
		Initialise();
		gameObject.SetActive(true);

		// This is -1 when no scenario is stored or the stored one is not a completed mission; then
		// proceed is disabled and Highlight marks no label.
		int selected = missions.FindIndex(x => x.scenarioId == skirmishUI.ReplayScenarioId);
		proceedButton.isEnabled = selected != -1;
		Highlight(selected);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Chooses the mission to replay and loads its battlefield.
	/// </summary>
	public void SelectMission(int index)
	{
		HubScenarioInfo mission = missions[index];
		skirmishUI.GameType = GameType.ReplayCampaign;
		skirmishUI.ReplayScenarioId = mission.scenarioId;
		skirmishUI.LoadLocation(mission.scenarioId, true);

		missionNameLabel.text = hubStrings.GetString(mission.nameId);
		missionDescriptionLabel.text = hubStrings.GetString(mission.descriptionId);
		proceedButton.isEnabled = true;
		Highlight(index);
	}

	public void OnClickProceed()
	{
		// Checks the stored scenario id rather than the button state, so a click with nothing
		// chosen does nothing.
		if (string.IsNullOrEmpty(skirmishUI.ReplayScenarioId))
		{
			return;
		}
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.ChangeState(SkirmishUIState.ConfigStrikeGroup);
	}

	public void OnClickBack()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
		skirmishUI.ChangeState(SkirmishUIState.SelectGameType);
	}

	void OnClickMission(GameObject button)
	{
		int index = missionButtons.IndexOf(button);
		if (index != -1)
		{
			AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
			SelectMission(index);
		}
	}

	void Highlight(int index)
	{
		for (int i = 0; i < missionButtons.Count; i++)
		{
			UILabel label = missionButtons[i].GetComponentInChildren<UILabel>();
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

		hubStrings = RepositoryManager<TextRepository>.Instance.GetRepository("HubStrings");
		// A null list leaves missions empty, so no buttons are made.
		if (skirmishUI.CompletedMissions != null)
		{
			missions.AddRange(skirmishUI.CompletedMissions);
		}
		foreach (HubScenarioInfo mission in missions)
		{
			GameObject button = NGUITools.AddChild(missionGrid.gameObject, missionButtonPrefab);
			button.name = "Mission_" + mission.scenarioId;
			UILabel label = button.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.text = hubStrings.GetString(mission.nameId);
			}
			UIEventListener.Get(button).onClick += OnClickMission;
			missionButtons.Add(button);
		}
		missionGrid.repositionNow = true;

		missionNameLabel.text = string.Empty;
		missionDescriptionLabel.text = string.Empty;
		proceedButton.onClick.Add(new EventDelegate(OnClickProceed));
		backButton.onClick.Add(new EventDelegate(OnClickBack));
	}
}
