/*
 * Shows reinforcement orders as rows in a scrolling grid, each given its index in
 * ReinforcementsOrdered so a cancel can name it, plus a label of remaining fleet capacity.
 * ConfigureGrid rebuilds every row, and a coroutine sets button states and resets the scroll once
 * frames have ended.
 */
using UnityEngine;
using System.Collections;

public class OrderInProgressUI : MonoBehaviour {

	public UIGrid grid;
	public GameObject gridRowTemplate;
	public UILabel fleetPointsLabel;

	private TextRepository generalStrings;

	// Use this for initialization
	void Start () {
		generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
	}

	public void SetFleetStrength(int current, int max) {
		// Shows remaining capacity over the maximum, floored at 0: current 7 and max 10 give 3/10.
		string str = string.Format("{0}/{1}", Mathf.Max(0, max-current), max);
		fleetPointsLabel.text = generalStrings.GetString(287) + "\n" + str;
	}

	public void ConfigureGrid(CampaignData campaign, bool buttonsEnabled) {
	
		UIScrollView sv = grid.GetComponentInParent<UIScrollView>();

		sv.ResetPosition();

		foreach (Transform child in grid.GetChildList()) {
			grid.RemoveChild(child);
			Destroy(child.gameObject);
		}
		
		int i = 0;
		foreach (ReinforcementOrderInfo roi in campaign.ReinforcementsOrdered) {
			GameObject o = NGUITools.AddChild(grid.gameObject, gridRowTemplate);
			o.SetActive(true);
			
			OrderInProgressWidget oip = o.GetComponent<OrderInProgressWidget>();
			oip.Configure(
				i,
				roi.ShipType,
				(float)roi.RoundsUntilFulfilment/roi.TotalOrderType);
			i++;
		}
		grid.Reposition();

		StartCoroutine(_RefreshScrollView(sv, buttonsEnabled));
	}

	/// <summary>
	/// Waits for the new rows before setting their buttons, then waits again so the scroll reset
	/// uses the repositioned layout.
	/// </summary>
	IEnumerator _RefreshScrollView(UIScrollView scrollView, bool buttonsEnabled) {
		yield return new WaitForEndOfFrame();

		UIButton[] buttons = grid.GetComponentsInChildren<UIButton>();
		foreach (UIButton b in buttons) {
			b.isEnabled = buttonsEnabled;
		}

		yield return new WaitForEndOfFrame();
		scrollView.ResetPosition();
	}
}
