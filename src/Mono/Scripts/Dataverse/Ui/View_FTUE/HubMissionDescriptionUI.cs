using UnityEngine;

/// <summary>
/// The description of a mission chosen on the hub map, with Accept and Back (wired to HubUI); a new
/// campaign's first mission can't be declined.
/// </summary>
public class HubMissionDescriptionUI : MonoBehaviour
{
    public UIPanel panel;
    public UILabel missionNameLabel;
    public UILabel missionDescriptionLabel;
    public GameObject backButton;

    bool visible;
    TextRepository missionStrings;

    public bool Visible
    {
        get { return visible; }
    }

    public void Show(HubScenarioInfo scenario, bool isNewCampaign)
    {
        // The repository is loaded from file and registered once. Later Shows reuse it.
        missionStrings = RepositoryManager<TextRepository>.Instance.GetRepository("HubStrings");
        if (missionStrings == null)
        {
            missionStrings = new TextRepository();
            missionStrings.LoadFromFile(StaticData.MISSION_TEXT_REPO_FILENAME);
            RepositoryManager<TextRepository>.Instance.RegisterRepository("HubStrings", missionStrings);
        }
        missionNameLabel.text = missionStrings.GetString(scenario.nameId);
        missionDescriptionLabel.text = missionStrings.GetString(scenario.descriptionId);
        // A new campaign gets no Back button, so its first mission must be accepted.
        backButton.SetActive(!isNewCampaign);
        panel.enabled = true;
        visible = true;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        panel.enabled = false;
        visible = false;
    }
}
