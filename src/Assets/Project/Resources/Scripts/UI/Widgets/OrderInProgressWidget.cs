/*
 * Shows one reinforcement order row with its type and build percent; its cancel passes the stored
 * row index to FleetLoadoutUI.CancelReinforcement.
 */
using UnityEngine;

public class OrderInProgressWidget : MonoBehaviour {
	
	public UILabel shipTypeLabel;
	public UILabel shipStatusLabel;
	public UIProgressBar buildProgress;

	public int Index { get; set; }
	
	public void Configure (int index, ShipType shipType, float progress) {
		TextRepository repo = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");

		shipTypeLabel.text = repo.GetString(StaticData.Instance.GetShipDescription(shipType));
		// progress is the fraction of rounds still left, so 1 of 4 rounds left (0.25) shows 75%.
		buildProgress.value = Mathf.Clamp01(1-progress);

		shipStatusLabel.text = string.Format("{0}%", Mathf.RoundToInt((1-progress)*100));
		Index = index;
	}

	public void OnCancel() {
		FleetLoadoutUI fleetLoadoutUI = FindObjectOfType<FleetLoadoutUI>();
		if (fleetLoadoutUI != null) {
			fleetLoadoutUI.CancelReinforcement(Index);
		}
	}
}
