/*
 * Base weapon component holding the weapon category, a description text id and damage parameters.
 * The file also defines plain event-argument classes for a ship being damaged, a ship being
 * destroyed and a scenario ending.
 */
using System;
using UnityEngine;

public class WeaponController : EventReceiverBehaviour
{
    public WeaponCategory Category;
    
    public int DescriptionTextId;
    
    
    
    /*
    ================================================================================
    Damage Calculation params
    ================================================================================
    */
    public float Damage;
    
    public AnimationCurve DamageCurve;
}

public class ShipDamagedEventArgs
{
	public ShipInfo Ship {get; set;}
	public float Damage {get; set;}
    public bool IsStunned { get; set; }
}

public class ShipDestroyedEventArgs
{
	public ShipInfo Victim {get; set;}
	/// <summary>
	/// Typed as object, so the inflictor can be any kind of source and readers must check its type.
	/// </summary>
	public System.Object Inflictor {get; set;}
}

public class ScenarioEndedEventArgs
{
	public GameType GameType {get; set;}
	public int Winner {get; set;}
}
