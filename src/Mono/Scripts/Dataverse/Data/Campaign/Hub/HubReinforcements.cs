/*
 * Computes reinforcement figures for the active campaign from per-hub tables set in the inspector
 * and ship values from static data. CheckCapitalShip adds the flagship unlocked at the current
 * tier when the fleet's first ship is below it. CalculateReinforcementPoints takes the tier's
 * maximum and subtracts the value of the fleet and of ships on order, and CalculateOrderTime
 * builds a delivery time from ship value, fleet size, hub distance and warscale.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HubReinforcements : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; if several exist, the last one awakened is the one
    /// held.
    /// </summary>
    public static HubReinforcements Instance;
    /// <summary>
    /// flagshipUnlock and reinforcementPoints are indexed by HubTier - 1, hubDistance by CurrentHub
    /// - 1, and reinforcementSpeed by the ship type's value - 1.
    /// </summary>
    public ShipType[] flagshipUnlock;
    public int[] reinforcementPoints;
    public float[] hubDistance;
    public float[] reinforcementSpeed;

	// Use this for initialization
	void Awake () {
	    Instance = this;
	}

    void OnDestroy()
    {
        Instance = null;
    }

	// Check Capital Ship Upgrades
    public List<FleetShipInfo> CheckCapitalShip(CampaignData campaignData)
    {
        var newCapitalShipsAdded = new List<FleetShipInfo>();

        // HubTier is treated as 1-based; a tier of 0 or one past the array end throws.
        var requiredTier = campaignData.HubTier - 1;
        var currentHighestFlagship = flagshipUnlock[requiredTier];
        // PlayerFleet[0] is taken as the fleet's highest ship, so the fleet must not be empty;
        // ship types compare by their enum values.
        var playerFleetHighestShip = campaignData.PlayerFleet[0].shipType;

        if (playerFleetHighestShip < currentHighestFlagship)
        {
            //add missing ship
            var ship = FleetUtils.AddNewShip(campaignData, currentHighestFlagship, true);
            newCapitalShipsAdded.Add(ship);

            // The strike group is emptied whenever a new flagship is added.
            campaignData.StrikeGroup.Clear();
        }

        return newCapitalShipsAdded;
    }

    public int CalculateFleetValue(List<FleetShipInfo> fleet)
    {
        var fleetValue = 0;
        foreach (var shipInfo in fleet)
        {
            // First throws if a ship type has no entry in ShipData.
            fleetValue += StaticData.Instance.ShipData.Where(x => x.shipType == shipInfo.shipType).First().value;
        }

        return fleetValue;
    }

    public int CalculateOnOrderValue(List<ReinforcementOrderInfo> orders)
    {
        var fleetValue = 0;
        foreach(var shipInfo in orders)
        {
            fleetValue += StaticData.Instance.ShipData.Where(x => x.shipType == shipInfo.ShipType).First().value;
        }
        return fleetValue;
    }

    public int CalculateReinforcementPoints(CampaignData campaign)
    {
        var reinforcementPoint = CalculateReinforcementMaxPoints(campaign);

        foreach (var ship in campaign.PlayerFleet)
        {
            reinforcementPoint -= StaticData.Instance.ShipData.Where(x => ship.shipType == x.shipType).First().value;
        }

        foreach (var ship in campaign.ReinforcementsOrdered)
        {
            reinforcementPoint -= StaticData.Instance.ShipData.Where(x => ship.ShipType == x.shipType).First().value;
        }

        // Spending beyond the maximum yields 0, never a negative balance.
        reinforcementPoint = Mathf.Max(0, reinforcementPoint);

        return reinforcementPoint;
    }

    public int CalculateReinforcementMaxPoints(CampaignData campaign)
    {
        var hub = campaign.HubTier - 1;
        var reinforcementPoint = reinforcementPoints[hub];

        if(campaign.Warscale < 0)
        {
            // Only negative warscale adds points: warscale -50 on a base of 100 adds round(50 ×
            // 0.4 / 100 × 100) = 20, giving 120.
            reinforcementPoint += (Mathf.RoundToInt(Mathf.Abs(campaign.Warscale)*0.4f/100f*reinforcementPoint));
        }

        return reinforcementPoint;
    }

    public int CalculateOrderTime(ShipType shipType, CampaignData campaignData)
    {
        float A = 0;
        float B = 0;
        float warScaleCoefficient = 0;

        // Indexed by CurrentHub, not HubTier, so the two tables follow different counters.
        float campaignTier = StaticData.Instance.CommandPointsByHub[campaignData.CurrentHub-1];
        float shipValue = StaticData.Instance.ShipData.Where(x => x.shipType == shipType).First().value;

        // 1. (Formula for availability of the ship)/ with hub;
        A = shipValue / 10;
        // Count divided by a float is float division: value 200 gives A = 20, and with 3 ships and
        // 6 command points A becomes 10.
        A *= campaignData.PlayerFleet.Count / campaignTier;

        // 2. (Formula based on the distance);
        B = hubDistance[(campaignData.CurrentHub-1)] * reinforcementSpeed[(int)shipType-1];

        // 3. Warscale Coefficient;
        warScaleCoefficient = 1 - (campaignData.Warscale * 0.008f);


        // Warscale 25 gives a coefficient of 0.8; with A = 10 and B = 6, (16 × 0.8) = 12.8 floors
        // to 12, and negative warscale lengthens the time.
        float result = (A + B) * warScaleCoefficient;
        return Mathf.FloorToInt(result);

    }
}
