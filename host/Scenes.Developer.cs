// Developer-only tools, built when the environment variable DEVELOPER_TOOLS is set: SkipMission and HubDeveloperHelper
// in the hub, and, since no scene of the game loads them, a scene named after each of WeaponTest, CaptureWeaponImages
// and TeaserController (open one with the host command `load NAME`).
using System;
using System.Collections;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Examples;
using UnityEngine;

public static partial class Scenes {
	static bool DeveloperTools { get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DEVELOPER_TOOLS")); } }

	static void DeveloperScenes() {
		if (!DeveloperTools) return;
		Engine.RegisterScene("WeaponTest", WeaponTestScene);
		Engine.RegisterScene("CaptureWeaponImages", CaptureWeaponImagesScene);
		Engine.RegisterScene("TeaserController", TeaserScene);
	}

	static void HubDeveloperTools(HubUI hub) {
		if (!DeveloperTools) return;
		Make<SkipMission>("SkipMission");
		Make<HubDeveloperHelper>("HubDeveloperHelper").hubUI = hub;
	}

	// the flagship firing its weapons at a target kept at full health (circling it at 20 units), in a battle whose
	// BattleManager holds the ships that autofire chooses from; the test starts once the battle has placed them
	static void WeaponTestScene() {
		Manager<GlobalData>.Instance.State.GameType = GameType.Skirmish;
		Manager<GlobalData>.Instance.SkirmishData = new SkirmishData { LocationId = "skirmish_open", GridSize = 500,
			PlayerShips = new[] { StartingPosition(ShipType.Victory, 0) }, EnemyShips = new[] { StartingPosition(ShipType.NautilidWarrior, 20) },
			MissionObjectives = new[] { new MissionObjective { missionType = MissionObjectiveType.DestroyAllAIImmediate } } };
		BattleScene();
		WeaponTest test = Make<WeaponTest>("WeaponTest");
		test.circle = true;
		test.gameObject.SetActive(false);
		UnityEngine.Object.FindObjectOfType<BattleManager>().StartCoroutine(StartWeaponTest(test));
	}

	static ShipStartingPosition StartingPosition(ShipType type, float z) {
		return new ShipStartingPosition { enemyTypeId = type, position = new Vector3(0, 20, z) };
	}

	static IEnumerator StartWeaponTest(WeaponTest test) {
		while (BattleManager.Instance == null || BattleManager.Instance.Phase != BattlePhase.Planning) yield return null;
		test.flagship = GameObject.Find("Victory0000").GetComponent<ShipInfo>();
		test.targetShip = GameObject.Find("NautilidWarrior0001").GetComponent<ShipInfo>();
		test.gameObject.SetActive(true);
	}

	// a picture of each weapon type, taken as the developer would ask for it once the scene runs
	static void CaptureWeaponImagesScene() {
		MainCamera();
		ShipFactory factory = ShipFactoryObject();
		CaptureWeaponImages capture = Make<CaptureWeaponImages>("CaptureWeaponImages");
		capture.weapons = Array.ConvertAll(factory.weapons, (w) => new CaptureWeaponImages.CaptureImageWeaponsInfo {
			name = w.name, lookAt = factory.CreateWeapon(w.weaponType, Vector3.zero, Quaternion.identity), distance = 5 });
		capture.Invoke("Capture", 0.1f);
	}

	// the teaser's shots: the camera flies its spline looking at a target that follows another (shot 3)
	static void TeaserScene() {
		Camera camera = MainCamera();
		camera.gameObject.AddComponent<Animation>();
		TeaserController teaser = Make<TeaserController>("TeaserController");
		teaser.raider1 = Make<FollowSpline>("Raider1");
		teaser.raider2 = Make<FollowSpline>("Raider2");
		teaser.cameraTarget = Make<FollowSpline>("CameraTarget");
		teaser.cameraTargetObject = teaser.cameraTarget.transform;
		teaser.cameraSpline = camera.gameObject.AddComponent<FollowSplineAndLookAt>();
		teaser.cameraSpline.Speed = 40;
		teaser.raider1Shot2 = Spline("Raider1Shot2", -20, 0, 400);
		teaser.raider2Shot2 = Spline("Raider2Shot2", 20, 0, 400);
		teaser.cameraShot3 = Spline("CameraShot3", 0, 40, 300);
		teaser.cameraTargetShot3 = Spline("CameraTargetShot3", 0, 0, 300);
		teaser.raider1Shot3 = Spline("Raider1Shot3", -20, 0, 300);
		teaser.raider2Shot3 = Spline("Raider2Shot3", 20, 0, 300);
		teaser.raider1Shot4 = Spline("Raider1Shot4", -20, 10, 200);
		teaser.raider2Shot4 = Spline("Raider2Shot4", 20, 10, 200);
		teaser.raiderSpeedShot2 = teaser.raiderSpeedShot3 = teaser.raiderSpeedShot4 = teaser.cameraShot3Speed = 40;
		teaser.shot2AmbientColor = teaser.shot3AmbientColor = teaser.shot4AmbientColor = Color.gray;
		teaser.eyeOffColor = Color.black;
		teaser.eyeOnColor = Color.red;
		teaser.shot3Asteroids = new GameObject("Shot3Asteroids");
		teaser.shot4Asteroids = new GameObject("Shot4Asteroids");
		teaser.sentinel = new GameObject("Sentinel");
		Make<SkinnedMeshRenderer>("SentinelBody", teaser.sentinel.transform).sharedMaterials = new[] { Material("Body"), Material("BackEye"), Material("FrontEye") };
		teaser.shot4CameraNode = Part("Shot4CameraNode", null, new Vector3(0, 20, 100)).transform;
	}

	// a spline from (x, y, 0) forward along z for that length, bending halfway
	static CurvySpline Spline(string name, float x, float y, float length) {
		CurvySpline spline = Make<CurvySpline>(name);
		for (int i = 0; i < 4; i++) Part("CP" + i, spline.transform, new Vector3(x + (i == 2 ? 30 : 0), y, length * i / 3));
		return spline;
	}
}
