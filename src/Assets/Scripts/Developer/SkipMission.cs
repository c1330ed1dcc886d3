/*
 * Developer OnGUI panel that skips the current campaign scenario. The user types an integer
 * warscale and sets a success toggle. OK marks the scenario complete, stores a HubStartActionInfo
 * in GlobalData and loads the "hub" scene.
 */
using System;
using UnityEngine;

public class SkipMission : MonoBehaviour 
{
    private int warscale;
    private string ws = "0";
    private bool succeed = true;

    private void Next()
    {
        string scenarioId = Manager<GlobalData>.Instance.State.CampaignScenarioId;
        Manager<GlobalData>.Instance.AddCompletedScenario(scenarioId);
        // A success continues the campaign, while a failure sends the hub into its repair action.
        HubStartActionInfo action = new HubStartActionInfo()
        {
            Action = succeed ? HubStartAction.Continue : HubStartAction.Repair,
            LastScenarioSuccess = succeed,
            LastScenario = scenarioId,
            Warscale = warscale
        };

        Manager<GlobalData>.Instance.HubStartAction = action;
        Application.LoadLevel("hub");
    }

    private void OnGUI()
    {
        GUI.Label(new Rect(10.0f, 10.0f, 100.0f, 20.0f), "Warscale  (-ve numbers for defensive): ");
        ws = GUI.TextField(new Rect(110.0f, 10.0f, 100.0f, 20.0f), ws);
        // Disables the toggle and OK button drawn after this line while the text is not an
        // integer; on a failed parse TryParse leaves warscale at 0.
        GUI.enabled = int.TryParse(ws, out warscale);
        
        succeed = GUI.Toggle(new Rect(10.0f, 50.0f, 100.0f, 20.0f), succeed, "Succeed");

        if (GUI.Button(new Rect(10.0f, 80.0f, 50.0f, 20.0f), "OK"))
        {
            Next();
        }
    }
}
