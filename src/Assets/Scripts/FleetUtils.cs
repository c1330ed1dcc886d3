/*
 * Builds and grows the player's fleet of FleetShipInfo records, drawing ship ids, captain name
 * ids, nickname numbers and per-type name numbers from counters on CampaignData. Every ship
 * created advances those counters, so the campaign object is shared mutable state and the order of
 * calls decides which numbers each ship receives. CreateStartingFleet returns three ships without
 * adding them to the campaign, while AddNewShip puts the ship into PlayerFleet itself.
 */
using System.Collections.Generic;

using UnityEngine;

public class FleetUtils {

    public static List<FleetShipInfo> CreateStartingFleet(CampaignData campaign)
    {
        Debug.Log("Create start fleet");
        List<FleetShipInfo> starting3Ships = new List<FleetShipInfo>();
        for (int i = 0; i < 3; i++)
        {
            // The first ship, index 0, is the Victory flagship and the other two are Heavy.
            ShipType shipType = i == 0 ? ShipType.Victory : ShipType.Heavy;
            FleetShipInfo si = new FleetShipInfo(shipType);
            si.shipId = campaign.NextShipId++;
            // The starting flagship gets captain text id -1 instead of drawing from the captain
            // counter.
            si.shipCaptainTextId = i == 0 ? -1 : campaign.NextCaptainNameId++;
            si.shipNameNumber = GetNextShipNumber(campaign, si.shipType, si.shipTypeVariant);
            si.shipNicknameId = campaign.NextNicknameNumber++;
     
            starting3Ships.Add(si);
            
        }
        return starting3Ships;
    }

    public static FleetShipInfo AddNewShip(CampaignData campaign, ShipType shipType, bool isFlagship = false)
    {
        FleetShipInfo si = new FleetShipInfo(shipType);
        si.shipId = campaign.NextShipId++;
        si.captainLevel = 1;
        si.captainXp = 0;

        // Replace Flagship
        if (isFlagship)
        {
            // Assumes PlayerFleet is non-empty and that index 0 holds the current flagship.
            FleetShipInfo oldFlagship = campaign.PlayerFleet[0];

            si.captainLevel = oldFlagship.captainLevel;
            si.shipCaptainTextId = oldFlagship.shipCaptainTextId;
            si.captainXp = oldFlagship.captainXp;
            si.shipNicknameId = campaign.NextNicknameNumber++;          
            

            // keep old flagship in fleet with a new captain
            oldFlagship.captainXp = 0;
            oldFlagship.captainLevel = 1;
            oldFlagship.shipCaptainTextId = campaign.NextCaptainNameId++;
            
            // Inserting at index 0 makes the new ship the flagship and shifts the old flagship to
            // index 1.
            campaign.PlayerFleet.Insert(0, si);
        }
        else
        {// Add New Ship
            si.shipCaptainTextId = campaign.NextCaptainNameId++;
            si.shipNicknameId = campaign.NextNicknameNumber++;            
            campaign.PlayerFleet.Add(si);
        }

        si.shipNameNumber = GetNextShipNumber(campaign, si.shipType, si.shipTypeVariant);
        return si;
    }

    /// <summary>
    /// The result cycles from 1 to 15 for each ship type, using the enum's integer value as the
    /// array index. For example, a counter at 14 returns 15, and the next call steps it to 16,
    /// resets it and returns 1.
    /// </summary>
    public static int GetNextShipNumber(CampaignData campaign, ShipType shipType, int shipNumberType)
    {
        int shipIndex = (int)shipType;
        campaign.NextShipNumber[shipIndex]++;
        if (campaign.NextShipNumber[shipIndex] > 15)
        {
            campaign.NextShipNumber[shipIndex] = 1;
        }
        return campaign.NextShipNumber[shipIndex];
    }



}
