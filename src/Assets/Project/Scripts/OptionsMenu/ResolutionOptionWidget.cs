/*
 * One entry in a resolution list. Setting Selected swaps its label and background colours, and
 * OnSelect reports the entry to the first GraphicsOptionsUI found in the scene.
 */
using UnityEngine;

public class ResolutionOptionWidget : MonoBehaviour {

    public UILabel Text;
    public UISprite Background;

    public int ResolutionId { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }

    public bool Selected
    {
        set
        {
            Debug.Log("Change selected : " + ResolutionId + " - " + value);
            if (value)
            {
                Background.color = Color.white;
                Text.color = Color.black;
            }
            else
            {
                // Unselected entries get a fully transparent background and white text.
                Background.color = new Color(0, 0, 0, 0);
                Text.color = Color.white;
            }
        }
    }

    public void OnSelect() {
        GraphicsOptionsUI options = FindObjectOfType<GraphicsOptionsUI>();
        if (options != null) {
            options.OnChangeResolution(this);
        }
    }
}
