// The skirmish set-up: game type, location and fleet size, both fleets within the points, quick battle, and the
// mission simulator (replay of completed campaign missions). Each step is a widget with its buttons and labels
// (Widgets: children named after their fields); the ship lists sit inside the steps that show them.
using System.Linq;
using UnityEngine;

public static partial class Scenes {
	// an NGUI button with a label, as the location and mission lists instantiate them
	static GameObject LabelledButton(string name, Transform parent = null) {
		UIButton button = Make<UIButton>(name, parent);
		Make<UILabel>("Label", button.transform);
		return button.gameObject;
	}

	static void SkirmishScene() {
		Camera camera = MainCamera();
		camera.gameObject.AddComponent<OrbitCamera>();
		Audio();
		Make<HintAgent>("HintAgent");
		Inspector(Make<StaticData>("StaticData"));
		ShipFactoryObject();
		Make<PropsFactory>("PropsFactory").propPrototypes = Props();
		Resources.Register("HighlightLineMaterial", Material("HighlightLine"));

		SkirmishUI ui = Inspector(Make<SkirmishUI>("SkirmishUI"));
		ui.grid = camera.gameObject.AddComponent<Grid>();
		ui.cameraFader = FaderPrefab("LoadingFade");
		// the models placed on the battlefield: the ship's placeholder hull, with its collider for the mouse
		foreach (SkirmishModel model in ui.enemyTypes.Concat(ui.friendTypes))
			model.model = Engine.Prefab(() => Model(model.shipType.ToString(), ShipData("ships")[model.shipType.ToString()]));
		ui.shipSelectionPrefab = Engine.Prefab(() => {
			GameObject ship = Widgets(Make<ShipSelectionWidget>("ShipSelection")).gameObject;
			ship.AddComponent<BoxCollider>();
			return ship;
		});
		SelectSkirmishLocationWidget location = ui.selectLocationWidget = Make<SelectSkirmishLocationWidget>("selectLocationWidget", ui.transform);
		location.locationButtonPrefab = Engine.Prefab(() => LabelledButton("LocationButton"));
		location.fleetSizeButtons = ui.points.Select((p, i) => LabelledButton("FleetSize" + i, location.transform).GetComponent<UIButton>()).ToArray();
		MissionSimulatorWidget missions = ui.missionSimulatorWidget = Make<MissionSimulatorWidget>("missionSimulatorWidget", ui.transform);
		missions.missionButtonPrefab = Engine.Prefab(() => LabelledButton("MissionButton"));
		ConfigureShipsNautilidWidget nautilids = ui.configureNautilidsWidget = Make<ConfigureShipsNautilidWidget>("configureNautilidsWidget", ui.transform);
		ui.nautilidShipSelectionScrollview = Make<UIScrollView>("nautilidShipSelectionScrollview", nautilids.transform);
		ui.nautilidSelectionGrid = Make<UIGrid>("nautilidSelectionGrid", ui.nautilidShipSelectionScrollview.transform);
		ConfigureShipsCoalitionWidget coalition = ui.configureCoalitionWidget = Make<ConfigureShipsCoalitionWidget>("configureCoalitionWidget", ui.transform);
		ui.humanShipSelectionGrid = Make<UIGrid>("humanShipSelectionGrid", coalition.transform);
		Widgets(location);
		Widgets(missions);
		Widgets(nautilids);
		Widgets(coalition);
		Widgets(ui);
	}
}
