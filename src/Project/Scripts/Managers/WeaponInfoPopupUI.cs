/*
 * Show stores the mount point, activates the popup and fills every label through Refresh. Hide
 * clears the mount point. The two autofire buttons step the mount's preference forward or back
 * through the enum with wrap-around, only for the player's own ships that are not AI-controlled,
 * and refresh the labels after each change.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// The weapon info popup (InputManager.ShowWeaponPopup, in the WeaponInfo input state): the weapon of a mount point
/// with its picture, type, the side it covers, its arc, range, damage, rate of fire, accuracy and condition, and its
/// autofire preference, which the player may change for the weapons of the player's own ships. Closing it (button
/// or Escape) returns to choosing actions.
/// </summary>
public class WeaponInfoPopupUI : MonoBehaviour
{
    public UILabel titleLabel;
    public UILabel detailsLabel;
    public UILabel autofireLabel;
    public UITexture infoImage;
    public GameObject autofireButtons;

    private WeaponMountPoint mountPoint;

    public void Show(WeaponMountPoint mountPoint)
    {
        this.mountPoint = mountPoint;
        gameObject.SetActive(true);
        Refresh();
    }

    public void Hide()
    {
        mountPoint = null;
        gameObject.SetActive(false);
    }

    public void OnClickNextAutofire()
    {
        ChangeAutofire(1);
    }

    public void OnClickPreviousAutofire()
    {
        ChangeAutofire(-1);
    }

    public void OnClickClose()
    {
        Hide();
        InputManager inputManager = InputManager.Instance;
        if (inputManager != null && inputManager.Context == InputContext.WeaponInfo)
        {
            inputManager.SetState(InputContext.ChooseAction);
            // The switch back to ChooseAction and this flag happen only when the popup was open in
            // the WeaponInfo context. From any other context, closing only hides it.
            inputManager.IgnoreNextCommand = true;
        }
    }

    void Update()
    {
        // Update runs only while the object is active. The mountPoint test also keeps a popup that
        // is active but was never shown from closing on Escape.
        if (mountPoint != null && Input.GetKeyUp(KeyCode.Escape))
        {
            OnClickClose();
        }
    }

    private bool CanChangeAutofire
    {
        get
        {
            if (mountPoint == null || BattleManager.Instance == null)
            {
                return false;
            }
            ShipInfo ship = mountPoint.GetComponentInParent<ShipInfo>();
            // Enemy ships and AI-controlled player ships can be viewed but not changed. Refresh
            // uses the same test to show or hide the autofire buttons.
            return ship != null && ship.Faction == BattleManager.Instance.PlayerFactionIndex && !ship.AIControlled;
        }
    }

    private void ChangeAutofire(int step)
    {
        if (!CanChangeAutofire)
        {
            return;
        }
        int count = Enum.GetValues(typeof(WeaponAutofireHeuristic)).Length;
        // Adding count before the modulo keeps the index non-negative when stepping back. With 4
        // values, (0 - 1 + 4) % 4 = 3, the last value, and going forward from 3 gives (3 + 1 + 4)
        // % 4 = 0. The cast relies on the enum's values running 0 to count - 1.
        int next = ((int)mountPoint.AutofireHeuristic + step + count) % count;
        mountPoint.AutofireHeuristic = (WeaponAutofireHeuristic)next;
        Refresh();
    }

    private void Refresh()
    {
        if (mountPoint == null)
        {
            return;
        }

        WeaponInfo weapon = mountPoint.Weapon;

        if (titleLabel != null)
        {
            // The title comes from the mount's weaponType, and Side and Arc from the mount point,
            // so these still show when no weapon is fitted.
            titleLabel.text = WeaponWidget.Words(mountPoint.weaponType.ToString()).ToUpper();
        }

        if (detailsLabel != null)
        {
            StringBuilder sb = new StringBuilder(256);
            sb.AppendFormat("Side: {0}", WeaponWidget.Words(mountPoint.Quadrant.ToString()));
            sb.AppendLine();
            sb.AppendFormat("Arc: {0} x {1} degrees", Mathf.RoundToInt(mountPoint.ArcAngle), Mathf.RoundToInt(mountPoint.VerticalArcAngle));
            if (weapon != null)
            {
                // Damage is read from the WeaponController on the weapon's effect prefab. Without
                // a prefab or controller, the Damage line is left out.
                WeaponController effect = weapon.weaponEffectPrefab != null ? weapon.weaponEffectPrefab.GetComponent<WeaponController>() : null;
                sb.AppendLine();
                sb.AppendFormat("Type: {0}", WeaponWidget.Words(weapon.Category.ToString()));
                sb.AppendLine();
                sb.AppendFormat("Range: {0}", Mathf.RoundToInt(weapon.WeaponRange));
                if (effect != null)
                {
                    sb.AppendLine();
                    sb.AppendFormat("Damage: {0:0.#}", effect.Damage);
                }
                sb.AppendLine();
                // Fire rate is the tick rate divided by the reload ticks. For example, 20 ticks a
                // second with reloadTicks 40 shows 0.5. A reloadTicks of 0 or less shows the tick
                // rate itself.
                sb.AppendFormat("Fire rate: {0:0.#} a second", weapon.reloadTicks > 0 ? (float)BattleSimulation.SimulationTicksPerSecond / weapon.reloadTicks : BattleSimulation.SimulationTicksPerSecond);
                sb.AppendLine();
                sb.AppendFormat("Accuracy: {0}%", Mathf.RoundToInt(weapon.accuracy * 100f));
                if (weapon.Health != null)
                {
                    sb.AppendLine();
                    // HealthPC is scaled by 100 and rounded, so 0.456 shows as 46%.
                    sb.AppendFormat("Condition: {0}%", Mathf.RoundToInt(weapon.Health.HealthPC * 100f));
                }
            }
            detailsLabel.text = sb.ToString();
        }

        if (autofireLabel != null)
        {
            autofireLabel.text = "Autofire: " + WeaponWidget.Words(mountPoint.AutofireHeuristic.ToString()).ToLower();
        }
        if (autofireButtons != null)
        {
            autofireButtons.SetActive(CanChangeAutofire);
        }

        if (infoImage != null)
        {
            infoImage.mainTexture = InfoImage(mountPoint.weaponType);
        }
    }

    private static Texture2D InfoImage(WeaponType type)
    {
        if (StaticData.Instance == null || StaticData.Instance.WeaponIcons == null)
        {
            return null;
        }
        // The first icon entry matching the weapon type supplies the image. With no match, or no
        // static data, the texture is set to null.
        foreach (ShipWeaponIconInfo icons in StaticData.Instance.WeaponIcons)
        {
            if (icons.Weapon == type)
            {
                return icons.InfoImage;
            }
        }
        return null;
    }
}
