// The scene table: each builder creates the objects that the scene's scripts look up and sets the
// fields that the editor would set. Missing art is a blank placeholder texture.
using UnityEngine;
using UnityEngine.Audio;

public static class Scenes {
	public static void Register() {
		Engine.RegisterScene("startup", StartUpScene);
		Engine.RegisterScene("main_menu", () => { });
	}

	static T Make<T>(string name, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	static Texture2D Placeholder(string name, int width = 256, int height = 128) {
		return new Texture2D(width, height) { name = name };
	}

	static void StartUpScene() {
		StartUp startUp = Make<StartUp>("StartUp");
		startUp.mixer = new AudioMixer { name = "MasterMixer" };
		startUp.calriVikLogo = Placeholder("calriVikLogo");
		startUp.torletroLogo = Placeholder("torletroLogo");
		startUp.soldaLixLogo = Placeholder("soldaLixLogo");
		startUp.black = Placeholder("black", 4, 4);
		startUp.loadingStyle = new GUIStyle();
		GameObject dialog = new GameObject("SerialEntryDialog");
		startUp.serialEntryDialog = dialog;
		startUp.serialField = Make<UIInput>("SerialField", dialog.transform);
		startUp.proceedButton = Make<UIButton>("ProceedButton", dialog.transform);
		startUp.proceedButton.onClick.Add(new EventDelegate(startUp, "OnEnterSerial"));
		Make<UIButton>("CancelButton", dialog.transform).onClick.Add(new EventDelegate(startUp, "OnCancelSerial"));
		startUp.serialOKLabel = Make<UILabel>("SerialOKLabel", dialog.transform);
	}
}
