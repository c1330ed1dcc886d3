using UnityEngine;

/// <summary>
/// Orders the ship (or drone squadron) to hold fire from the next round.
/// </summary>
public class HoldFireCommand : MonoBehaviour, IUICommand {
	public KeyCode shortcut = KeyCode.H;

	public KeyCode Shortcut {
		get { return shortcut; }
	}

	public bool DoCommand() {
		ShipInfo ship = GetComponentInParent<ShipInfo>();
		if (ship == null || !ship.IsAlive || BattleManager.Instance == null || BattleManager.Instance.Phase != BattlePhase.Planning) {
			return false;
		}
		if (ship.PendingWeaponMode == WeaponMode.HoldFire) {
			return false;
		}

		BattleManager.Instance.CreateHoldFireCommand(ship);
		return true;
	}
}
