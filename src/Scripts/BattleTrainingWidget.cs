using UnityEngine;

/// <summary>
/// The battle training panel of the skirmish set-up screen. SkirmishUI only ever hides it: no step of the
/// set-up leads to it.
/// </summary>
public class BattleTrainingWidget : MonoBehaviour
{

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
