/*
 * A clickable ship entry for the fleet loadout screen. It forwards clicks to the FleetLoadoutUI in
 * the scene. Setting the write-only Select property applies either the selected or the unselected
 * colour to all three labels and swaps the matching background texture.
 */
using UnityEngine;

public class SelectableShipWidget : MonoBehaviour {
    
    public UITexture backgroundTexture;
    public UILabel nameLabel;
    public UILabel classLabel;
    public UILabel captainLabel;

    public Texture2D  unselectedBackground;
    public Texture2D  selectedBackground;
    public Color selectedColor;
    public Color unselectedColor;

    public int ShipId { get; set; }

    public bool Select { 
        set{
            nameLabel.color = value ? selectedColor : unselectedColor;
            classLabel.color = value ? selectedColor : unselectedColor;
            captainLabel.color = value ? selectedColor : unselectedColor;
            backgroundTexture.mainTexture = value ? selectedBackground : unselectedBackground;
        } 
    }

    public void OnClick(){
        Debug.Log("OnClick " + ShipId );
        // The FleetLoadoutUI is looked up anew on each click, so if none exists the click only
        // logs.
        FleetLoadoutUI loadUI = FindObjectOfType<FleetLoadoutUI>();
        if(loadUI != null){
            loadUI.OnClickShipSelector(this);
        }
    }
}
