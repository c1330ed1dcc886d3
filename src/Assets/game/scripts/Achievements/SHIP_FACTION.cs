/// <summary>
/// Ship factions as ShipInfo.Faction numbers them (ShipInfo.SHIPFACTION_*).
/// </summary>
public enum SHIP_FACTION
{
	PLAYER = ShipInfo.SHIPFACTION_COALITION,
	NAUTILID = ShipInfo.SHIPFACTION_NAUTILID,
	REMNANT = ShipInfo.SHIPFACTION_REMNANT
}
