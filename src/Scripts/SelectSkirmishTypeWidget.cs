/*
 * Each Show checks SkirmishUI.CompletedMissions and enables the mission simulator button only when
 * that list is non-null and non-empty. The skirmish and mission simulator choices set
 * SkirmishUI.GameType and switch to terrain or battle selection. Quick battle switches state
 * without setting a game type, and back returns to the main menu.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// First step of the skirmish set-up: choose a skirmish, the mission simulator (open once a campaign mission
/// has been completed), a quick battle, or go back to the main menu.
/// </summary>
public class SelectSkirmishTypeWidget : MonoBehaviour
{

	public UIButton skirmishButton;
	public UIButton missionSimulatorButton;
	public UIButton quickBattleButton;
	public UIButton backButton;

	SkirmishUI skirmishUI;
	bool initialised;

	public void Show(SkirmishUI ui)
	{
		skirmishUI = ui;
		// The initialised flag keeps the click handlers from being added again on later Shows.
		Initialise();
		gameObject.SetActive(true);

		List<HubScenarioInfo> completed = skirmishUI.CompletedMissions;
		missionSimulatorButton.isEnabled = completed != null && completed.Count > 0;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void OnClickSkirmish()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.GameType = GameType.Skirmish;
		skirmishUI.ChangeState(SkirmishUIState.SelectTerrain);
	}

	public void OnClickMissionSimulator()
	{
		// Checking the button state stops the simulator from opening when no mission has been
		// completed.
		if (!missionSimulatorButton.isEnabled)
		{
			return;
		}
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.GameType = GameType.ReplayCampaign;
		skirmishUI.ChangeState(SkirmishUIState.SelectBattle);
	}

	public void OnClickQuickBattle()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		skirmishUI.ChangeState(SkirmishUIState.QuickBattle);
	}

	public void OnClickBack()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
		skirmishUI.ReturnToMenu();
	}

	void Initialise()
	{
		if (initialised)
		{
			return;
		}
		initialised = true;
		skirmishButton.onClick.Add(new EventDelegate(OnClickSkirmish));
		missionSimulatorButton.onClick.Add(new EventDelegate(OnClickMissionSimulator));
		quickBattleButton.onClick.Add(new EventDelegate(OnClickQuickBattle));
		backButton.onClick.Add(new EventDelegate(OnClickBack));
	}
}
