// The tutorial hints of the hub, the fleet loadout and the battle: TutorialManager with its IMGUI window TutorialUI and
// the sequences of data/inspector/TutorialManager.json (TutorialUI loads their texts, the resource Tutorial.txt).
using UnityEngine;

public static partial class Scenes {
	public static TutorialManager TutorialObject() {
		TutorialManager tutorial = Inspector(Make<TutorialManager>("TutorialManager"));
		tutorial.tutorialUI = Serialized(Inspector(tutorial.gameObject.AddComponent<TutorialUI>()));
		return tutorial;
	}
}
