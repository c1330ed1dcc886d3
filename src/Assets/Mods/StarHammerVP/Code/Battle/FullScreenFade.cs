using UnityEngine;

/// <summary>
/// The battle scene's full-screen fader; BattleManager keeps a reference to it.
/// </summary>
public class FullScreenFade : MonoBehaviour
{
}
