using System.Text;
using UnityEngine;

/// <summary>
/// One weapon slot of the selected ship panel (SelectedShipPanel.weapons, by mount Id): the weapon's icon
/// (StaticData weapon icons: the first when working, the second when damaged, the third when destroyed), its type,
/// the side it covers and its condition. The slot is hidden when it holds no weapon; a click opens the weapon info
/// popup.
/// </summary>
public class WeaponWidget : MonoBehaviour
{
    public UITexture weaponIcon;
    public UILabel weaponTypeLabel;
    public UILabel weaponDirectionLabel;
    public UILabel weaponHealthLabel;

    private WeaponMountPoint weapon;
    private float shownHealth = -1f;

    public WeaponMountPoint Weapon
    {
        get { return weapon; }
        set
        {
            weapon = value;
            shownHealth = -1f;
            gameObject.SetActive(value != null);
            Refresh();
        }
    }

    void Update()
    {
        Refresh();
    }

    void OnClick()
    {
        if (weapon != null && InputManager.Instance != null)
        {
            InputManager.Instance.ShowWeaponPopup(weapon);
        }
    }

    private void Refresh()
    {
        if (weapon == null)
        {
            return;
        }

        WeaponInfo info = weapon.Weapon;
        float health = info != null && info.Health != null ? info.Health.HealthPC : 0f;
        if (health == shownHealth)
        {
            return;
        }
        shownHealth = health;

        if (weaponTypeLabel != null)
        {
            weaponTypeLabel.text = Words(weapon.weaponType.ToString()).ToUpper();
        }
        if (weaponDirectionLabel != null)
        {
            weaponDirectionLabel.text = QuadrantName(weapon.Quadrant);
        }
        if (weaponHealthLabel != null)
        {
            weaponHealthLabel.text = string.Format("{0}%", Mathf.RoundToInt(health * 100f));
        }
        if (weaponIcon != null)
        {
            weaponIcon.mainTexture = Icon(weapon.weaponType, health);
        }
    }

    private static Texture2D Icon(WeaponType type, float health)
    {
        if (StaticData.Instance == null || StaticData.Instance.WeaponIcons == null)
        {
            return null;
        }
        foreach (ShipWeaponIconInfo icons in StaticData.Instance.WeaponIcons)
        {
            if (icons.Weapon == type && icons.Icons != null && icons.Icons.Length > 0)
            {
                int index = health >= 1f ? 0 : (health > 0f ? 1 : 2);
                return icons.Icons[Mathf.Min(index, icons.Icons.Length - 1)];
            }
        }
        return null;
    }

    // the shield section names of the general strings (26 + section) name the sides
    private static string QuadrantName(Quadrant quadrant)
    {
        string name = quadrant.ToString().ToUpper();
        TextRepository strings = RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");
        if (strings != null && quadrant != Quadrant.None)
        {
            name = strings.GetString(26 + (int)quadrant, name);
        }
        return name;
    }

    // "TriPhasorBlueGreen" -> "Tri Phasor Blue Green" (the weapon info popup uses it too)
    internal static string Words(string name)
    {
        StringBuilder sb = new StringBuilder(name.Length + 8);
        for (int i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]))
            {
                sb.Append(' ');
            }
            sb.Append(name[i]);
        }
        return sb.ToString();
    }
}
