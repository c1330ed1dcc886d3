using UnityEngine;

/// <summary>
/// The reinforcement order popup: steps through the ship classes from the smallest to the largest that the
/// tier allows, showing each one's cost against the points available; Request is enabled when it is affordable.
/// </summary>
public class OrderReinforcementsUI : MonoBehaviour {
	public UILabel shipTypeLabel;
	public UILabel costLabel;
	public UILabel pointsLabel;
	public UIButton requestButton;

	private ShipType highestShipType = ShipType.Light;
	private int availablePoints;
	private TextRepository generalStrings;

	public ShipType CurrentShipType {
		get;
		private set;
	} = ShipType.Light;

	public int AvailablePoints {
		get { return availablePoints; }
		set {
			availablePoints = value;
			Refresh();
		}
	}

	public void SetHighestShipTypesAvailable(ShipType shipType) {
		highestShipType = shipType;
		CurrentShipType = ShipType.Light;
		Refresh();
	}

	public void Show() {
		gameObject.SetActive(true);
		Refresh();
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void OnNextShipType() {
		CurrentShipType = CurrentShipType >= highestShipType ? ShipType.Light : CurrentShipType + 1;
		Refresh();
	}

	public void OnPreviousShipType() {
		CurrentShipType = CurrentShipType <= ShipType.Light ? highestShipType : CurrentShipType - 1;
		Refresh();
	}

	private void Refresh() {
		if (generalStrings == null) {
			generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
		}
		int cost = StaticData.Instance.GetShipValue(CurrentShipType);
		shipTypeLabel.text = generalStrings.GetString(StaticData.Instance.GetShipDescription(CurrentShipType));
		costLabel.text = cost.ToString();
		pointsLabel.text = availablePoints.ToString();
		requestButton.isEnabled = cost <= availablePoints;
	}
}
