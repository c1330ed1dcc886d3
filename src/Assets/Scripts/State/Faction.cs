/// <summary>
/// Faction numbers (ShipInfo.Faction) by role: the player's Coalition (Valeron) fleet and its enemies.
/// </summary>
public static class Faction {
	public const int Player = ShipInfo.SHIPFACTION_COALITION;
	public const int Valeron = Player;
	public const int Enemy = ShipInfo.SHIPFACTION_NAUTILID;
	public const int Nautilid = ShipInfo.SHIPFACTION_NAUTILID;
}
