/*
 * Shows one ship system's health as a rounded percentage, coloured from the panel's bad, average
 * or good colours at thresholds 0.34 and 0.67; the description turns bad only at exactly zero. The
 * Health overload shows N/A in the panel's N/A colour for null.
 */
using UnityEngine;

public class ShipSystemHealthWidget : MonoBehaviour
{
    #region Fields

    public UILabel DescriptionLabel;
    public UILabel PcLabel;

    #endregion Fields

    #region Methods

    public void UpdateHealth(float pc, SelectedShipPanel panel)
    {
        // For example, 0.666 displays as 67% yet gets the average colour, since 0.666 < 0.67.
        PcLabel.text = string.Format("{0}%", Mathf.RoundToInt(pc * 100));
        PcLabel.color = pc < 0.34f ? panel.healthBadColor :
                        pc < 0.67f ? panel.healthAvgColor :
                        panel.healthGoodColor;
        DescriptionLabel.color = pc == 0 ? panel.healthBadColor : panel.healthLabelColor;
    }

    public void UpdateHealth(Health health, SelectedShipPanel panel)
    {
        if (health == null)
        {
            PcLabel.text = "N/A";
            PcLabel.color = panel.healthNAColor;
            DescriptionLabel.color = panel.healthNAColor;
            return;
        }

        float pc = health.HealthPC;
        UpdateHealth(pc, panel);
    }

    #endregion
}
