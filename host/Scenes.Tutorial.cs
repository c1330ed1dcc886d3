// The tutorial hints of the hub, the fleet loadout and the battle: TutorialManager with its IMGUI window TutorialUI and
// the sequences of data/inspector/TutorialManager.json. Their texts are the resource Tutorial.txt, registered here as
// the "Tutorial" repository that TutorialUI reads (no game code registers it), as StartUp registers generalStrings.
using UnityEngine;

public static partial class Scenes {
	public static TutorialManager TutorialObject() {
		if (RepositoryManager<TextRepository>.Instance.GetRepository("Tutorial") == null) {
			TextRepository strings = new TextRepository();
			strings.LoadFromResource("Tutorial");
			RepositoryManager<TextRepository>.Instance.RegisterRepository("Tutorial", strings);
		}
		TutorialManager tutorial = Inspector(Make<TutorialManager>("TutorialManager"));
		tutorial.tutorialUI = Serialized(Inspector(tutorial.gameObject.AddComponent<TutorialUI>()));
		return tutorial;
	}
}
