/*
 * Shows a hub's name and description. Show fetches the HubStrings text repository, loading it from
 * file and registering it the first time, fills both labels by the hub's string ids, and enables
 * the panel and object; Hide turns them off.
 */
using UnityEngine;

public class HubDescriptionUI : MonoBehaviour
{

    public UIPanel panel;
    public UILabel hubNameLabel;
    public UILabel hubDescriptionLabel;

    bool visible;
    TextRepository missionStrings;
    public bool Visible
    {
        get { return visible; }
    }

    void LoadStrings()
    {
        // The repository is shared through RepositoryManager, so the file is read only once and
        // later calls reuse it.
        missionStrings = RepositoryManager<TextRepository>.Instance.GetRepository("HubStrings");
        if (missionStrings == null)
        {
            missionStrings = new TextRepository();
            missionStrings.LoadFromFile("data/hubstrings.txt");
            RepositoryManager<TextRepository>.Instance.RegisterRepository("HubStrings", missionStrings);
        }
    }

    // set the text 
    public void Show(HubInfo hub)
    {
        LoadStrings();
        hubNameLabel.text = missionStrings.GetString(hub.hubNameId);
        hubDescriptionLabel.text = missionStrings.GetString(hub.hubDescriptionId);
        panel.enabled = true;
        // Visible reports this flag rather than the object's active state.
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
