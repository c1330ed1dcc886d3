/*
 * Drives the pre-battle screen where the player picks a mode and map, then places enemy and
 * friendly ships before launching a battle scene. Widget visibility follows ChangeState, and
 * OnProceed moves from enemy setup to strike-group setup and then to launch. Each placed ship is
 * kept twice, as a scene object and as a ShipStartingPosition record, in two parallel lists per
 * side whose indices must stay aligned. Every frame, Update handles mouse dragging, recolours ship
 * rings by validity, enables the proceed button and draws the start pad. Points are spent and
 * refunded as ships are added, removed or auto-filled. Launching writes the records into
 * GlobalData and loads the battle scene after a camera fade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using CalriVik.SerializableEntities;

public class SkirmishUI : MonoBehaviour {

	public SelectSkirmishTypeWidget selectSkirmishGameTypeWidget;
	public SelectSkirmishLocationWidget selectLocationWidget;
	public BattleTrainingWidget battleTrainingWidget;
	public MissionSimulatorWidget missionSimulatorWidget;
	public MiscButtonsWidget miscButtonsWidget;
	public ConfigureShipsCoalitionWidget configureCoalitionWidget;
	public ConfigureShipsNautilidWidget configureNautilidsWidget;

	/// <summary>
	/// Maps the player can choose; LocationIndex indexes this array and each entry supplies a
	/// scenario id and a player start location.
	/// </summary>
	public SkirmishLocation[] skirmishLocations;

	/// <summary>
	/// Radius of the player's circular start pad around playerFleetCentre, used both for drawing it
	/// and for every inside-pad and keep-out test.
	/// </summary>
	public int startingPadRadius;

	public UIScrollView nautilidShipSelectionScrollview;
	public UIGrid humanShipSelectionGrid;
	public UIGrid nautilidSelectionGrid;
	public Material shipHeightMaterial;
	public Material startPadMaterial;
	public GameObject shipSelectionPrefab;
	/// <summary>
	/// Point budget per fleet size; playerFleetSize and enemyFleetSize are used directly as
	/// indices, so they must lie within this array.
	/// </summary>
	public int[] points;
	public Grid grid;
	/// <summary>
	/// Placeable enemy types; each entry's minimumQty is the group size charged and spawned
	/// together, and a type missing from StaticData.ShipData makes the Single lookups throw.
	/// </summary>
	public SkirmishModel[] enemyTypes;
	public SkirmishModel[] friendTypes;
	public int[] hubsToLoad;
	/// <summary>
	/// Multiplier applied only to the enemy budget, e.g. points 200 with bonus 1.5 gives an enemy
	/// budget of 300.
	/// </summary>
	public float enemyBonus = 1.5f;
	public Color shipAvailableTextColor;
	public Color shipUnavailableTextColor;
	
	public GameObject cameraFader;

	bool showEnemies = true;
	bool showFriendlies = true;

	/// <summary>
	/// Current screen stage; ChangeState assigns it only after its switch, so the switch can still
	/// see the previous stage.
	/// </summary>
	SkirmishUIState state;

	/// <summary>
	/// Stays null when GlobalData has no completed-scenario list, because LoadCompletedMissionInfo
	/// then returns before creating it.
	/// </summary>
	List<HubScenarioInfo> hubScenarioInfo; //the completed missions (loaded from hubs)

	/// <summary>
	/// Fixed grid size written into SkirmishData at launch; it is separate from grid.Size, which
	/// comes from the loaded scenario.
	/// </summary>
	int skirmishGridSize = 100;
	int playerFleetSize;
	int enemyFleetSize;
	int playerPointsAvailable;
	int enemyPointsAvailable;
	int maxPlayerPointsAvailable;
	int maxEnemyPointsAvailable;
	float modelScale;

	/// <summary>
	/// Serialisable enemy records, index-aligned with positionedEnemies; every add, remove and
	/// position sync relies on that alignment.
	/// </summary>
	List<ShipStartingPosition> enemyStartingPosition;
	/// <summary>
	/// Scene objects for placed friendlies, index-aligned with friendlyStartingPosition.
	/// </summary>
	List<GameObject> positionedFriendlies = new List<GameObject>();
	List<GameObject> positionedEnemies = new List<GameObject>();

	List<ShipStartingPosition> friendlyStartingPosition;

	TextRepository generalStrings;
	TextRepository hubStrings;

	Rect[] enemyLabelRect;
	Rect[] friendLabelRect;

	/// <summary>
	/// Object under the mouse while IsDragging is true; it is cleared when the button is released.
	/// </summary>
	GameObject draggedEntity;

	/// <summary>
	/// Result of the latest drag validation; on release it decides whether the ship is kept at its
	/// new position or removed and refunded.
	/// </summary>
	bool validLocation;

	/// <summary>
	/// Remaining ship allowance in replay-campaign mode, where each friendly ship costs one point
	/// whatever its type.
	/// </summary>
	int commandPoints;
	int currentTeam;

	/// <summary>
	/// Centre of the start pad; it also serves as the point enemies turn to face and the centre for
	/// friendly auto-placement.
	/// </summary>
	Vector3 playerFleetCentre;

	/// <summary>
	/// Empty object placed at the pad centre so the orbit camera has a transform to target; it is
	/// created once and reused across map loads.
	/// </summary>
	GameObject fleetCentreLookat;

	Quaternion playerFleetStartRotation;

	public bool IsDragging {get;set;}

	public GameType GameType {get;set;}
	public int LocationIndex {get;set;}

	/// <summary>
	/// Unit that the up and down buttons move and that is shown with a yellow ring; set by dragging
	/// or by adding a ship.
	/// </summary>
	GameObject activeUnit;
	int activeUnitIdx;

	public List<HubScenarioInfo> CompletedMissions {
		get {return hubScenarioInfo;}
	}
	
	public string ReplayScenarioId {get;set;}
	
	List<GameObject> propsLoaded;
	
	void Awake(){
		// Text tables come from the shared repository manager; HubStrings is loaded from its data
		// file only when no earlier scene registered it, then registered for reuse.
		generalStrings =RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");

		hubStrings = RepositoryManager<TextRepository>.Instance.GetRepository("HubStrings");
		if(hubStrings == null){
			hubStrings = new TextRepository();
			hubStrings.LoadFromFile("data/hubstrings.txt");
			RepositoryManager<TextRepository>.Instance.RegisterRepository("HubStrings",hubStrings);
		}
		// LocationIndex of -1 means no map has been chosen yet, which keeps Update from drawing
		// the start pad in skirmish mode.
		GameType = GameType.Unknown;
		state = SkirmishUIState.SelectGameType;
		LocationIndex = -1;
	}

	// Use this for initialization
	IEnumerator Start () {

		// Selection widgets are built before anything else so CheckActiveWidgets can later find
		// them as children of the two grids.
		ConfigureHumanShipsGrid();
		ConfigureNautilidShipsGrid();
		
		grid.enabled = false;
		enemyStartingPosition = new List<ShipStartingPosition>();
		friendlyStartingPosition = new List<ShipStartingPosition>();
		
		// Label rectangles are sized to match the type arrays so the same index addresses both.
		enemyLabelRect = new Rect[enemyTypes.Length];
		friendLabelRect = new Rect[friendTypes.Length];
		
		yield return new WaitForEndOfFrame();
		
		// Completed missions are read only after the first frame has finished rendering; the
		// game-type widget is then shown.
		LoadCompletedMissionInfo();
		


		ChangeState (SkirmishUIState.SelectGameType);
	}
	


	// Update is called once per frame
	void Update () {
	
		// Pressing the button while idle tries to pick up a friendly first and falls back to an
		// enemy; the screen-space y flip is passed along, but StartDrag raycasts from
		// Input.mousePosition itself.
		if (!IsDragging) {
			if (Input.GetMouseButton (0)) {
				Vector3 mousePos = Input.mousePosition;
				mousePos.y = Screen.height - mousePos.y;

				bool startedDragging = StartDrag (mousePos, ref friendLabelRect, ref friendTypes, ref positionedFriendlies);
				if (!startedDragging) {
					StartDrag(mousePos, ref enemyLabelRect, ref enemyTypes, ref positionedEnemies);
				}
			}
		} else if (!Input.GetMouseButton(0)){
			//check to see if we are dropping on the layout first, otherwise its removing it from play
			if(validLocation){
				UpdateEntityStartPosition(draggedEntity);
			}else{
				if(draggedEntity != null){
					bool existed =RemoveFriendly(draggedEntity);
					if(!existed){
						RemoveEnemy(draggedEntity);
					}
				}
			}
			draggedEntity = null;
			IsDragging = false;
		}else{		
			//if we're still dragging
			if(draggedEntity != null){
				// While held, the ship follows the cursor on a horizontal plane at its current
				// height, so dragging never changes altitude.
				draggedEntity.transform.position = DetermineMouseLocation(draggedEntity.transform.position.y);
				validLocation = CheckLocationValid(draggedEntity);
				HighlightRing hr = draggedEntity.GetComponent<HighlightRing>();
				if(hr != null){
					hr.Color = validLocation ? Color.green : Color.red;
				}
			}
		}
		if(!IsDragging){
			// Enemy validation runs before the friendly one on purpose: in skirmish mode
			// CheckFriendlyPositionsOK ANDs with the AllowProceed value the enemy check just set
			// this frame.
			if(this.GameType == GameType.Skirmish){
				CheckEnemyPositionsOK();
				if(state == SkirmishUIState.ConfigStrikeGroup){
					CheckFriendlyPositionsOK();
				}
			}else if(this.GameType == GameType.ReplayCampaign){
				CheckFriendlyPositionsOK();
			}
		}
		
		// The start pad is redrawn each frame once a skirmish map is chosen, and always in
		// replay-campaign mode.
		if((this.GameType == GameType.Skirmish && LocationIndex >=0 ) || this.GameType == GameType.ReplayCampaign){
			DrawStartPad();
		}
	}
	
	
	
	public void ChangeState(SkirmishUIState newState){
		
		// All seven widgets are hidden first so exactly one stage's widget is left showing after
		// the switch.
		selectSkirmishGameTypeWidget.Hide();
		battleTrainingWidget.Hide();
		selectLocationWidget.Hide();
		missionSimulatorWidget.Hide();
		miscButtonsWidget.Hide();
		configureCoalitionWidget.Hide();
		configureNautilidsWidget.Hide();
		switch(newState){
		case SkirmishUIState.SelectGameType:
			selectSkirmishGameTypeWidget.Show(this);
			break;
		case SkirmishUIState.SelectBattle:
			missionSimulatorWidget.Show(this);
			break;
		case SkirmishUIState.SelectTerrain:
			selectLocationWidget.Show(this);
			break;
		case SkirmishUIState.ConfigEnemy:
			configureNautilidsWidget.Show(this);
			nautilidShipSelectionScrollview.ResetPosition();
			SetInitialEnemyPoints();
			miscButtonsWidget.Show();
			break;
		case SkirmishUIState.ConfigStrikeGroup:
			// Coming from enemy setup keeps the current camera; entering strike-group setup from
			// any other stage resets the orbit camera and flags the widget differently.
			if(state != SkirmishUIState.ConfigEnemy){
				OrbitCamera cam = GameObject.FindObjectOfType<OrbitCamera>();
				cam.Initialise(new Vector3(0,100,0), 135, 20);
				configureCoalitionWidget.Show(this,false);
			}else{
				configureCoalitionWidget.Show(this,true);
			}
			SetInitialFriendlyPoints();
			miscButtonsWidget.Show();
			LookAtStartpad();
			break;
		case SkirmishUIState.QuickBattle:
			// Quick battle shows no widget and runs the whole setup-and-launch sequence as a
			// coroutine.
			StartCoroutine(_QuickBattle());
			break;
		}
		state = newState;
	}
	
	/// <summary>
	/// Loads a scenario's grid size and props, replacing any props from a previously loaded map,
	/// and then positions the start pad.
	/// </summary>
	public void LoadLocation(string id, bool useScenarioStartPosition){
		
		ScenarioLoader loader = new ScenarioLoader();
		ScenarioData scenario = loader.Load(id);
		PropSaveData[] props = loader.LoadProps(id);
		
		grid.Size = scenario.gridSize;
		
		// Props from an earlier call are destroyed so that switching maps does not stack scenery.
		if(propsLoaded == null){
			propsLoaded = new List<GameObject>();
		}else{
			foreach(GameObject g in propsLoaded){
				GameObject.Destroy(g);
			}
			propsLoaded.Clear();
		}
		
		foreach(PropSaveData p in props){
			GameObject g = PropsFactory.Instance.CreateProp(p.name, p.position, p.rotation, p.localScale);
			propsLoaded.Add(g);
		}
		// A scenario start uses its stored position and yaw; otherwise the chosen location's start
		// is used and the fleet faces the grid centre, e.g. grid.Size 100 gives a look-at point of
		// (50, 0, -50) because the arena runs along negative z.
		if(useScenarioStartPosition){
			playerFleetCentre = scenario.playerFleetStartingPosition;
			playerFleetStartRotation = Quaternion.Euler(0,scenario.playerFleetStartingAngle,0);
		}else{
			playerFleetCentre = skirmishLocations[LocationIndex].startLocation;
			Vector3 lookAtVector = new Vector3(grid.Size/2, 0, -grid.Size/2);
			playerFleetStartRotation = Quaternion.LookRotation(lookAtVector - playerFleetCentre);
		}
		// The look-at object is made once and only moved afterwards, so the camera target set in
		// LookAtStartpad follows later map changes.
		if(fleetCentreLookat == null){
			fleetCentreLookat = new GameObject();
		}
		fleetCentreLookat.transform.position = playerFleetCentre;
		

	}
	
	
	
	public void ReturnToMenu(){
		Application.LoadLevel("main_menu");
	}
	

	
		
	/// <summary>
	/// Both sides share one size value, which later selects their entries in points.
	/// </summary>
	public void SetEnemyFleetSize(int size){
		enemyFleetSize = size;
		playerFleetSize = size;
	}
	
	
	/// <summary>
	/// Only toggles objects already placed; AddEnemy and the auto-select methods apply showEnemies
	/// to new ships themselves.
	/// </summary>
	public void ChangeEnemyVisibility(bool show){
		showEnemies = show;
			foreach(GameObject g in positionedEnemies){
				g.SetActive(showEnemies);
			}
	}
	
	public void ChangeFriendlyVisibility(bool show){
		showFriendlies = show;
			foreach(GameObject g in positionedFriendlies){
				g.SetActive(showFriendlies);
			}
	}
	
	void UpdateScrollbar(){
		nautilidShipSelectionScrollview.ResetPosition();
	}
	
	public void OnBackToSelectGameType(){
		
	}

	
	/// <summary>
	/// Raises the active unit by 10 units within the 0 to 100 height band, e.g. a height of 95
	/// becomes 100, then syncs its record.
	/// </summary>
	public void OnClickUp(){
		if(activeUnit != null){
			Vector3 unitPos = activeUnit.transform.position;
			unitPos.y = Mathf.Clamp(unitPos.y + 10, 0, 100);
			activeUnit.transform.position = unitPos;
			UpdateEntityStartPosition(activeUnit);
			AudioManager.Instance.Play(AudioEffectType.BattleCommand);
		}
	}
	
	
	public void OnClickDown(){
		if(activeUnit != null){
			Vector3 unitPos = activeUnit.transform.position;
			unitPos.y = Mathf.Clamp(unitPos.y - 10, 0, 100);
			activeUnit.transform.position = unitPos;
			UpdateEntityStartPosition(activeUnit);
			AudioManager.Instance.Play(AudioEffectType.BattleCommand);
		}
	}

	/// <summary>
	/// Randomly spends the whole enemy budget on groups of enemy ships, grouping many of them into
	/// clusters, then spreads them apart.
	/// </summary>
	public void AutoSelectEnemies(){
		//determine minimun point set to select
		int minimumPoints = int.MaxValue;
		foreach(SkirmishModel model in enemyTypes){
			int value = StaticData.Instance.ShipData.Single(x=>x.shipType == model.shipType).value;
			minimumPoints = Mathf.Min(minimumPoints, value * model.minimumQty);
		}
		
		enemyPointsAvailable = maxEnemyPointsAvailable;		
		
		// Any earlier layout is discarded along with its records, keeping the two lists aligned.
		if(this.positionedEnemies.Count > 0){
			foreach(GameObject g in this.positionedEnemies){
				Destroy(g);
			}
			this.positionedEnemies.Clear();
			this.enemyStartingPosition.Clear();
		}
		
		
		Vector3 lastLocation = Vector3.zero;
		float lastRadius = 0;
		int enemyCounter = 0;
		int counter = 0;
		
		// Example: a budget of 80 with a 40-point group places one group, leaving 40, and the loop
		// ends because 40 is not greater than 40.
		while(enemyPointsAvailable > minimumPoints){
			bool nearLocation = false;
			// A zero lastLocation means no group has been placed yet; after that, while the
			// current cluster holds fewer than 8 ships, there is a 70% chance of placing near the
			// last group.
			if(lastLocation != Vector3.zero && enemyCounter <8){
				nearLocation = UnityEngine.Random.Range(0,10)<7;
			}
			
			int idx = UnityEngine.Random.Range(0,enemyTypes.Length);

			SkirmishModel model = enemyTypes[idx];

			ShipStaticInfo data =  StaticData.Instance.ShipData.Where(x=>x.shipType == enemyTypes[idx].shipType).Single();


			//we will always add the minium number of ships to start with otherwise the value checks are pointless
			if(model.minimumQty * data.value < enemyPointsAvailable){
				enemyPointsAvailable -= (data.value * model.minimumQty);
				
				ShipStartingPosition position = new ShipStartingPosition();
				// counter advances on every attempt, not only on successful placements, so the ids
				// given to enemy records are not consecutive.
				position.enemyId = counter;
				position.enemyTypeId = data.shipType;
				if(nearLocation){
					position.position = ChooseNearbyLocation(lastLocation, lastRadius, 50);
				}else{
					// A fresh random spot stays at least 10 units inside the arena on x and on
					// negative z, and it starts a new cluster count.
					position.position = new Vector3(UnityEngine.Random.Range(10,grid.Size -10),20,-UnityEngine.Random.Range(10,grid.Size-10));
					enemyCounter = 0;
				}
				enemyCounter += model.minimumQty;
				position.minToSpawn = model.minimumQty;
				position.maxToSpawn = model.minimumQty;
				enemyStartingPosition.Add(position);
				GameObject enemy = (GameObject) Instantiate(model.model, position.position, Quaternion.identity);
				HighlightRing hr = enemy.AddComponent<HighlightRing>();
				MeshFilter meshFilter = enemy.GetComponent<MeshFilter>();
				Bounds bounds = meshFilter.mesh.bounds;
				hr.Radius = ShipFactory.Instance.GetShipSpacing(model.shipType);
				
				hr.ShowHighlight(Color.green);
				ShipHeightVisualiser shv = enemy.AddComponent<ShipHeightVisualiser>();
				shv.lineMaterial = shipHeightMaterial;
				shv.showOnAwake = true;
				shv.clipToBattleArenaHeight = false;
				positionedEnemies.Add(enemy);
				
				lastLocation = position.position;
				lastRadius = hr.Radius;
				enemy.SetActive(showEnemies);
			}
			
			// Attempts, successful or not, are capped so that repeated rolls of unaffordable types
			// cannot loop forever.
			if(counter++ >2000){ //prevent infinite loop here
				Debug.LogError("Aborting autoselect enemy, counter overrun");
				break;
			}
		}
		
		//now seperate ships
		SeperateEnemyOverlaps();
		
		// With enemies hidden, the layout is accepted at once and the screen moves on to
		// strike-group setup.
		if(!showEnemies){
			OnProceed();
		}else{
			configureNautilidsWidget.UpdatePoints(this.enemyPointsAvailable, this.maxEnemyPointsAvailable);
			CheckActiveWidgets(this.nautilidSelectionGrid, ref enemyTypes, enemyPointsAvailable);
		}
	}
	
	
	/// <summary>
	/// Randomly spends the friendly budget on ships scattered inside the start pad, then resolves
	/// overlaps and pad containment.
	/// </summary>
	public void AutoSelectFriendlies(){
		//determine minimun point set to select
		int minimumPoints = int.MaxValue;
		foreach(SkirmishModel model in friendTypes){

			int value = StaticData.Instance.ShipData.Single(x=>x.shipType == model.shipType).value;
			minimumPoints = Mathf.Min(minimumPoints, value * model.minimumQty);
		}

		
		playerPointsAvailable = maxPlayerPointsAvailable;
		
		//clear previous list, just in case
		if(this.positionedFriendlies.Count > 0){
			foreach(GameObject g in this.positionedFriendlies){
				Destroy(g);
			}
			this.positionedFriendlies.Clear();
			this.friendlyStartingPosition.Clear();
		}

		
		//now add entities until we've used up all the points
		int counter = 0;
		// Up to 151 attempts; a type is bought only when its group cost is strictly below the
		// remaining budget.
		while(playerPointsAvailable > minimumPoints){
			int idx = UnityEngine.Random.Range(0,friendTypes.Length);
			SkirmishModel model = friendTypes[idx];

			ShipStaticInfo data =  StaticData.Instance.ShipData.Where(x=>x.shipType == friendTypes[idx].shipType).Single();

			//for now add only 1 of each boat
			if(model.minimumQty * data.value < playerPointsAvailable ){
				playerPointsAvailable -= (data.value * model.minimumQty);
				
				ShipStartingPosition position = new ShipStartingPosition();
				position.enemyId = counter;
				position.enemyTypeId = data.shipType;
				// onUnitSphere's x and y parts have length at most one, so each ship starts within
				// 80% of the pad radius, at height 20.
				Vector2 startLoc = UnityEngine.Random.onUnitSphere * (startingPadRadius * 0.8f);
				position.position = new Vector3(playerFleetCentre.x + startLoc.x, 20, playerFleetCentre.z + startLoc.y);
				// Each record spawns a single ship, even though the points charged above cover
				// minimumQty ships.
				position.minToSpawn = 1;
				position.maxToSpawn = 1;
				friendlyStartingPosition.Add(position);
				GameObject friendly = (GameObject) Instantiate(model.model, position.position, playerFleetStartRotation);
				
				HighlightRing hr = friendly.AddComponent<HighlightRing>();
				hr.Radius = ShipFactory.Instance.GetShipSpacing(model.shipType);
				hr.ShowHighlight(Color.green);
				ShipHeightVisualiser shv = friendly.AddComponent<ShipHeightVisualiser>();
				shv.lineMaterial = shipHeightMaterial;
				shv.showOnAwake = true;
				shv.clipToBattleArenaHeight = false;
				positionedFriendlies.Add(friendly);
				friendly.SetActive(showFriendlies);
			}
			if(counter++ >150){
				break;
			}
		}
		
		SeperateFriendlyOverlaps();
		
		if(!showFriendlies){
			OnProceed();
		}else{
			configureCoalitionWidget.UpdatePoints(this.playerPointsAvailable, this.maxPlayerPointsAvailable);
			CheckActiveWidgets(this.humanShipSelectionGrid, ref friendTypes, playerPointsAvailable);
		}
	}
	
	/// <summary>
	/// Advances the flow from enemy setup to strike-group setup, and from strike-group setup to
	/// launching the battle that fits the game type; in any other stage it only plays the sound.
	/// </summary>
	public void OnProceed(){
		AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		if(state == SkirmishUIState.ConfigEnemy){
			ChangeState(SkirmishUIState.ConfigStrikeGroup);
		}else if(state == SkirmishUIState.ConfigStrikeGroup){
			if(this.GameType == GameType.Skirmish){
				StartSkirmishBattle();
			}else if(this.GameType == GameType.ReplayCampaign){
				StartReplayCampaignMission();
			}
		}
	}
	
	/// <summary>
	/// Places a new ship of the given type under the cursor at height 20; a zero vector from
	/// DetermineMouseLocation counts as no hit.
	/// </summary>
	public void AddShip(ShipType shipType){
		Vector3 location = DetermineMouseLocation(20);
		validLocation = location != Vector3.zero;
		if(validLocation){
			//if the ship is in the friendly faction add it to the location of the start pad
			SkirmishModel model = this.friendTypes.Where(x=>x.shipType == shipType).FirstOrDefault();
			if(model != null){
				if(InsideStartingPad(location,1)){
					AddFriendly(shipType, location);
				}
			}else{
				model = this.enemyTypes.Where(x=>x.shipType == shipType).FirstOrDefault();
				if(model != null){
					AddEnemy(shipType, location);
				}
			}
		}
	}
	
	
	
	//private methods
	void SeperateEnemyOverlaps(){
		
		int counter = 0;
		
		bool overlaps = CheckEnemyPositionsOK();
		
		while(overlaps){
			overlaps = false;
	
			//check for overlaps
			GameObject overlap1;
			GameObject overlap2;
			
			// Both ships move half their separation vector outward, which doubles their distance,
			// e.g. ships at x 0 and 4 move to -2 and 6.
			if(FindOverlap(positionedEnemies, out overlap1, out overlap2)){
				Vector3 dir = (overlap2.transform.position - overlap1.transform.position);
				overlap1.transform.position -= dir/2.0f;
				overlap2.transform.position += dir/2.0f;
				overlaps = true;
			}else{
				//enfore the ships to not overlap with the start pad
				overlaps = false;
				for(int i=0; i<positionedEnemies.Count; i++){
					// The 1.25 margin gives a buffer beyond the 1.0 radius that
					// CheckEnemyPositionsOK tests, and each offending ship is pushed a full pad
					// radius horizontally away from the centre.
					if(InsideStartingPad(positionedEnemies[i].transform.position, 1.25f)){
						Vector3 dir = (this.playerFleetCentre - positionedEnemies[i].transform.position).normalized;
						dir.y = 0;
						positionedEnemies[i].transform.position -= (dir * this.startingPadRadius);
						overlaps = true;
					}
				}
			}
			if(!overlaps){
				// A clean pass is confirmed with the full check, which also recolours rings and
				// updates the proceed button.
				overlaps = CheckEnemyPositionsOK();
			}

			if(++counter == 20000){
				Debug.LogError("Aborting seperation of ENEMIES, counter overrun");
				overlaps = false;
			}
		}
		//update serialisable ship starting positions
		for(int i=0; i<positionedEnemies.Count; i++){
			enemyStartingPosition[i].position = positionedEnemies[i].transform.position;
		}
		
	}
	
	/// <summary>
	/// Pulls friendlies that lie outside the pad back onto 95% of its radius at their own height,
	/// and only when all are inside resolves one overlapping pair per pass.
	/// </summary>
	void SeperateFriendlyOverlaps(){
		
		int counter = 0;
		
		bool overlaps = CheckFriendlyPositionsOK();
		
		while(overlaps){
			overlaps = false;
			for(int i=0; i<positionedFriendlies.Count; i++){
				if(!InsideStartingPad(positionedFriendlies[i].transform.position,1)){
					//enforce values to be inside the circle
					Vector3 copy = this.playerFleetCentre;
					copy.y = positionedFriendlies[i].transform.position.y;
					
					Vector3 dir = (copy - positionedFriendlies[i].transform.position).normalized;
					dir.y = 0;
					Vector3 newPos = playerFleetCentre + (dir * this.startingPadRadius * 0.95f);
					newPos.y = positionedFriendlies[i].transform.position.y;
					positionedFriendlies[i].transform.position = newPos;
					overlaps = true;
				}
			}
			//check for overlaps
			GameObject overlap1;
			GameObject overlap2;
			// Overlaps are handled only on a pass where no ship had to be pulled in, so a
			// separation that pushes a ship out is corrected on the next pass.
			if(!overlaps){
				if(FindOverlap(positionedFriendlies, out overlap1, out overlap2)){
					Vector3 dir = (overlap2.transform.position - overlap1.transform.position);
				
					overlap1.transform.position -= dir/2.0f;
					overlap2.transform.position += dir/2.0f;
					overlaps = true;
				}
			}
			if(!overlaps){
				overlaps = CheckFriendlyPositionsOK();
			}
			
			if(++counter == 20000){
				Debug.LogError("Aborting seperation of FRIENDLIES, counter overrun");
				overlaps = false;
			}
		}
		//update serialisable ship starting positions
		for(int i=0; i<positionedFriendlies.Count; i++){
			friendlyStartingPosition[i].position = positionedFriendlies[i].transform.position;
		}
		
	}
	
	/// <summary>
	/// Finds the overlap.
	/// </summary>
	/// <returns><c>true</c>, if there is an overlap, <c>false</c> otherwise.</returns>
	/// <param name="entities">Entities.</param>
	bool FindOverlap(List<GameObject> entities, out GameObject overlap1,out GameObject overlap2){
		overlap1 = null;
		overlap2 = null;
		for(int i=0; i<entities.Count-1; i++){
			HighlightRing hr = entities[i].GetComponent<HighlightRing>();
			float r1 = hr.Radius;
			for(int j=i+1; j<entities.Count; j++){
				float distance = Vector3.Distance(entities[i].transform.position, entities[j].transform.position);
				HighlightRing hr2 = entities[j].GetComponent<HighlightRing>();
				float r2 = hr2.Radius;
				if(distance < (r1 + r2)){
					overlap1 = entities[i];
					overlap2 = entities[j];
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns a point whose offset from location lies between minRange and maxRange on each
	/// horizontal axis, e.g. min 10 and max 50 with an unscaled roll of (0.5, -0.2) gives an offset
	/// of (30, -18).
	/// </summary>
	Vector3 ChooseNearbyLocation(Vector3 location, float minRange, float maxRange){
		Vector3 result = location;
		bool goodPos = false;
		int counter = 0;
		while(!goodPos){
			Vector2 rand = UnityEngine.Random.insideUnitCircle;
			rand *= (maxRange - minRange);
			rand.x = rand.x<0?rand.x-=minRange:rand.x+=minRange;
			rand.y = rand.y<0?rand.y-=minRange:rand.y+=minRange;
			result = location;
			result.x += rand.x;
			result.z += rand.y;
			// The point must fall 10 units inside the arena, with z negated because the arena
			// extends along negative z; after 101 failed tries the last roll is returned anyway.
			Rect boundary = new Rect(10,10,grid.Size-20,grid.Size-20);
			goodPos =boundary.Contains(new Vector2(result.x, -result.z));
			counter ++;
			if(counter >100){
				goodPos = true;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Adds one selection widget per friendly type to the human grid and asks the grid to lay them
	/// out again.
	/// </summary>
	void ConfigureHumanShipsGrid(){
		foreach(SkirmishModel model in this.friendTypes){
			GameObject child = NGUITools.AddChild(humanShipSelectionGrid.gameObject, shipSelectionPrefab);
			ShipSelectionWidget widget = child.GetComponent<ShipSelectionWidget>(); 
			widget.ShipType = model.shipType;
		}
		humanShipSelectionGrid.repositionNow = true;
	}
	
	void ConfigureNautilidShipsGrid(){
		nautilidShipSelectionScrollview.ResetPosition();
		foreach(SkirmishModel model in this.enemyTypes){
			GameObject child = NGUITools.AddChild(nautilidSelectionGrid.gameObject, shipSelectionPrefab);
			ShipSelectionWidget widget = child.GetComponent<ShipSelectionWidget>(); 
			widget.ShipType = model.shipType;
		}
		nautilidSelectionGrid.repositionNow = true;
	}
	
	/// <summary>
	/// Starts the dragging of a selction
	/// </summary>
	/// <returns><c>true</c>, if drag was started, <c>false</c> otherwise.</returns>
	/// <param name="mousePos">Mouse position.</param>
	/// <param name="dragStartBoxes"></param>
	/// <param name="positionedObjects"></param>
	bool StartDrag(Vector3 mousePos, ref Rect[] dragStartBoxes, ref SkirmishModel[] models, ref List<GameObject> positionedObjects){
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit)){
			Debug.Log("hit " + hit.collider.gameObject);
			int idx = positionedObjects.IndexOf(hit.collider.gameObject);
			Debug.Log("dragged entity is " + idx);
			if(idx != -1){
				draggedEntity = hit.collider.gameObject;
				activeUnit = draggedEntity;
				this.activeUnitIdx = idx;
				HighlightRing hr = activeUnit.GetComponent<HighlightRing>();
				if(hr != null){
					hr.Color = Color.yellow;
				}
				IsDragging = true;
				return true;
			}
		}
		return false;
	}

	void SetInitialEnemyPoints(){
		// The bonus result is truncated to an int, e.g. 201 × 1.5 = 301.5 becomes 301.
		maxEnemyPointsAvailable = (int)(points[enemyFleetSize] * enemyBonus);
		enemyPointsAvailable = maxEnemyPointsAvailable;
		configureNautilidsWidget.UpdatePoints(enemyPointsAvailable, maxEnemyPointsAvailable);
	}
	void SetInitialFriendlyPoints(){
		// Replay missions use a per-hub ship allowance, with hub numbers starting at 1 and the
		// table at 0; skirmish uses the points table for the fleet size, with no bonus.
		if(this.GameType == GameType.ReplayCampaign){
			HubScenarioManagement scenarioManagement = new HubScenarioManagement();
			int hubNumber = scenarioManagement.GetHubFromScenarioId(this.ReplayScenarioId);
			this.commandPoints = StaticData.Instance.CommandPointsByHub[hubNumber - 1];
			this.configureCoalitionWidget.UpdateCommandPoints(commandPoints);
		}else{
			maxPlayerPointsAvailable = points[playerFleetSize];
			playerPointsAvailable = maxPlayerPointsAvailable;
			configureCoalitionWidget.UpdatePoints(this.playerPointsAvailable, this.maxPlayerPointsAvailable);
		}
	}
	
	
	/// <summary>
	/// Updates the position of the starting unit
	/// </summary>
	/// <param name="go">Go.</param>
	void UpdateEntityStartPosition(GameObject go){
		int idx = positionedFriendlies.IndexOf(go);
		if(idx != -1){
			friendlyStartingPosition[idx].position = go.transform.position;
		}else{
			idx = positionedEnemies.IndexOf(go);
			if(idx != -1){
				enemyStartingPosition[idx].position = go.transform.position;
			}
		}
	}
	
	void AddFriendly(ShipType type, Vector3 position){
		Debug.Log("Add friendly : " + type);
		SkirmishModel model;
		model = friendTypes.Where(x=>x.shipType == type).First();
		ShipStartingPosition friendlyPosition = new ShipStartingPosition();
		friendlyPosition.enemyTypeId = type;
		friendlyPosition.position = position;
		// A friendly record spawns minimumQty ships, unlike the single ship per record used by
		// auto-select.
		friendlyPosition.minToSpawn = friendlyPosition.maxToSpawn = model.minimumQty;
		friendlyStartingPosition.Add(friendlyPosition);
		GameObject friendly = (GameObject) Instantiate(model.model, position, playerFleetStartRotation);
		
		HighlightRing hr = friendly.AddComponent<HighlightRing>();
		hr.Radius = ShipFactory.Instance.GetShipSpacing(type);
		hr.ShowHighlight(Color.yellow);
		ShipHeightVisualiser shv = friendly.AddComponent<ShipHeightVisualiser>();
		shv.lineMaterial = shipHeightMaterial;
		shv.showOnAwake = true;
		shv.clipToBattleArenaHeight = false;
		positionedFriendlies.Add(friendly);
		
		activeUnitIdx = friendlyStartingPosition.Count -1;
		activeUnit = friendly;
		
		
		// Skirmish charges the group's point cost and refreshes which types are still affordable;
		// replay mode uses one command point per ship instead.
		if(this.GameType == GameType.Skirmish){

			ShipStaticInfo data = StaticData.Instance.ShipData.Where(x=>x.shipType == type).First();

			playerPointsAvailable -= (data.value * model.minimumQty);
			configureCoalitionWidget.UpdatePoints(playerPointsAvailable, maxPlayerPointsAvailable);
			CheckActiveWidgets(this.humanShipSelectionGrid, ref friendTypes,playerPointsAvailable);
		}else{
			commandPoints --;
			UpdateCommandPointsLabel();
		}
		
		
		
	}
	
	/// <summary>
	/// Returns false without side effects when the object is not a friendly, which lets Update try
	/// RemoveEnemy next; otherwise it drops both list entries at the same index and refunds.
	/// </summary>
	bool RemoveFriendly(GameObject entity){
		int idx = positionedFriendlies.IndexOf(entity);
		if(idx == -1) //no need to remove it from a different list, we did't find the ship
			return false;

		ShipType shipType = friendlyStartingPosition[idx].enemyTypeId;
		int qty = friendTypes.Where(x=>x.shipType == shipType).First().minimumQty;
		friendlyStartingPosition.RemoveAt(idx);
		
		
		Destroy(positionedFriendlies[idx]);
		positionedFriendlies.RemoveAt(idx);


		ShipStaticInfo shipData = StaticData.Instance.ShipData.Where(x=>x.shipType == shipType).First();
		
		// The refund mirrors the charge made in AddFriendly: value × minimumQty points in
		// skirmish, or one command point in replay mode.
		if(this.GameType == GameType.Skirmish){
			playerPointsAvailable += shipData.value * qty;
			
			if(currentTeam == 0){
				configureCoalitionWidget.UpdatePoints(playerPointsAvailable, maxPlayerPointsAvailable);
				CheckActiveWidgets(this.humanShipSelectionGrid, ref friendTypes,playerPointsAvailable);
			}
		}else{
			commandPoints ++;
			UpdateCommandPointsLabel();
		}
		
		return true;
	}
	
	void AddEnemy(ShipType type, Vector3 position){
		SkirmishModel model = enemyTypes.Where(x=>x.shipType == type).First();
		ShipStartingPosition shipPosition = new ShipStartingPosition();
		shipPosition.enemyTypeId = type;
		shipPosition.position = position;
		shipPosition.minToSpawn = shipPosition.maxToSpawn = model.minimumQty;
		this.enemyStartingPosition.Add(shipPosition);

		ShipStaticInfo data = StaticData.Instance.ShipData.Where(x=>x.shipType == type).First();

		enemyPointsAvailable -= (data.value * model.minimumQty);
		
		GameObject enemy = (GameObject) Instantiate(model.model, shipPosition.position, Quaternion.identity);
		HighlightRing hr = enemy.AddComponent<HighlightRing>();
		hr.Radius = ShipFactory.Instance.GetShipSpacing(type);
		hr.ShowHighlight(Color.yellow);
		ShipHeightVisualiser shv = enemy.AddComponent<ShipHeightVisualiser>();
		shv.lineMaterial = shipHeightMaterial;
		shv.showOnAwake = true;
		shv.clipToBattleArenaHeight = false;
		positionedEnemies.Add(enemy);
		
		activeUnitIdx = enemyStartingPosition.Count -1;
		activeUnit = enemy;
		
		enemy.SetActive(showEnemies);
		configureNautilidsWidget.UpdatePoints(enemyPointsAvailable, maxEnemyPointsAvailable);
		CheckActiveWidgets(this.nautilidSelectionGrid, ref enemyTypes, enemyPointsAvailable);
	}
	
	/// <summary>
	/// Removes an enemy and refunds value × minimumQty; if it was the active unit, the up and down
	/// buttons lose their target.
	/// </summary>
	bool RemoveEnemy(GameObject entity){
		int idx = positionedEnemies.IndexOf(entity);
		
		if(idx == -1) //no need to remove it, we did't find the ship
			return false;

		ShipType type = enemyStartingPosition[idx].enemyTypeId;
		int qty = enemyTypes.Where(x=>x.shipType == type).First().minimumQty;

		enemyStartingPosition.RemoveAt(idx);
		Destroy(positionedEnemies[idx]);
		positionedEnemies.RemoveAt(idx);


		ShipStaticInfo data = StaticData.Instance.ShipData.Where(x=>x.shipType == type).First();

		enemyPointsAvailable += (data.value * qty);
		
		if(activeUnit == entity){
			activeUnit = null;
			activeUnitIdx = -1;
		}
		
		configureNautilidsWidget.UpdatePoints(enemyPointsAvailable, maxEnemyPointsAvailable);
		CheckActiveWidgets(this.nautilidSelectionGrid, ref enemyTypes, enemyPointsAvailable);
		return true;
	}
	
	void UpdateCommandPointsLabel(){
		configureCoalitionWidget.UpdateCommandPoints(commandPoints);
		// A budget of 10000 enables every type cheaper than that while command points remain, and
		// 0 disables them all once none are left.
		int v = commandPoints>0?10000:0;
		CheckActiveWidgets(this.humanShipSelectionGrid, ref friendTypes, v);
	}
	
	/// <summary>
	/// Gets the mouse position on the terrain
	/// </summary>
	/// <returns>The location.</returns>
	Vector3 DetermineMouseLocation(float y){

		Plane p = new Plane(Vector3.up, new Vector3(0, y,0));
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		float rayDistance = 0;
		if(p.Raycast(ray, out rayDistance)){
			return ray.GetPoint(rayDistance);
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// Returns true when there is a problem, meaning an overlapping pair or an enemy within the pad
	/// radius; it also recolours rings, turns ships to face the pad and sets AllowProceed.
	/// </summary>
	bool CheckEnemyPositionsOK(){
		bool goodPosition = true;

		//check starting points not overlapping
		bool[] overlaps = new bool[positionedEnemies.Count];
		if(positionedEnemies.Count>1){
			for(int i=0; i<positionedEnemies.Count-1; i++){
				HighlightRing hr = positionedEnemies[i].GetComponent<HighlightRing>();
				float r1 = hr.Radius;
				for(int j=i+1; j<positionedEnemies.Count; j++){
					float distance = Vector3.Distance(positionedEnemies[i].transform.position, positionedEnemies[j].transform.position);
					HighlightRing hr2 = positionedEnemies[j].GetComponent<HighlightRing>();
					float r2 = hr2.Radius;
					if(distance < (r1 + r2)){
						goodPosition = false;
						overlaps[i] = true;
						overlaps[j] = true;
					}
				}
			}
		}
		//also check overlap with spawning circle for player
		for(int i=0; i<positionedEnemies.Count; i++){
			// This uses 3D distance, so an enemy well above or below the pad centre can pass even
			// when it sits over the pad.
			if(Vector3.Distance(this.playerFleetCentre, positionedEnemies[i].transform.position) < startingPadRadius){
				overlaps[i] = true;
				goodPosition = false;
			}
		}
		//update centre for rotation if player spawn is not centred
		Vector3 playerFleetCentre = this.playerFleetCentre;

		//display colour depending on entity state, and fix rotation
		for(int i=0; i<positionedEnemies.Count; i++){
			HighlightRing hr = positionedEnemies[i].GetComponent<HighlightRing>();
			hr.Color = overlaps[i]?Color.red:(positionedEnemies[i] == this.activeUnit?Color.yellow:Color.green);
			playerFleetCentre.y = positionedEnemies[i].transform.position.y;
			positionedEnemies[i].transform.rotation = Quaternion.LookRotation(playerFleetCentre - positionedEnemies[i].transform.position);
		}
		
		// Proceeding needs at least one enemy as well as no problems.
		miscButtonsWidget.AllowProceed =  goodPosition && positionedEnemies.Count > 0;
		
		return !goodPosition;
	}
	
	/// <summary>
	/// Returns true when any friendly pair overlaps; pad containment is enforced by the drag checks
	/// and by SeperateFriendlyOverlaps, not here.
	/// </summary>
	bool CheckFriendlyPositionsOK(){
		bool goodPosition = true;
		
		//check starting points not overlapping
		if(positionedFriendlies.Count >1){
		
			bool[] overlaps = new bool[positionedFriendlies.Count];
			for(int i=0; i<positionedFriendlies.Count-1; i++){
				HighlightRing hr = positionedFriendlies[i].GetComponent<HighlightRing>();
				float r1 = hr.Radius;
				for(int j=i+1; j<positionedFriendlies.Count; j++){
					float distance = Vector3.Distance(positionedFriendlies[i].transform.position, positionedFriendlies[j].transform.position);
					HighlightRing hr2 = positionedFriendlies[j].GetComponent<HighlightRing>();
					float r2 = hr2.Radius;
					if(distance < (r1 + r2)){
						goodPosition = false;
						overlaps[i] = true;
						overlaps[j] = true;
					}
				}
			}
			//display colour depending on valid state
			for(int i=0; i<positionedFriendlies.Count; i++){
				HighlightRing hr = positionedFriendlies[i].GetComponent<HighlightRing>();
				hr.Color = overlaps[i]?Color.red:(positionedFriendlies[i] == this.activeUnit?Color.yellow:Color.green);
			}
		}
		
		// In skirmish mode the result is combined with the enemy check's earlier setting, so both
		// sides must be valid for the battle to start.
		if(this.GameType == GameType.Skirmish){
			miscButtonsWidget.AllowProceed = miscButtonsWidget.AllowProceed && goodPosition && positionedFriendlies.Count > 0;
		}else{
			miscButtonsWidget.AllowProceed =  goodPosition && positionedFriendlies.Count > 0;
		}
		
		
		return !goodPosition;
	}
	
	void CalculatePlayerFleetCentre(){
		playerFleetCentre = Vector3.zero;
		foreach(GameObject g in this.positionedFriendlies){
			playerFleetCentre += g.transform.position;
		}
		playerFleetCentre /= positionedFriendlies.Count;
	}
	
	/// <summary>
	/// Checks the active widgets.
	/// </summary>
	/// <param name="grid">Grid.</param>
	/// <param name="shipData">Ship data.</param>
	/// <param name="maxPoints">Max points.</param>
	void CheckActiveWidgets(UIGrid grid, ref SkirmishModel[] shipData, int maxPoints){
		ShipSelectionWidget[] widgets = grid.GetComponentsInChildren<ShipSelectionWidget>();
		foreach(ShipSelectionWidget ship in widgets){
			int value =  StaticData.Instance.GetShipValue(ship.ShipType);
			
			SkirmishModel m = shipData.Where(x=>x.shipType == ship.ShipType).FirstOrDefault();
			if(m != null){
				value *= m.minimumQty;
			}
			if(value < maxPoints){
				ship.texture.color = Color.white;
				ship.GetComponentInChildren<BoxCollider>().enabled = true;
				ship.shipTypeLabel.color= shipAvailableTextColor;
			}else{
				ship.texture.color = Color.grey;
				ship.GetComponentInChildren<BoxCollider>().enabled = false;
				ship.shipTypeLabel.color = shipUnavailableTextColor;
			}
		}
	}
	
	//load the completed scenario info as defined in the globaldata.CompletedScenarios
	void LoadCompletedMissionInfo(){
		// Keeps only the scenarios of the configured hubs whose ids appear in GlobalData's
		// completed list.
		List<string> completedScenarios = Manager<GlobalData>.Instance.CompletedScenarios;
		if(completedScenarios == null){
			return;
		}
		hubScenarioInfo = new List<HubScenarioInfo>();
		HubLoader hubLoader = new HubLoader();
		foreach (int hubnumber in this.hubsToLoad){
			HubInfo hub = hubLoader.Load(hubnumber);
			foreach(HubScenarioInfo scenario in hub.scenarios){
				if(completedScenarios.Contains(scenario.scenarioId)){
					hubScenarioInfo.Add(scenario);
				}
			}
		}
	}
	
	/// <summary>
	/// Packages both sides' records, the map id, a fixed grid size and a single destroy-all
	/// objective into GlobalData, then fades the camera and loads the battle scene.
	/// </summary>
	void StartSkirmishBattle(){
		//add starting positions and create new skirmish data
		SkirmishData data = new SkirmishData();
		data.LocationId = skirmishLocations[this.LocationIndex].scenarioId;
		
		// Current object rotations are copied into the records by index just before launch, so any
		// turns made during setup are kept.
		for(int i=0; i<enemyStartingPosition.Count; i++){
			this.enemyStartingPosition[i].eulerStartingRotation = positionedEnemies[i].transform.eulerAngles;
		}
		for(int i=0; i<friendlyStartingPosition.Count; i++){
			this.friendlyStartingPosition[i].eulerStartingRotation = positionedFriendlies[i].transform.eulerAngles;
		}
		data.GridSize = this.skirmishGridSize;
		data.EnemyShips = enemyStartingPosition.ToArray();
		data.PlayerShips= friendlyStartingPosition.ToArray();
		
		MissionObjective defaultObjective = new MissionObjective();
		defaultObjective.missionType = MissionObjectiveType.DestroyAllAIImmediate;
		defaultObjective.onFailure = defaultObjective.onSuccess = -1;
		data.MissionObjectives = new MissionObjective[1]{defaultObjective};

		
		Manager<GlobalData>.Instance.State.GameType = GameType.Skirmish;		
		Manager<GlobalData>.Instance.SkirmishData = data;
		
		Manager<GlobalData>.Instance.State.WorldSpaceLocation = new Vector3(163.31628f, -4.6903687f, 76.14044f);
		
		// The fader shows a hint when a HintAgent exists, and LoadBattle runs only when the fade
		// completes.
		GameObject go = (GameObject) GameObject.Instantiate(this.cameraFader);
		CameraFader c = go.GetComponent<CameraFader>();
		HintAgent agent = GameObject.FindObjectOfType<HintAgent>();
		if(agent !=null)
			c.Hint = agent.GetHint(0, false);
		c.ManualFadein = true;
		c.OnFadeComplete += LoadBattle;
		
	}
	
	void LoadBattle(){
		Application.LoadLevel("battle");
	}
	
	/// <summary>
	/// Replay missions send only the player's ships, since the scenario id identifies the rest; the
	/// world location comes from the completed mission when one is found.
	/// </summary>
	void StartReplayCampaignMission(){
		
		MissionReplayData mrd = new MissionReplayData();
		mrd.scenarioId = this.ReplayScenarioId;
		mrd.PlayerShips = friendlyStartingPosition.ToArray();
		
		
		Manager<GlobalData>.Instance.State.GameType = GameType.ReplayCampaign;
		Manager<GlobalData>.Instance.MissionReplayData = mrd;

		HubScenarioInfo info = hubScenarioInfo.Where(x=>x.scenarioId == this.ReplayScenarioId).FirstOrDefault();
		if(info != null){
			Manager<GlobalData>.Instance.State.WorldSpaceLocation = info.globalMapLocation;
		}else{
			Manager<GlobalData>.Instance.State.WorldSpaceLocation = new Vector3(163.31628f, -4.6903687f, 76.14044f);
		}
		GameObject go = (GameObject) GameObject.Instantiate(this.cameraFader);
		CameraFader c = go.GetComponent<CameraFader>();
		HintAgent agent = GameObject.FindObjectOfType<HintAgent>();
		if(agent !=null)
			c.Hint = agent.GetHint(0, false);
		c.ManualFadein = true;
		c.OnFadeComplete += LoadBattle;
	}

	
	void DrawStartPad(){
		CameraEx.DrawDashedCircle(Camera.main, this.startPadMaterial, playerFleetCentre, Vector3.up, this.startingPadRadius, 61, 2,1);
	}
	
	void LookAtStartpad(){
		OrbitCamera cam = GameObject.FindObjectOfType<OrbitCamera>();
		cam.Target = fleetCentreLookat.transform;
	}
	
	/// <summary>
	/// Enemies must stay on the square arena, with z negated; friendlies must stay inside the pad.
	/// The enemy branch reads draggedEntity, which is the same object as g when called from Update.
	/// </summary>
	bool CheckLocationValid(GameObject g){
		bool retVal = false;
		bool isEnemy = this.positionedEnemies.Contains(g);
		if(isEnemy){
			Rect arena = new Rect(0,0,this.grid.Size, this.grid.Size);
			retVal = arena.Contains(new Vector2(draggedEntity.transform.position.x, -draggedEntity.transform.position.z));
		}else{
			Vector3 copy = g.transform.position;
			retVal = InsideStartingPad(copy,1);
		}
		return retVal;
	}
	
	/// <summary>
	/// Compares horizontal distance only, against the radius scaled by buffer, e.g. radius 40 with
	/// buffer 1.25 allows up to 50.
	/// </summary>
	bool InsideStartingPad(Vector3 v, float buffer){
		return Vector2.Distance(new Vector2(playerFleetCentre.x, playerFleetCentre.z), new Vector2(v.x, v.z)) < this.startingPadRadius * buffer;
	}
	
	
	/// <summary>
	/// Runs the whole setup without input: Random.Range with int bounds 0 and 2 gives fleet size 0
	/// or 1, then a random map is loaded using its location start rather than the scenario start.
	/// </summary>
	IEnumerator _QuickBattle(){
		
		this.GameType = GameType.Skirmish;
		this.playerFleetSize = this.enemyFleetSize = UnityEngine.Random.Range(0,2);

		SetInitialEnemyPoints();
		
		SetInitialFriendlyPoints();
		
		LocationIndex =UnityEngine.Random.Range(0,this.skirmishLocations.Length);
		LoadLocation(skirmishLocations[LocationIndex].scenarioId, false);
		
		// Each step waits for the end of the frame, so destroyed props and objects from the
		// previous step are cleared before the next one reads the scene.
		yield return new WaitForEndOfFrame();
		
		AutoSelectEnemies();
		
		yield return new WaitForEndOfFrame();
		
		AutoSelectFriendlies();
		
		yield return new WaitForEndOfFrame();
		
		StartSkirmishBattle();
	}
}
