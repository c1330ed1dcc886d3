/*
 * Serializable record pairing a Tier number with an array of Hubs.
 */
using UnityEngine;

[System.Serializable]
public class HubTiers
{
    public int Tier;
    public int[] Hubs;
}
