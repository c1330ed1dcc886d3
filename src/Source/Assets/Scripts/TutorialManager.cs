/*
 * Starts tutorial sequences in response to PubSub game events: each handler checks which sequence
 * names tutorialStatus lists as completed, and for some the scenario id, hub tier or round, then
 * runs _ShowInfo with the matching TutorialSequence. _ShowInfo waits until the player is idle and
 * hands the sequence to tutorialUI, retrying while another one is on screen. Finishing a sequence
 * publishes OnTutorialSequenceComplete, which records and saves its name and may chain a follow-up
 * sequence. Start loads tutorialStatus and subscribes, so it must run before any handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TutorialManager : EventReceiverBehaviour
{
    public TutorialUI tutorialUI;
    public TutorialSequence turn;
    public TutorialSequence cameraControls;
    public TutorialSequence selectingShips;
    public TutorialSequence movement;
    public TutorialSequence commandButtons;
    public TutorialSequence powerDistribution;
    public TutorialSequence replay;
    public TutorialSequence countermeasures;
    public TutorialSequence drones;
    public TutorialSequence fleetLoadout;
    public TutorialSequence hub;
    public TutorialSequence warscale;
    public TutorialSequence crewSkills;
    public TutorialSequence shieldRebalance;
    public TutorialSequence missiles;

    private TutorialStatus tutorialStatus;
    private int busy; // the _ShowInfo runs under way: each sets IsBusy at its start and clears it at its end
    private InputManager inputManager;

    /// <summary>
    /// True while any _ShowInfo run is pending or a tutorial page is open. It counts rather than
    /// flags so overlapping runs don't clear each other: two runs make busy 2, the first to finish
    /// leaves 1 and IsBusy stays true; each true must be paired with exactly one false.
    /// </summary>
    public bool IsBusy
    {
        get { return busy > 0 || tutorialUI.Showing; }
        set { busy += value ? 1 : -1; }
    }

    private void Start()
    {
        tutorialStatus = Manager<GlobalData>.Instance.TutorialStatus;
        // inputManager may be null; _ShowInfo then skips its input-context checks.
        inputManager = FindObjectOfType<InputManager>();

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnTutorialSequenceComplete, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnChangeActiveShip, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnDronesLaunched, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartTeamUpdates, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnOpeningCinematicComplete, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartFleetLoadout, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartHub, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartCrewSkills, this);
    }

    private void OnDestroy()
    {
        if (Manager<PubSub>.Exists == true) {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public override void OnStartFleetLoadout() {
        if (tutorialStatus == null) {
            return;
        }

        // The completion keys checked here must equal the name of the matching TutorialSequence,
        // because TutorialUI publishes activeSequence.name when a sequence finishes and
        // OnTutorialSequenceComplete adds that string to Completed.
        bool has_fleet_loadout_tutorial = tutorialStatus.Completed.Contains("fleet_loadout");
        if (!has_fleet_loadout_tutorial) {
            StartCoroutine(_ShowInfo(fleetLoadout,1.0f));
        }
    }

    public override void OnStartHub() {
        bool has_hub_tutorial = tutorialStatus.Completed.Contains("hub");
        // The hub tip waits until at least one scenario is completed. If both conditions in this
        // method hold, two runs start with the same delay; tutorialUI.Show refuses whichever asks
        // second while the other is active, so that run keeps retrying every 0.25 s and appears
        // once the first is closed.
        if (has_hub_tutorial == false && Manager<GlobalData>.Instance.ActiveCampaign.CompletedScenarios.Count > 0) {
            StartCoroutine(_ShowInfo(hub,0.5f));
        }

        if (tutorialStatus.IsComplete("warscale") == false && Manager<GlobalData>.Instance.ActiveCampaign.HubTier == 2) {
            StartCoroutine(_ShowInfo(warscale,0.5f));
        }
    }

    public override void OnStartCrewSkills() {
        bool has_crew_skills_tutorial = tutorialStatus.Completed.Contains("crew_skills");
        if (has_crew_skills_tutorial == false) {
            StartCoroutine(_ShowInfo(crewSkills,0.5f));
        }
    }

    public override void OnOpeningCinematicComplete() {
        if (!tutorialStatus.Completed.Contains("rounds")) {
            StartCoroutine(_ShowInfo(turn, 0.0f));
        }

        // Show specific door tutorials if needed
        string campaign_scenario_id = ""; 
        if (Manager<GlobalData>.Instance.State.GameType == GameType.Campaign) {
            campaign_scenario_id = Manager<GlobalData>.Instance.State.CampaignScenarioId;
        }

        // Outside a campaign the id stays empty and only the rounds check above applies; the ids
        // here are compared case-sensitively, unlike in OnStartTeamUpdates.
        if (campaign_scenario_id != "") {
            if (campaign_scenario_id == "H2M1" || campaign_scenario_id == "H5M1"){
                if (!tutorialStatus.IsComplete("countermeasures")) {
                    StartCoroutine(_ShowInfo(countermeasures, 0.5f));
                }
            }

            if (campaign_scenario_id == "H9M1" || campaign_scenario_id == "H11M1" || campaign_scenario_id == "H12M1") {
                if (!tutorialStatus.IsComplete("drones")) {
                    StartCoroutine(_ShowInfo(drones, 0.5f));
                }
            }

        }

    }

    public override void OnTutorialSequenceComplete(string section)
    {
        // Saved at once, so a finished sequence stays completed even if the game stops before any
        // follow-up is shown.
        tutorialStatus.Completed.Add(section);
        Manager<GlobalData>.Instance.SaveTutorialState();

        // Chains follow-ups: rounds and selecting_ships both lead to movement, but only the
        // selecting_ships path checks whether movement is already completed.
        switch (section)
        {
            case "rounds":
                StartCoroutine(_ShowInfo(movement, 0.5f));
                break;

            case "camera": // Come here from camera controls when we can't play demo
                StartCoroutine(_ShowInfo(selectingShips, 0.5f));
                break;

            case "selecting_ships":
                if (!tutorialStatus.IsComplete("movement")) {
                    StartCoroutine(_ShowInfo(movement, 0.5f));
                }
                break;

            case "power":
                StartCoroutine(_ShowInfo(shieldRebalance, 0.5f));
                break;
        }
    }

    public override void OnDronesLaunched() {
        // Uses the same drones key as the scenario-based tip in OnOpeningCinematicComplete, so
        // whichever is finished first suppresses the other.
        if(!tutorialStatus.Completed.Contains("drones")) {
            StartCoroutine(_ShowInfo(drones,0.1f));
        }
    }

    public override void OnStartTeamUpdates(int round)
    {
        if (Manager<GlobalData>.Instance == null) {
            return;
        }
        StateData state = Manager<GlobalData>.Instance.State;

        if (state.GameType != GameType.Campaign)
        {
            return;    
        }

        // Ids are upper-cased so either case matches. In H1M1 rounds 2 to 5 each bring one tip:
        // camera, command buttons, power, replay; e.g. round 4 with power not completed shows
        // powerDistribution, and finishing it chains to shieldRebalance.
        if (state.CampaignScenarioId.ToUpper() == "H1M1")
        {
            switch (round)
            {
                 case 2:
                    if (!tutorialStatus.IsComplete("camera")) {
                        StartCoroutine(_ShowInfo(cameraControls, 0.1f));    
                    }
                    break;

                case 3:
                    if (!tutorialStatus.IsComplete("command_buttons")) {
                        StartCoroutine(_ShowInfo(commandButtons, 0.5f));
                    }
                    break;

                case 4:
                    if (!tutorialStatus.IsComplete("power")) {
                        StartCoroutine(_ShowInfo(powerDistribution, 0.5f));
                    }
                    break;

                case 5:
                    if (!tutorialStatus.IsComplete("replay")) {
                        StartCoroutine(_ShowInfo(replay, 0.5f));
                    }
                    break;
            }
        }

        if(state.CampaignScenarioId.ToUpper() == "H1M2") {
            if(round == 1 && !tutorialStatus.IsComplete("missiles")) {
                StartCoroutine(_ShowInfo(missiles,0.5f));
            }
        }
    }

    private IEnumerator _ShowInfo(TutorialSequence sequence, float delayInSeconds)
    {
        IsBusy = true;

        if (delayInSeconds > 0) {
            yield return new WaitForSeconds(delayInSeconds);
        }

        bool inExtended = false;
        bool wait = true;

        // wait starts true, so at least one 0.1 s tick always passes; the run then proceeds only
        // when no mission or extended dialogue is up, no mouse button is held, the cursor is
        // visible and the input context is ChooseAction, or at once when there is no InputManager.
        while (wait) {
            yield return new WaitForSeconds(0.1f);
            inExtended = inputManager != null && inputManager.Context == InputContext.ExtendedDialogue;

            if (MissionDialogueUI.Instance != null && MissionDialogueUI.Instance.Showing) {
                wait = true;
            } else if (inExtended
                       || Input.GetMouseButton(1)
                       // Don't show yet when player is left dragging to pan camera
                       || Input.GetMouseButton(0)
                       || !Cursor.visible) {
                wait = true;
            } else {
                wait = inputManager != null && inputManager.Context != InputContext.ChooseAction;
            }
        }

        // Show returns false while another sequence is active, including the frame between that
        // one's last page and TutorialUI's Update clearing it.
        while (!tutorialUI.Show(sequence)) {
            yield return new WaitForSeconds(0.25f);
        }

        // Stays busy for half a second after the window opens; from then on tutorialUI.Showing
        // keeps IsBusy true until the last page is dismissed.
        yield return new WaitForSeconds(0.5f);

        IsBusy = false;
    }

}
