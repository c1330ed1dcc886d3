/*
 * Holds an icon and three labels for showing one reinforcement weapon; nothing in this class fills
 * them.
 */
using UnityEngine;

public class ReinforcementWeaponWidget : MonoBehaviour {
    
    public UITexture weaponIcon;
    public UILabel weaponTypeLabel;
    public UILabel weaponDirectionLabel;
    public UILabel weaponMaxDamageLabel;

}
