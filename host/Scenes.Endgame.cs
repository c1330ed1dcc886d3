// The end of the campaign: the closing pictures (Endgame, data/inspector/Endgame.json: each picture with the hubs that
// lead to it, its text in data/endgame.txt), then the credit roll (CreditRoll, its lines in data/inspector/CreditRoll.json).
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes {
	static void EndgameScene() {
		MainCamera();
		Endgame endgame = Inspector(Make<Endgame>("Endgame"));
		endgame.endgameText = Text("data/endgame.txt");
		foreach (EndgameImageData image in endgame.images) image.image = Placeholder(image.name, 1920, 1080);
		endgame.backgroundImage = Make<UITexture>("Picture", endgame.transform);
		endgame.descriptionLabels = Enum.GetNames(typeof(EndgameImageData.EndgameTextPosition)).Select(p => Make<UILabel>(p, endgame.transform)).ToArray();
		endgame.proceedButton = Button("ProceedButton", endgame.transform, endgame, "OnProceed").gameObject;
		endgame.blackFader = FaderPrefab("EndgameFade");
	}

	static void CreditRollScene() {
		MainCamera();
		CreditRoll roll = Inspector(Make<CreditRoll>("CreditRoll"));
		roll.creditStyle = new GUIStyle();
		Button("DoneButton", roll.transform, roll, "OnDone");
	}
}
