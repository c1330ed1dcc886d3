/*
 * Looks up its tooltip text by textId in the general strings repository at Start. OnTooltip(true)
 * shows that text, and any other call clears the tooltip by passing null.
 */
using UnityEngine;

public class LocalisedTooltip : MonoBehaviour
{
    public int textId;

    private string text;

    void Start()
    {
        TextRepository strings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
    
        text = strings.GetString(textId);
    }

    public void OnTooltip(bool show)
    {
        if (show)
        {
            UITooltip.Show(text);
        }
        else
        {
            UITooltip.Show(null);
        }
    }

}
