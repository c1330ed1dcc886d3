using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class DeveloperTests : Game {
	static GlobalData Data { get { return Manager<GlobalData>.Instance; } }

	[Fact]
	public void AnErrorLoggedInARunReachesTheReportReceiverWithItsText() {
		// The variable is restored in finally, so a failing test leaves later runs unchanged.
		string was = Environment.GetEnvironmentVariable("REPORT_URL");
		using (ReportReceiver receiver = new ReportReceiver()) {
			Environment.SetEnvironmentVariable("REPORT_URL", receiver.Url);
			try {
				Engine.LoadScene("startup");
				Engine.Run(0.2f);   // ExceptionLogger listens after 5 frames
				Debug.LogError("the reactor overheated");
				// At most 500 frames of 10 ms each, about 5 s, before the report is taken as
				// missing.
				for (int i = 0; i < 500 && receiver.Reports.Length == 0; i++) { Engine.Frame(); System.Threading.Thread.Sleep(10); }   // the post takes real time
				Assert.Equal("2", receiver.Reports[0].ProductId);
				Assert.Contains("Exception : the reactor overheated", receiver.Reports[0].Data);
				Assert.Contains("the reactor overheated", System.IO.File.ReadAllText(receiver.LogFile));
			} finally {
				Environment.SetEnvironmentVariable("REPORT_URL", was);
				System.IO.File.Delete(receiver.LogFile);
			}
		}
	}

	[Fact]
	public void SkipMissionCompletesTheCampaignMissionFromTheHub() {
		string was = Environment.GetEnvironmentVariable("DEVELOPER_TOOLS");
		Environment.SetEnvironmentVariable("DEVELOPER_TOOLS", "1");
		try {
			MissionTests.Campaign("H1M1");
			Data.HubStartAction = new HubStartActionInfo(HubStartAction.RetryMission) { LastScenario = "H1M1" };
			Data.State.CampaignScenarioId = "H1M1";   // the mission chosen, its battle aborted
			Engine.LoadScene("hub");
			// The hub has taken up the start action once HubStartAction is null.
			RunUntil(() => Data.HubStartAction == null && Data.State.CurrentHubScope == HubScope.MissionSelect);   // zoomed in
			Assert.True(Shows("toggle: Succeed [x]"));
			HubUI hub = UnityEngine.Object.FindObjectOfType<HubUI>();

			// a warscale that is not a number leaves OK disabled; a number is the mission's warscale, within the tier's limit
			Commands.Run("type abc");
			Assert.True(Shows("button: OK (disabled)"));
			Commands.Run("type 12");
			Press("OK");
			// A new HubUI means the hub scene was loaded again.
			RunUntil(() => Data.HubStartAction == null && UnityEngine.Object.FindObjectOfType<HubUI>() != hub);
			Assert.Equal("hub", Engine.LoadedScene);
			Assert.Contains("H1M1", Data.CompletedScenarios);
			Assert.Equal(10, Data.ActiveCampaign.Warscale);   // 12 held to tier 1's limit
			// the hub went on as after a battle won: the mission is done and the next ones open
			Assert.DoesNotContain("H1M1", Data.ActiveCampaign.AvailableScenarios);
			Assert.NotEmpty(Data.ActiveCampaign.AvailableScenarios);
		} finally {
			Environment.SetEnvironmentVariable("DEVELOPER_TOOLS", was);
		}
	}
}
