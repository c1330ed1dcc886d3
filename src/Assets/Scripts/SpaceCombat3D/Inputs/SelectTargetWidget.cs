using UnityEngine;

/// <summary>
/// The panel shown while a target ship is chosen (InputStateChooseTarget): previous/next target buttons when there
/// is a choice of targets, and for missile fire the quantity to fire, from 1 up to the number available (all of
/// them to start with), with its notation. Its OK/Cancel/Next/Previous buttons call InputStateChooseTarget.
/// </summary>
public class SelectTargetWidget : MonoBehaviour
{
    public GameObject previousButton;
    public GameObject nextButton;
    public GameObject quantityPanel;
    public UILabel quantityLabel;

    private int maxQuantity;
    private string notation;

    /// <summary>
    /// The quantity chosen.
    /// </summary>
    public int Quantity { get; private set; }

    public void Show(int maxQuantity, string notation, bool allowTargetChange)
    {
        this.maxQuantity = Mathf.Max(0, maxQuantity);
        this.notation = notation ?? string.Empty;
        Quantity = this.maxQuantity;

        gameObject.SetActive(true);
        SetActive(previousButton, allowTargetChange);
        SetActive(nextButton, allowTargetChange);
        SetActive(quantityPanel, !string.IsNullOrEmpty(this.notation));
        UpdateQuantityLabel();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnClickIncrease()
    {
        if (Quantity < maxQuantity)
        {
            Quantity++;
            UpdateQuantityLabel();
        }
    }

    public void OnClickDecrease()
    {
        if (Quantity > 1)
        {
            Quantity--;
            UpdateQuantityLabel();
        }
    }

    private void UpdateQuantityLabel()
    {
        if (quantityLabel != null)
        {
            quantityLabel.text = string.Format("{0}/{1} {2}", Quantity, maxQuantity, notation).Trim();
        }
    }

    private static void SetActive(GameObject go, bool active)
    {
        if (go != null)
        {
            go.SetActive(active);
        }
    }
}
