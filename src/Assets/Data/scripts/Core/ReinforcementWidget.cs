/*
 * Holds the texture and label references that one reinforcement list entry fills in.
 */
using UnityEngine;

public class ReinforcementWidget : MonoBehaviour
{
	public UITexture shipSprite;
	public UILabel shipTypeLabel;
	public UILabel shipNameLabel;
	public UILabel captainNameLabel;
}
