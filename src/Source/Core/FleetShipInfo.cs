/// <summary>
/// A ship of the campaign fleet, with its captain, its remaining munitions and its weapons' autofire settings.
/// </summary>
public class FleetShipInfo
{
    public int shipId;
    public ShipType shipType;
    public int shipTypeVariant;
    public int shipNicknameId;
    public int shipNameNumber;
    public int shipCaptainTextId;
    public int captainLevel = 1;
    public int captainXp;
    public int kills;
    public int missilesRemaining;
    public int countermeauresRemaining;
    public int dronesRemaining;
    public WeaponAutofireHeuristic[] autofireHeuristic;

    public FleetShipInfo()
    {
    }

    public FleetShipInfo(ShipType shipType)
    {
        this.shipType = shipType;
    }
}
