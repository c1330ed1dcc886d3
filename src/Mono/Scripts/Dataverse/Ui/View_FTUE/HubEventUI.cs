/*
 * An event dialog whose heading and content are set through write-only properties; Visible reads
 * the panel's enabled flag but sets both the panel's object and its enabled state, and OnClickOk
 * hides it and plays a menu sound.
 */
using UnityEngine;

public class HubEventUI : MonoBehaviour
{

    public UIPanel panel;
    public UILabel headingLabel;
    public UILabel contentLabel;

    public bool Visible
    {
        get { return panel.enabled; }
        set
        {
            panel.gameObject.SetActive(value);
            panel.enabled = value; 
        }
    }

    public string Heading
    {
        set { headingLabel.text = value; }
    }

    public string Content
    {
        set { contentLabel.text = value; }
    }

    public string ScenarioId { get; set; }

    public void OnClickOk()
    {
        Visible = false;
        AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
    }

}
