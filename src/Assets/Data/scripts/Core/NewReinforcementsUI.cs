/*
 * Shows a scrolling list of newly arrived ships. Configure takes the list, shows the panel only
 * when the list has entries, and flags a rebuild. The next Update on the active object then runs
 * the _Configure coroutine. That coroutine clears the grid, adds one copy of newShipObject per
 * ship filled in through its ReinforcementWidget, and then repositions the grid and scroll view
 * across several frames. Visible switches the GameObject and every child UIPanel together, and
 * OnDismiss hides the panel again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NewReinforcementsUI : MonoBehaviour
{
	public UIGrid grid;
	public GameObject newShipObject;

	private TextRepository generalStrings;
	private NameGenerator nameGen;

	private UIPanel[] childPanels;
	private bool visible = false;
	private List < FleetShipInfo > newShips;
	/// <summary>
	/// Set by Configure and consumed by Update, so the rebuild starts on a frame when the object is
	/// active.
	/// </summary>
	private bool configRequired = false;
	private bool initialised = false;

	public bool Visible {
		get { return visible; }
		set {
			Debug.Log("Set NewReinforcementsUI.Visible to " + value);
			gameObject.SetActive(value);
			visible = value;
			if (childPanels != null) {
				foreach (UIPanel panel in childPanels) {
					panel.enabled = value;
				}
			}
		}
	}

	void Awake()
	{
		childPanels = GetComponentsInChildren<UIPanel>();
		// Hides the panel at startup unless Configure has already run Init and set its own
		// visibility.
		if(!initialised)
			Visible = false;
	}
	
	void Init()
	{
		generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
		nameGen = FindObjectOfType<NameGenerator>();
		initialised = true;
	}
	
	public void Update() {
		// Coroutines can only be started on an active GameObject, so the rebuild waits for a frame
		// where the object is active.
		if (configRequired && gameObject.activeSelf) {
			// Cancels any rebuild still in progress so two of them never add items to the grid at
			// once.
			StopAllCoroutines();
			StartCoroutine(_Configure());
			configRequired = false;
		}
	}

	public void Configure(List<FleetShipInfo> newShips)
	{
		if(!initialised)
			Init();
		
		// A null or empty list hides the panel and leaves any earlier list and pending rebuild
		// untouched.
		Visible = newShips != null && newShips.Count > 0;
		if (visible) {
			configRequired = true;
			this.newShips = newShips;
		}
	}

	private IEnumerator _Configure()
	{
		UIScrollView scrollView = GetComponentInChildren<UIScrollView>();
		if(scrollView != null)
			scrollView.ResetPosition();
		
		yield return new WaitForEndOfFrame();
		
		foreach(Transform child in grid.GetChildList())
		{
			grid.RemoveChild(child);
			Destroy(child.gameObject);
		}
		
		yield return new WaitForEndOfFrame();
		
		Debug.Log("Adding " + newShips.Count + "new ships to the new reinforcements display");

		foreach (FleetShipInfo newShip in newShips)
		{
			GameObject reinforcementItem = NGUITools.AddChild(grid.gameObject, newShipObject);
			reinforcementItem.SetActive(true);
			
			ReinforcementWidget widget = reinforcementItem.GetComponent<ReinforcementWidget>();

			// First throws if no ShipData entry matches the ship type, which stops the rest of the
			// rebuild.
			ShipStaticInfo newShipInfo = StaticData.Instance.ShipData.Where(x => x.shipType == newShip.shipType).First();

			widget.captainNameLabel.text = nameGen.GetCaptainName(newShip.shipType, newShip.shipCaptainTextId);
			widget.shipNameLabel.text = nameGen.GetShipName(newShip.shipType, newShip.shipNicknameId, newShip.shipNameNumber);
			widget.shipTypeLabel.text = generalStrings.GetString(newShipInfo.shipTypeTextId);
			widget.shipSprite.mainTexture = newShipInfo.shipIconTexture;
		}
		
		grid.Reposition();
		
		yield return new WaitForEndOfFrame();
		
		if(scrollView != null)
			scrollView.ResetPosition();
		
		// Drops the list once the items are built, since nothing reads it again until the next
		// Configure.
		newShips = null;
	}

	public void OnDismiss()
	{
		AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
		Visible = false;
	}
}
