/*
 * Runs the pre-battle fleet loadout screen. It spawns the campaign's strike group ships as 3D
 * objects on a grid, lets the player pick ships from the fleet list, drag them sideways and step
 * them between height planes, and keeps the proceed button disabled while any two ships' bounds
 * intersect. The strikeGroup list (campaign data) and the strikeGroupShips list of spawned objects
 * are read in the same order, so index i in one is taken as index i in the other. Command points
 * are spent as ships are added and refunded when they are removed. Confirmation dialogs opened by
 * click handlers are polled in Update, which pauses all other input until they are answered.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FleetLoadoutUI : EventReceiverBehaviour {

	public GUISkin skin;
	public Grid grid;
	public int gridSize = 50;

	public Material overlapMaterial;
	public Material selectedMaterial;
	public Texture2D linesTexture;
	public const float MAX_VELOCITY = 3;
	public const float MAX_TURNRATE = 3;
	public const float MAX_SHIELDS = 500;
	public const float MAX_HULL = 550;
	public const float MAX_WEAPONS = 20;
	public UIButton proceedButton;
	public OrderInProgressUI ordersInProgressUI;
	public OrderReinforcementsUI orderReinforcementsUI;
	public SelectedShipInfoWidget selectedShipInfo;

	public UIGrid shipListGrid;
	public GameObject shipListItemPrefab;
	public UILabel commandPointsLabel;

	public GameObject changePlanesObject;

	public GameObject cameraFader;

	public GameObject confirmDialog;

	private CampaignData campaignData;
	private List<FleetShipInfo> fleet;
	private List<StrikeGroupInfo> strikeGroup;
	private TextRepository generalStrings;
	private ShipFactory shipFactory;
	private NameGenerator nameGenerator;

	/// <summary>
	/// -1 until a cancel is requested; then it holds the ReinforcementsOrdered index that a Yes
	/// answer will remove.
	/// </summary>
	private int reinforcementToCancel = -1;
	private List<GameObject> strikeGroupShips;
	/// <summary>
	/// Each renderer's material as first seen before any tinting, so RestoreMaterials can undo
	/// overlap or selection materials.
	/// </summary>
	private Dictionary<Renderer, Material> storedMaterials;
	/// <summary>
	/// Set by CheckForOverlap; while true the proceed button stays disabled.
	/// </summary>
	private bool anyCollision;
	private GameObject selectedShip;

	/// <summary>
	/// lastMouseWasDown separates the first frame of a press (selection) from later frames
	/// (dragging); overlap holds the latest CheckForOverlap result and is read by AddToStrikeGroup.
	/// </summary>
	private bool lastMouseWasDown, overlap;
	private Rect upRect, downRect, processRect;

	private ConfirmDialog confirmCancelReinforcement;
	private ConfirmDialog confirmDismissShip;
	/// <summary>
	/// Free strike group slots left; each AddToStrikeGroup call lowers it, and removal or dismissal
	/// raises it.
	/// </summary>
	private int commandPoints;

	private float yGridMin, yGridMax;

	void Awake () {
		grid.Size = gridSize;
		// Height limits for OnClickUp and OnClickDown, rounded to whole planes: with 20 planes the
		// range would run from plane 2 to plane 10, times the spacing.
		yGridMin = Mathf.RoundToInt(Grid.GridPlanes*0.1f)*Grid.GridPlaneSpacing;
		yGridMax = Mathf.RoundToInt(Grid.GridPlanes*0.5f)*Grid.GridPlaneSpacing;
		Debug.Log(" min : "+yGridMin);
		Debug.Log(" max : "+yGridMax);
		nameGenerator = FindObjectOfType<NameGenerator>();
		storedMaterials = new Dictionary<Renderer, Material>();
		InputManager.AllowInput = true;
	}
	// Use this for initialization
	void Start() {
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnInputAllowedChanged, this);
		campaignData = Manager<GlobalData>.Instance.ActiveCampaign;
		Debug.Log(string.Format("FleetLoadUI is Start()ing. Hub {0}", campaignData.CurrentHub));

		fleet = campaignData.PlayerFleet;
		strikeGroup = campaignData.StrikeGroup;
		
		selectedShipInfo.Init(fleet);

		//each hub has a certain number of free selections above and beyond the always sticky pocket battlestar
		commandPoints = StaticData.Instance.CommandPointsByHub[campaignData.CurrentHub-1];
		Debug.Log(string.Format("Command points {0}", commandPoints));

		// Makes sure the first fleet entry is in the strike group; if it is missing it is placed
		// at the grid centre, e.g. (25, y, -25) for gridSize 50, on the plane a quarter of the way
		// up.
		StrikeGroupInfo sgi = strikeGroup.SingleOrDefault(x => x.shipId == fleet[0].shipId);

		if (sgi == null) {
			sgi = new StrikeGroupInfo(fleet[0].shipId, true, new Vector3(gridSize/2, Mathf.RoundToInt(Grid.GridPlanes*0.25f)*Grid.GridPlaneSpacing, -gridSize/2));
			strikeGroup.Add(sgi);
		}
			

		shipFactory = FindObjectOfType<ShipFactory>();
		generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");

		strikeGroupShips = new List<GameObject>();

		if (strikeGroup != null) {
			foreach (StrikeGroupInfo sg in strikeGroup) {
				// false keeps saved start positions without searching for a free spot; each call
				// still spends a command point and makes that ship the selection.
				AddToStrikeGroup(sg, false);
			}
		}
		
		PopulateShipList();
		SetFleetStrength();

		ordersInProgressUI.ConfigureGrid(campaignData, true);
		Manager<PubSub>.Instance.Publish(GameEvent.OnStartFleetLoadout, null);
		
		// AddToStrikeGroup left the last added ship selected, so the selection is reset to the
		// first entry.
		selectedShip = strikeGroupShips[0];
		selectedShipInfo.Configure(strikeGroup[0]);
	}

	void OnDestroy() {
		if (Manager<PubSub>.Exists) {
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}

	// Update is called once per frame
	void Update() {
		// While a confirmation dialog is open nothing else runs; the dialog is polled each frame
		// until it has a result, then closed and input re-enabled.
		if (confirmCancelReinforcement != null) {
			if (confirmCancelReinforcement.Result != DialogResult.None) {
				if (confirmCancelReinforcement.Result == DialogResult.Yes) {
					RemoveReinforcement(reinforcementToCancel);
				}
				Debug.Log("remove re-inforcement "+reinforcementToCancel);
				confirmCancelReinforcement.End();
				InputManager.AllowInput = true;
				confirmCancelReinforcement = null;
			}
			return;
		}

		if (confirmDismissShip != null) {
			if (confirmDismissShip.Result != DialogResult.None) {
				if (confirmDismissShip.Result == DialogResult.Yes) {
					DismissShip(selectedShip);
				}
				Debug.Log("remove re-inforcement "+reinforcementToCancel);
				confirmDismissShip.End();
				InputManager.AllowInput = true;
				confirmDismissShip = null;
				
			}
			return;
		}

		if (!InputManager.AllowInput) { return; }

		if (Input.GetMouseButton(0)) {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			// A hovered NGUI object other than the root counts as clicking on the UI.
			bool hoverUI = UICamera.hoveredObject != null && UICamera.hoveredObject.name != "UI Root";

			//on first click only
			if (!lastMouseWasDown) {
				// Only the press frame changes the selection; a click on empty space deselects
				// unless it landed on UI.
				RaycastHit hit = new RaycastHit();
				if (Physics.Raycast(ray, out hit)) {
					selectedShip = hit.collider.gameObject;
					ChangeSelectedShipInfo(selectedShip);

					changePlanesObject.SetActive(true);
					SetMaterial(selectedShip, selectedMaterial);
				} else if (!hoverUI) {
					Debug.Log("deselect");
					selectedShip = null;
					changePlanesObject.SetActive(false);
					selectedShipInfo.Configure(null);
				}
			}

			if (!hoverUI) { //don't move ships around if the user is clicking elsewhere in the ui somewhere
				if (selectedShip != null) {
					// The mouse ray is projected onto a horizontal plane at the ship's current
					// height, so dragging never changes y; points outside x 0..gridSize or z
					// -gridSize..0 are ignored, leaving the ship at its last valid spot.
					Plane hPlane = new Plane(Vector3.up, new Vector3(0, selectedShip.transform.position.y, 0));
					float distance = 0;
					if (hPlane.Raycast(ray, out distance)) {
						Vector3 target = ray.GetPoint(distance);
						if (target.x > 0 && target.x < gridSize &&
							target.z > -gridSize && target.z < 0) {
							selectedShip.transform.position = target;
						}
					} else {
						Debug.Log("no plane hit");
					}
				}
			}
			lastMouseWasDown = true;
		} else {
			lastMouseWasDown = false;
		}

		// Rechecking every frame also refreshes the overlap and selection materials.
		if (strikeGroup.Count > 0) {
			overlap = CheckForOverlap();
		}
		proceedButton.isEnabled = !anyCollision && InputManager.AllowInput;
	}

	public override void OnAllowInputChanged(bool allow) {
		UIButton[] buttons = FindObjectsOfType<UIButton>();
		foreach (UIButton button in buttons) {
			Debug.Log(button.name + " -> " + allow);
			SelectableShipWidget ship = button.GetComponent<SelectableShipWidget>();
			button.isEnabled = allow && (ship == null || ship.ShipId != fleet[0].shipId);   // the flagship's list entry stays disabled
		}
		ChangeSelectedShipInfo(selectedShip);
	}

	/// <summary>
	/// Called by OrderInProgressWidget.OnCancel with the row index; input stays off until Update
	/// handles the answer.
	/// </summary>
	public void CancelReinforcement(int index) {
		InputManager.AllowInput = false;
		confirmCancelReinforcement = ConfirmDialog.Show(confirmDialog, generalStrings.GetString(37), generalStrings.GetString(340));
		confirmCancelReinforcement.useUIScaling = true;
		reinforcementToCancel = index;
	}

	public void OnClickUp() {
		AudioManager.Instance.Play(AudioEffectType.BattleCommand);
		Debug.Log("Click UP "+selectedShip);
		// Raises the selected ship by 10 units, capped at yGridMax; OnClickDown mirrors this with
		// yGridMin.
		if(selectedShip) {
			Vector3 pos = selectedShip.transform.position;
			pos.y += 10;
			if(pos.y > yGridMax) {
				pos.y = yGridMax;
			}
			selectedShip.transform.position = pos;
		}
	}

	public void OnClickDown() {
		AudioManager.Instance.Play(AudioEffectType.BattleCommand);
		Debug.Log("Click DOWN + "+selectedShip);
		if(selectedShip) {
			Vector3 pos = selectedShip.transform.position;
			pos.y -= 10;
			if(pos.y < yGridMin) {
				pos.y = yGridMin;
			}
			selectedShip.transform.position = pos;
		}
	}

	/// <summary>
	/// Toggles a fleet ship in the strike group. The entry at index 0 is never removed here. Adding
	/// needs a free command point; the ship starts at the grid centre and AddToStrikeGroup may
	/// shift it sideways to avoid overlap. The widget ends up selected only when a ship was added,
	/// so a refused add leaves it unselected.
	/// </summary>
	public void OnClickShipSelector(SelectableShipWidget widget) {
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		int id = widget.ShipId;
		Debug.Log("clicked in "+id);
		
		bool selected = false;
		StrikeGroupInfo s = strikeGroup.Where( x => x.shipId == id ).FirstOrDefault();
		if (s != null) { //remove from strike group, if it is not the battlestar
			int idx = strikeGroup.IndexOf(s);
			if (idx > 0) {
				RemoveFromStrikeGroup(idx);
				selectedShipInfo.Configure(null);
			}
		} else {
			if (commandPoints > 0) {
				StrikeGroupInfo sgi = new StrikeGroupInfo(id, false, new Vector3(gridSize/2, Mathf.RoundToInt(Grid.GridPlanes*0.25f)*Grid.GridPlaneSpacing, -(gridSize/2)));
				strikeGroup.Add(sgi);
				AddToStrikeGroup(sgi, true);
				
				selectedShipInfo.Configure(sgi);
				selected = true;
			}
		}
		
		widget.Select = selected;

		commandPointsLabel.text = generalStrings.GetStringFormatted(201, commandPoints);
	}

	/// <summary>
	/// Only opens the dialog; Update calls DismissShip when the answer is Yes.
	/// </summary>
	public void OnDismissShip() {
		if (selectedShip == null) { return; }
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		confirmDismissShip = ConfirmDialog.Show(confirmDialog, generalStrings.GetString(37), generalStrings.GetString(406));
		confirmDismissShip.useUIScaling = true;
	}


	public void OnShowRequestReinforcementsPanel() {
		Debug.Log("OnClickRequestButton");
		orderReinforcementsUI.AvailablePoints = HubReinforcements.Instance.CalculateReinforcementPoints(campaignData);
		// The type passed is one less than the current tier's flagshipUnlock value, cast to
		// ShipType.
		int val = (int)HubReinforcements.Instance.flagshipUnlock[campaignData.HubTier-1];
		orderReinforcementsUI.SetHighestShipTypesAvailable((ShipType)(val-1));
		InputManager.AllowInput = false;
		orderReinforcementsUI.Show();
	}


	public void OnCloseReinforcementsPopup() {
		InputManager.AllowInput = true;
	}


	public void OnRequestReinforcement() {
		Debug.Log("Request re-inforcement");
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		// RoundsUntilFulfilment starts equal to the total, so the new row shows 0% built; strength
		// and available points are recomputed because they count orders.
		ReinforcementOrderInfo roi = new ReinforcementOrderInfo();
		roi.ShipType = orderReinforcementsUI.CurrentShipType;
		roi.TotalOrderType = HubReinforcements.Instance.CalculateOrderTime(roi.ShipType, campaignData);
		roi.RoundsUntilFulfilment = roi.TotalOrderType;
		campaignData.ReinforcementsOrdered.Add(roi);

		SetFleetStrength();
		ordersInProgressUI.ConfigureGrid(campaignData, false);

		orderReinforcementsUI.AvailablePoints = HubReinforcements.Instance.CalculateReinforcementPoints(campaignData);

		Manager<GlobalData>.Instance.AutoSaveCampaign();
	}

	public void OnProceed() {
		Manager<GlobalData>.Instance.ActiveCampaign.Dialogue.Clear();
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		// Positions are saved before the fade so the battle reads the final layout; the level
		// loads only when the fader reports completion.
		SaveShipPositions();
		GameObject fader = Instantiate(cameraFader) as GameObject;
		CameraFader cf = fader.GetComponent<CameraFader>();
		cf.ManualFadein = true;
		HintAgent hintAgent = FindObjectOfType<HintAgent>();
		if (hintAgent != null) {
			cf.Hint = hintAgent.GetHint(campaignData.HubTier, true);
		}
		cf.OnFadeComplete += LoadBattle;
	}

	private void LoadBattle() {
		Application.LoadLevel("battle");
	}

	/// <summary>
	/// return to the hub to hear feedback about your failed mission.
	/// </summary>
	public void OnBack () {
		SaveShipPositions();

		HubStartActionInfo hsai = new HubStartActionInfo(HubStartAction.RetryMission);
		hsai.LastScenario = Manager<GlobalData>.Instance.State.CampaignScenarioId;
		Manager<GlobalData>.Instance.HubStartAction = hsai;

		Application.LoadLevel("hub");	
		AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
	}
	
	/// <summary>
	/// Finds the object in strikeGroupShips and shows the strikeGroup entry at the same index; an
	/// object not in the list leaves the panel as it was.
	/// </summary>
	private void ChangeSelectedShipInfo(GameObject selectedShip) {
		if (selectedShip == null) {
			selectedShipInfo.Configure(null);
		}
		int i = strikeGroupShips.IndexOf(selectedShip);
		if (i == -1) { return; }
		selectedShipInfo.Configure(strikeGroup[i]);
	}

	/// <summary>
	/// Sets the Fleet Strength label to fleetStrength/total player can afford (based on hub he is in and completed scenarios for that hub)
	/// </summary>
	private void SetFleetStrength() {
		int fleetStrength = HubReinforcements.Instance.CalculateFleetValue(campaignData.PlayerFleet);
		// Ships on order count toward strength, so pending orders use up capacity.
		fleetStrength += HubReinforcements.Instance.CalculateOnOrderValue(campaignData.ReinforcementsOrdered);
 
		int fleetMax = HubReinforcements.Instance.CalculateReinforcementMaxPoints(campaignData);
		ordersInProgressUI.SetFleetStrength(fleetStrength, fleetMax);
	}

	private void SaveShipPositions() {
		// Copies positions back by index, relying on the two lists matching.
		for (int i=0; i < strikeGroupShips.Count; i++) {
			strikeGroup[i].startPosition = strikeGroupShips[i].transform.position;
		}
		Manager<GlobalData>.Instance.AutoSaveCampaign();
	}

	/// <summary>
	/// Tests each pair of ships once using their root renderer's bounds. Both ships of an
	/// intersecting pair get overlapMaterial, and overlaps[j] marks the later ship so its own pass
	/// does not restore it. The outer loop stops before the last ship, which is handled after it.
	/// With ships A, B, C where only B and C touch: A is restored, B and C are tinted, and
	/// overlaps[2] keeps C tinted.
	/// </summary>
	private bool CheckForOverlap() {
		anyCollision = false;
		bool[] overlaps = new bool[strikeGroup.Count];
		for (int i=0; i < strikeGroup.Count-1; i++) {
			bool overlap = overlaps[i];
			Bounds bs1 = strikeGroupShips[i].GetComponent<Renderer>().bounds;
			for (int j = i+1; j < strikeGroup.Count; j++) {
				Bounds bs2 = strikeGroupShips[j].GetComponent<Renderer>().bounds;
				if (bs1.Intersects(bs2)) {
					overlap = true;
					overlaps[j] = true;
					anyCollision = true;
					
					SetMaterial(strikeGroupShips[i], overlapMaterial);
					SetMaterial(strikeGroupShips[j], overlapMaterial);
				}
			}
			if (!overlap) {
				RestoreMaterials(strikeGroupShips[i]);
				if (strikeGroupShips[i] == selectedShip) {
					SetMaterial(strikeGroupShips[i], selectedMaterial);
				}
			}
		}
		if (!overlaps[strikeGroup.Count-1]) {
			int i = strikeGroupShips.Count-1;

			if (strikeGroupShips[i] == selectedShip) {
				SetMaterial(strikeGroupShips[i], selectedMaterial);
			} else {
				RestoreMaterials(strikeGroupShips[i]);
			}
		}
		return anyCollision;
	}

	/// <summary>
	/// Only the first material seen per renderer is stored, so repeated tinting never replaces the
	/// saved original.
	/// </summary>
	private void SetMaterial(GameObject ship, Material newMat) {
		Renderer[] renderers = ship.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers) {
			if (!storedMaterials.ContainsKey(renderer)) {
				storedMaterials.Add(renderer, renderer.material);
			}
			if (renderer.material != newMat) {
				renderer.material = newMat;
			}
		}
	}

	/// <summary>
	/// Renderers that were never tinted have no entry and are left alone.
	/// </summary>
	private void RestoreMaterials(GameObject ship) {
		Renderer[] renderers = ship.GetComponentsInChildren<Renderer>();

		foreach (Renderer renderer in renderers) {
			if (storedMaterials.ContainsKey(renderer)) {
				Material material = storedMaterials[renderer];
				if (renderer.material != material) {
					renderer.material = material;
				}
			}			
		}
	}
	
	/// <summary>
	/// Both lists are trimmed at the same index to stay aligned; the object is destroyed and a
	/// command point refunded.
	/// </summary>
	private void RemoveFromStrikeGroup(int idx) {
		strikeGroup.RemoveAt(idx);
		if (strikeGroupShips[idx] == selectedShip) {
			selectedShip = null;
			changePlanesObject.SetActive(false);
		}
		Destroy(strikeGroupShips[idx]);
		strikeGroupShips.RemoveAt(idx);
		
		commandPoints++;
	}

	/// <summary>
	/// Spawns the object for an entry whose id is in the fleet; an unknown id creates nothing and
	/// spends nothing. With checkForOverlap set and no overlap found by the last check, the new
	/// ship is nudged to a free spot.
	/// </summary>
	private void AddToStrikeGroup (StrikeGroupInfo s, bool checkForOverlap) {
		FleetShipInfo fsi = fleet.Where( x => x.shipId == s.shipId).FirstOrDefault();
		
		if (fsi == null) { return; }
		
		GameObject go = shipFactory.CreateLoadoutShip(fsi.shipType, s.startPosition);
		strikeGroupShips.Add(go);
		
		selectedShip = go;
		commandPoints--;
		
		if (checkForOverlap && !overlap) {
			FindStartPosition(selectedShip, s);
		}
	}

	/// <summary>
	/// Checks if a given ship ID is in the strike group.
	/// </summary>
	/// <returns><c>true</c>, if the ship is in the strike group, <c>false</c> otherwise.</returns>
	/// <param name="shipId">Ship identifier.</param>
	private bool IsInStrikeGroup (int shipId) {
		StrikeGroupInfo s = strikeGroup.Where( x => x.shipId == shipId).FirstOrDefault();
		return s != null;
	}

	/// <summary>
	/// Steps sideways by 5 units, trying +d and then -d each round, until a spot without overlap is
	/// found. It gives up after 100 rounds or once |d| reaches gridSize/2: with gridSize 50 it
	/// tries ±5, ±10 and so on to ±25. On success the entry's start position is updated; on failure
	/// the ship goes back to where it began.
	/// </summary>
	private void FindStartPosition (GameObject go, StrikeGroupInfo s) {
		Vector3 origPos = go.transform.position;
		Vector3 deltaPos = Vector3.zero;

		int tooMany = 0;
		do {
			deltaPos.x += 5;
			go.transform.position = origPos + deltaPos;
			overlap = CheckForOverlap();
			if (overlap) {
				deltaPos.x *= -1;
				go.transform.position = origPos + deltaPos;
				overlap = CheckForOverlap();
				if (overlap) {
					// Back to positive so the next round grows the offset.
					deltaPos.x *= -1;
				}
			}

			if (++tooMany == 100 || Mathf.Abs(deltaPos.x) >= gridSize/2f) break; // yay, let's not freeze

		} while (overlap);

		if (!overlap) {
			s.startPosition = go.transform.position;
		} else {
			go.transform.position = origPos;
		}
	}
	
	/// <summary>
	/// Rebuilds the rows from the fleet after destroying the old ones. The first fleet entry's
	/// button is disabled, and a row is marked selected when its id is in the strike group.
	/// </summary>
	private void PopulateShipList() {
		List<Transform> children = shipListGrid.GetChildList();
		foreach (Transform child in children) {
			Destroy(child.gameObject);
		}

		int i=0;
		foreach (FleetShipInfo s in fleet) {
			
			GameObject go = NGUITools.AddChild(shipListGrid.gameObject, shipListItemPrefab);
			
			SelectableShipWidget ssw = go.GetComponent<SelectableShipWidget>();
			ssw.ShipId = s.shipId;
			
			if (i == 0) { 
				UIButton b = go.GetComponent<UIButton>();
				b.isEnabled = false;
			}

			string shipName = nameGenerator.GetShipName(s.shipType, s.shipNicknameId, s.shipNameNumber);
			ssw.nameLabel.text = shipName;
			string captainName = nameGenerator.GetCaptainName(s.shipType, s.shipCaptainTextId);
			ssw.classLabel.text = generalStrings.GetString(shipFactory.GetDescriptionId(s.shipType));
			ssw.captainLabel.text =	captainName;

			bool selected = IsInStrikeGroup(s.shipId);
			ssw.Select = selected;
			i++;
		}
		
		shipListGrid.repositionNow = true;

		commandPointsLabel.text = generalStrings.GetStringFormatted(201, commandPoints);
	}

	private void RemoveReinforcement(int idx) {
		campaignData.ReinforcementsOrdered.RemoveAt(idx);
		// The grid is rebuilt because the row indexes after the removed order shift down by one.
		ordersInProgressUI.ConfigureGrid(campaignData, true);

		SetFleetStrength();
	}
	
	/// <summary>
	/// Removes the ship from the fleet itself, not just the strike group, then rebuilds the list
	/// and fleet strength.
	/// </summary>
	private void DismissShip(GameObject ship) {
		int idx = strikeGroupShips.IndexOf(ship);
		int shipId = strikeGroup[idx].shipId;

		fleet.RemoveAll(x => x.shipId == shipId);
		strikeGroup.RemoveAt(idx);
		strikeGroupShips.RemoveAt(idx);
		Destroy(ship);

		selectedShip = null;
		ChangeSelectedShipInfo(selectedShip);

		commandPoints++;
		PopulateShipList();
		SetFleetStrength();
	}
}
