using System.Linq;
using UnityEngine;
using Xunit;

// Job 12 and 13: pause, save and resume a campaign battle; the replay of the last round.
public class SaveReplayTests : Game {
	static GlobalData Data { get { return Manager<GlobalData>.Instance; } }
	static InputContext Context { get { return InputManager.Instance.Context; } }
	static void Do(string command) { Commands.Run(command); }
	static string State(BattleManager battle) {
		return string.Join("; ", battle.AllShips.Select(s => s.GetComponent<ShipInfo>()).OrderBy(s => s.name)
			.Select(s => s.name + " " + s.transform.position + " " + s.LifePoints.ToString("F1")));
	}

	[Fact]
	public void ASavedBattleResumesFromTheMainMenuWithItsShipsHealthAndRound() {
		MissionTests.Campaign("H1M1");
		BattleManager battle = MissionTests.Battle("H1M1");
		BattleTests.EndTurn(battle);
		BattleTests.EndTurn(battle);   // round 2 brings two more scouts
		Assert.Equal(2, battle.Rounds);
		RunUntil(() => InputManager.AllowInput && Context == InputContext.ChooseAction, 30);
		string before = State(battle);
		int round = battle.Rounds;

		Do("key Escape");
		Assert.Equal(InputContext.Paused, Context);
		Press("Save Campaign");
		RunUntil(() => Object.FindObjectsOfType<SaveSlotWidget>().Any(), 5);
		Engine.Run(0.5f);
		UICamera.Click(Object.FindObjectsOfType<SaveSlotWidget>().First().gameObject);
		Click("LoadSaveButton");
		Engine.Run(0.5f);
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.True(Data.LoadCampaign(1).InBattle);

		Engine.LoadScene("main_menu");
		RunUntil(() => Shows("button: Resume Campaign"));
		Press("Resume Campaign");
		RunUntil(() => Engine.LoadedScene == "battle", 20);
		battle = BattleManager.Instance;
		RunUntil(() => battle.Phase == BattlePhase.Planning && battle.CanEndPlanning, 20);
		Assert.Equal(round, battle.Rounds);
		Assert.Equal(before, State(battle));
	}
}
public class ReplayTests : Game {
	[Fact]
	public void TheReplayPlaysTheRoundAgainWithPauseSpeedAndRestartAndLeavesTheShipsWhereTheyEnded() {
		BattleManager battle = BattleTests.Skirmish(new[] { BattleTests.At(ShipType.Heavy, 100, -250, 90) }, BattleTests.At(ShipType.NautilidWarrior, 300, -250, 270));
		ShipInfo heavy = BattleTests.Ship("Heavy0000");
		Vector3 start = heavy.transform.position;
		BattleTests.EndTurn(battle);
		Vector3 end = heavy.transform.position;

		battle.StartReplay();
		Assert.Equal(InputContext.Replay, InputManager.Instance.Context);
		Engine.Run(0.3f);
		Assert.True(ReplayAgent.Instance.IsBusy);
		Assert.True(heavy.transform.position.x < end.x - 5, "the ship goes back to the round's start");
		Click("pauseButton");
		Assert.Equal(0, Time.timeScale);
		Click("playButton");
		Click("slowPlayspeedButton");
		Assert.Equal(0.25f, Time.timeScale);
		Assert.Equal("25%", Object.FindObjectOfType<ReplayControlsUI>().playbackSpeedLabel.text);
		Click("restartButton");
		RunUntil(() => !ReplayAgent.Instance.IsBusy, 60);
		Assert.Equal(end.x, heavy.transform.position.x, 1);
		Assert.Equal(end.z, heavy.transform.position.z, 1);
		Object.FindObjectOfType<ReplayControlsUI>().OnContinue();   // the continue button
		Assert.Equal(InputContext.ChooseAction, InputManager.Instance.Context);
		Assert.Equal(1, Time.timeScale);
	}
}
