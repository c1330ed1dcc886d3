/*
 * Sets the UILabel on the same object to the generalStrings entry for textId, optionally
 * upper-cased; ExecuteInEditMode and the Refresh menu item let it run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILocaliser : MonoBehaviour
{
    public int textId;
    public bool forceUpper;

	void Start ()
    {
        var stringRepository = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
        var msg = stringRepository.GetString(textId);

        if (forceUpper)
        {
            msg = msg.ToUpper();
        }

        var label = GetComponent<UILabel>();
        if (label != null)
        {
            label.text = msg;
        }
	}
	
    [ContextMenu("Refresh")]
    public void Refresh()
    {
        Start();
    }

}
