/*
 * Shows one shortcut entry: Configure writes a key name and its description into two labels.
 */
using UnityEngine;

public class ShortcutKeyWidget : MonoBehaviour
{
    #region Fields

    public UILabel keyLabel;
    public UILabel descriptionLabel;

    #endregion Fields

    #region Methods

    public void Configure(string key, string description)
    {
        keyLabel.text = key;
        descriptionLabel.text = description;
    }

    #endregion Methods
}
