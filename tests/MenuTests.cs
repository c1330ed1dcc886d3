/*
 * Drives the main menu and the scenes it leads to, using IMGUI presses and NGUI clicks. Each scene
 * test starts from OpenMainMenu, which waits until the New Campaign button is drawn. The tests
 * check the loaded scene's name, what the last frame drew, the saved campaign or settings, and a
 * few components called directly: ConfirmDialog, HintAgent and GraphicsOptionsUI. Two tests write
 * their own files into the temporary data folder, one a lore-only hint table and one an unreadable
 * autosave.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class MenuTests : Game {
	void OpenMainMenu() {
		Engine.LoadScene("main_menu");
		RunUntil(() => Shows("button: New Campaign"));
	}

	[Fact]
	public void SkirmishNeedsACampaignAndLoadsTheSkirmishSetUp() {
		OpenMainMenu();
		// With no autosave in the fresh data folder, the button is drawn disabled.
		Assert.True(Shows("button: Skirmish (disabled)"));

		Manager<GlobalData>.Instance.ActiveCampaign = new CampaignData();
		Manager<GlobalData>.Instance.AutoSaveCampaign();
		OpenMainMenu();
		// Once a campaign is autosaved and the menu reopened, the enabled caption is awaited,
		// because it may not be drawn on the first frames.
		RunUntil(() => Shows("button: Skirmish"));
		Press("Skirmish");

		RunUntil(() => Engine.LoadedScene == "config_skirmish");
		Assert.Equal(GameType.Skirmish, Manager<GlobalData>.Instance.State.GameType);
	}

	[Fact]
	public void NewCampaignSavesTheStartingFleetAndLoadsTheIntro() {
		OpenMainMenu();
		Press("New Campaign");
		RunUntil(() => Shows("button: Hard"));
		Press("Hard");
		RunUntil(() => Engine.LoadedScene == "intro");

		CampaignData saved = Manager<GlobalData>.Instance.LoadCampaign(0);
		// Hard difficulty saves a flagship and two heavies, with one strike-group entry for each
		// ship.
		Assert.Equal(CampaignData.CampaignDifficulty.Hard, saved.Difficulty);
		Assert.Equal(new[] { ShipType.Victory, ShipType.Heavy, ShipType.Heavy }, saved.PlayerFleet.Select(s => s.shipType));
		Assert.Equal(3, saved.StrikeGroup.Count);
	}

	[Fact]
	public void OptionsResetTheTutorialAndKeepAChosenResolution() {
		Manager<GlobalData>.Instance.TutorialStatus.Completed.Add("rounds");
		Manager<GlobalData>.Instance.SaveTutorialState();
		OpenMainMenu();
		Press("Options");
		Press("Reset tutorial hints");
		Assert.Empty(Manager<GlobalData>.Instance.TutorialStatus.Completed);

		Press("Graphics Options");
		Click("Resolution1600x900");
		Click("ApplyButton");
		Click("CloseButton");
		// The engine is reset before the check, so it reads the resolution that persisted and not
		// the open options screen.
		Engine.Reset();
		Assert.Equal(1600, Screen.currentResolution.width);
		Assert.Equal(900, Screen.currentResolution.height);
	}

	[Fact]
	public void ExitQuits() {
		OpenMainMenu();
		Press("Exit");
		RunUntil(() => Engine.QuitRequested);
	}

	[Fact]
	public void EachArchiveFileOpensAndComesBack() {
		OpenMainMenu();
		Press("Data Archives");
		Press("Yes");
		RunUntil(() => Engine.LoadedScene == "data_archives");
		// Each pair is a button caption and the scene it loads; "<<" must lead back to the archive
		// index every time.
		foreach (var file in new[] { ("Story", "story"), ("Timeline", "timeline"), ("Ships", "ships_info"), ("Nautilid Intel", "nautilid_intel") }) {
			Press(file.Item1);
			Assert.Equal(file.Item2, Engine.LoadedScene);
			Press("<<");
			Assert.Equal("data_archives", Engine.LoadedScene);
		}
		Press("Home");
		Assert.Equal("main_menu", Engine.LoadedScene);
	}

	[Fact]
	public void HelpTurnsItsPageAndReturns() {
		OpenMainMenu();
		Press("Help");
		RunUntil(() => Engine.LoadedScene == "help");
		Press("Combat");
		Assert.True(Shows("texture: helpCombat"));
		Press("Home");
		Assert.Equal("main_menu", Engine.LoadedScene);
	}

	[Fact]
	public void AConfirmDialogAnswersWhatWasPressed() {
		OpenMainMenu();
		GameObject prefab = Object.FindObjectOfType<MainMenu>().confirmPrefab;
		ConfirmDialog dialog = ConfirmDialog.Show(prefab, "Title", "Sure?");
		Engine.Frame();
		// The result stays None until a button is pressed. End closes this dialog before the
		// message dialog is shown.
		Assert.Equal(DialogResult.None, dialog.Result);
		Press("No");
		Assert.Equal(DialogResult.No, dialog.Result);
		dialog.End();

		ConfirmDialog message = ConfirmDialog.ShowMessage(prefab, "Title", "Done.");
		Engine.Frame();
		// A message dialog draws only OK.
		Assert.False(Shows("button: Yes"));
		Press("OK");
		Assert.Equal(DialogResult.OK, message.Result);
	}

	[Fact]
	public void HintsKeepToTheTierAndLeaveOutLoreWhenAsked() {
		OpenMainMenu();
		HintAgent hints = Object.FindObjectOfType<HintAgent>();
		string[] lines = System.IO.File.ReadAllLines("data/loading_screen_hints.txt");
		// Fifty random tier-0, no-lore draws. Each must match a table line by its fourth tab
		// field, with a first field other than lore and a third field of 0.
		for (int i = 0; i < 50; i++) {
			string hint = hints.GetHint(0, false);
			string[] line = lines.Select(l => l.Split('\t')).First(l => l[3].Trim() == hint);
			Assert.NotEqual("lore", line[0].ToLower());
			Assert.Equal("0", line[2]);
		}
	}

	[Fact]
	public void WithNoHintForTheTierNoneIsGiven() {
		// a hint file with lore only, and the skirmish's fader asks for a hint without lore
		Directory.CreateDirectory(Path.Combine(DataPath, "data"));
		File.WriteAllText(Path.Combine(DataPath, "data/loading_screen_hints.txt"), "lore\t13\t0\tThe Coalition fleet was built to guard the trade lanes.\n");
		// The agent reads the relative data path, so switching the working directory points it at
		// this lore-only file.
		Directory.SetCurrentDirectory(DataPath);
		HintAgent hints = new GameObject("HintAgent").AddComponent<HintAgent>();
		Engine.Frame();
		// GetHint runs on a worker with a two-second limit, so a call that keeps searching fails
		// this test instead of blocking the run. The expected answer is null.
		Task<string> hint = Task.Run(() => hints.GetHint(0, false));
		Assert.True(hint.Wait(2000), "GetHint did not return");
		Assert.Null(hint.Result);
	}

	[Fact]
	public void AnUnreadableAutosaveLeavesTheMenuUsableOnResume() {
		// The slot-0 autosave file holds text that cannot be read as a save.
		File.WriteAllText(Path.Combine(DataPath, "campaign0.sav"), "not a save");
		OpenMainMenu();
		Press("Resume Campaign");
		// Three seconds on, the menu must still be loaded and drawing its buttons.
		Engine.Run(3);
		Assert.Equal("main_menu", Engine.LoadedScene);
		Assert.True(Shows("button: New Campaign"));
	}

	[Fact]
	public void GraphicsOptionsOpenedAgainListEachResolutionOnce() {
		OpenMainMenu();
		GraphicsOptionsUI graphics = Object.FindObjectOfType<MainMenu>().graphicsOptionsUI;
		graphics.Show();
		Engine.Frame();
		graphics.Show();   // it lays the grid out at once: the grid must not hold the old entries, destroyed only at frame end
		// There must be one grid child per screen resolution after two Shows in a row.
		Assert.Equal(Screen.resolutions.Length, graphics.resolutionGrid.GetChildList().Count);
	}
}
