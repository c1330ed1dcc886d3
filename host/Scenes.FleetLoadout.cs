// The fleet loadout before a campaign mission: FleetLoadoutUI lists the fleet, places the strike group on the planes
// of the 50-unit grid (its ships picked by their colliders, the camera circling the grid), orders and cancels
// reinforcements, and goes on to "battle" or back to "hub". The screens it fills are made before it: they start first.
using System.Linq;
using UnityEngine;

public static partial class Scenes {
	static void FleetLoadoutScene() {
		Camera camera = MainCamera();
		camera.gameObject.AddComponent<FleetLoadoutCameraController>();
		Audio();
		CampaignServices();
		Make<FleetLoadoutGrid>("FleetLoadoutGrid").gridMaterial = Material("FleetLoadoutGrid");

		Transform ui = new GameObject("UI Root").transform;
		SelectedShipInfoWidget info = Make<SelectedShipInfoWidget>("SelectedShipInfo", ui);
		info.insigniaTextures = Enumerable.Range(1, 4).Select(i => Placeholder("insignia" + i, 32, 32)).ToArray();
		OrderInProgressUI orders = Make<OrderInProgressUI>("OrdersInProgress", ui);
		orders.grid = Make<UIGrid>("OrderGrid", Make<UIScrollView>("OrderList", orders.transform).transform);
		orders.gridRowTemplate = Engine.Prefab(() => {
			OrderInProgressWidget row = Widgets(Make<OrderInProgressWidget>("Order"));
			Button("CancelOrderButton", row.transform, row, "OnCancel");
			return row.gameObject;
		});
		OrderReinforcementsUI order = Make<OrderReinforcementsUI>("OrderReinforcements", ui);

		TutorialObject();   // before FleetLoadoutUI: it hears the loadout's start
		FleetLoadoutUI loadout = Make<FleetLoadoutUI>("FleetLoadout", ui);
		loadout.grid = camera.gameObject.AddComponent<Grid>();
		loadout.selectedShipInfo = info;
		info.dismissButton = Button("DismissButton", info.transform, loadout, "OnDismissShip");
		loadout.ordersInProgressUI = orders;
		loadout.orderReinforcementsUI = order;
		order.requestButton = Button("RequestButton", order.transform, loadout, "OnRequestReinforcement");
		Button("NextShipTypeButton", order.transform, order, "OnNextShipType");
		Button("PreviousShipTypeButton", order.transform, order, "OnPreviousShipType");
		Button("CloseOrderButton", order.transform, order, "Hide").onClick.Add(Call(loadout, "OnCloseReinforcementsPopup"));
		Button("OrderReinforcementsButton", ui, loadout, "OnShowRequestReinforcementsPanel");
		loadout.proceedButton = Button("ProceedButton", ui, loadout, "OnProceed");
		Button("BackButton", ui, loadout, "OnBack");
		loadout.changePlanesObject = Part("ChangePlanes", ui, Vector3.zero);
		Button("UpButton", loadout.changePlanesObject.transform, loadout, "OnClickUp");
		Button("DownButton", loadout.changePlanesObject.transform, loadout, "OnClickDown");
		loadout.shipListGrid = Make<UIGrid>("ShipList", ui);
		loadout.shipListItemPrefab = Engine.Prefab(() => {
			SelectableShipWidget ship = Make<SelectableShipWidget>("Ship");
			ship.gameObject.AddComponent<UIButton>();
			ship.selectedColor = Color.green;
			ship.unselectedColor = Color.white;
			return Widgets(ship).gameObject;
		});
		loadout.cameraFader = FaderPrefab("LoadingFade");
		loadout.confirmDialog = ConfirmPrefab();
		Widgets(info);
		Widgets(orders);
		Widgets(order).gameObject.SetActive(false);
		Widgets(loadout);
	}
}
