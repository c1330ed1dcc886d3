/// <summary>
/// Ship faction numbers (ShipInfo.Faction) by the name of their people.
/// </summary>
public static class BattleFaction {
	public const int Human = ShipInfo.SHIPFACTION_COALITION;
	public const int Nautilid = ShipInfo.SHIPFACTION_NAUTILID;
	public const int Remnant = ShipInfo.SHIPFACTION_REMNANT;
}
