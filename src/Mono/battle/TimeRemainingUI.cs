/*
 * Draws a bar showing how much of the current turn's simulation time is left. It is shown only
 * between the start-simulation and end-simulation events it subscribes to.
 */
using UnityEngine;

public class TimeRemainingUI : EventReceiverBehaviour 
{
	public Color fullColor;
	public Color emptyColor;

    bool show;
    void Start()
    {
        Manager<PubSub>. Instance.Subscribe(GameEvent.OnStartSimulation, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
    }

    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public override void OnStartSimulation()
    {
        show = true;
    }
    public override void OnEndSimulation()
    {
        show = false;
    }

    void OnGUI()
    {
        if (!show) return;

        // For example, 30 of 120 ticks gives 0.75; the float cast avoids integer division.
        float timeRemaining = 1.0f - ((float)BattleSimulation.Instance.Ticks / BattleSimulation.SimulationTicksPerTurn);
        Rect r = new Rect(Screen.width / 2 - 100, Screen.height - 60, 200, 10);
        GUIEx.DrawColoredBar(r.x, r.y, r.width, r.height, timeRemaining, fullColor, emptyColor);
    }
}
