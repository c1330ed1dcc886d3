/*
 * Holds a ship's energy shield as six sections, each with a current and a maximum level, and uses
 * them to absorb hits in ReduceDamage. A hit is assigned to a section by its impact point and
 * weakened by the ship's defence power. Whatever drives the section below the mist debuff is
 * handed back as damage that got through. While a simulation runs, as tracked by PubSub start and
 * end events, the debuff is recomputed from mist intersections, and Regenerate tops sections up
 * from RechargeRate. Fields marked fsProperty are the state FullSerializer saves.
 */
using FullSerializer;
using UnityEngine;
using VOSMT_3D;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class Shields : Armour 
{
	public const int SHIELD_SECTIONS = 6;
	
	/// <summary>
	/// Per-section starting maxima, read in Awake; the array is expected to hold SHIELD_SECTIONS
	/// entries.
	/// </summary>
	public float[]	DefaultMaxShields;
	
	public bool		canRegenerate;
	public float	regenerateThreshold;
	public float	regenerateAmount;
	
	public MeshRenderer hull;

    public AudioClip[] impactSounds;
	
	[fsProperty]
	private float[]	shieldLevel;
	
	[fsProperty]
	private float[] maxShields;
	
	[fsProperty]
	private float debuff;
	
	/// <summary>
	/// Sum of the starting maxima, written only by SetMaxShieldLevels. GetAllTotalShields instead
	/// sums the current maxima.
	/// </summary>
	[fsProperty]
	private float totalMaxShields;
	
	/// <summary>
	/// Running total of shield points removed by hits in ReduceDamage.
	/// </summary>
	[fsProperty]
	private float	lostShields;

    private bool simulating;
		
    protected override void Awake()
	{
		// A wrong length is only logged; SetMaxShieldLevels still reads six entries.
		if (DefaultMaxShields.Length != SHIELD_SECTIONS)
		{
			Debug.LogError("Incorrect number of segments in shield for " + name);
		}
		
		base.Awake();
		
		SetMaxShieldLevels(DefaultMaxShields);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
	}

    private void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }


    public float[] AllMaxShieldLevels { get { return maxShields; } }
    
    public float[] AllShieldLevels { get { return shieldLevel; } }

    public float Debuff { get { return debuff; } }

    public float RechargeRate
    {
        get
        {
            // Uses pending defence power. For example, regenerateAmount 2 with pending power 0.5
            // and bonus 0.25 gives 1.5 before any flagship skill modifier.
            var shieldRechargeRate = regenerateAmount * (Ship.PendingDefencePower + Ship.DefenceBonus);
            if (Ship.IsFlagShip && Ship.Faction == Faction.Player)
            {
                shieldRechargeRate = SkillsAgent.Instance.ApplyShieldRepairModifier(shieldRechargeRate);
            }

            return shieldRechargeRate;
        }
    }

    public override void OnStartSimulation()
    {
        simulating = true;
    }

    public override void OnEndSimulation()
    {
        simulating = false;
    }

	//Shield Functions
	
	public void Regenerate()
	{
		if (!canRegenerate)
			return;
		
        // Regeneration is gated on current defence power, while RechargeRate itself uses pending
        // power.
        if (Ship.DefencePower + Ship.DefenceBonus > regenerateThreshold)
		{
			float rechargeRate = RechargeRate;
			
			// Each call adds a tenth of the rate to every section, capped at its maximum; for
			// example, a rate of 1.5 adds 0.15.
			rechargeRate /= 10;
			
			for (int i = 0; i < SHIELD_SECTIONS; i++)
			{
				shieldLevel[i] = Mathf.Min(shieldLevel[i] + rechargeRate, maxShields[i]);
			}
		}
	}

    public void SetZero()
    {
        for (int i = 0; i < SHIELD_SECTIONS; i++)
        {
            shieldLevel[i] = 0;
        }
    }
	
	public void Rebalance(float[] newValues)
    {
        for (int i = 0; i < SHIELD_SECTIONS; i++)
        {
            // Levels are copied exactly as given, with no clamp to the section maxima.
            shieldLevel[i] = newValues[i];
        }
	}
	
	public void UpdateMaxShieldLevels(float upgradeFactor)
	{
		for (int i = 0; i < SHIELD_SECTIONS; i++)
		{
			// A section that was exactly full stays full after scaling. Max 100 and level 100 with
			// factor 1.2 become 120 and 120, while a level of 80 stays 80 under the new max of
			// 120.
			if (maxShields[i] == shieldLevel[i])
			{
				maxShields[i] *= upgradeFactor;
				shieldLevel[i] = maxShields[i];
			}
			else
			{
				maxShields[i] *= upgradeFactor;
			}
		}		
	}
	
	public void SetShieldCurrentLevel(float level)
	{
		for (int i = 0; i < SHIELD_SECTIONS; i++)
		{
            shieldLevel[i] = Mathf.Min(level, maxShields[i]);
		}
	}

    private void SetMaxShieldLevels(float[] defaultShields)
    {
        shieldLevel = new float[SHIELD_SECTIONS];
        maxShields = new float[SHIELD_SECTIONS];

        for (int i = 0; i < SHIELD_SECTIONS; i++)
        {
            maxShields[i] = defaultShields[i];
            totalMaxShields += maxShields[i];
            shieldLevel[i] = maxShields[i];
        }
    }

	public float GetShieldLevelPC(int section)
	{
		// The debuff is subtracted before dividing: level 30, debuff 10 and max 40 give 0.5.
		float pc = Mathf.Clamp(shieldLevel[section] - debuff, 0f, maxShields[section]);		
		return Mathf.Clamp01(pc / maxShields[section]);
	}
	
	public float GetAllTotalShields()
	{
		float total = 0.0f;
		
		for (int i = 0; i < SHIELD_SECTIONS; i++)
		{
			total += maxShields[i];
		}
		
		return total;
	}
	
	public float GetAllShieldLevelPC()
	{
		float total = 0.0f;
		
		for (int i = 0; i < SHIELD_SECTIONS; i++)
		{
			total += GetShieldLevelPC(i);
		}
		
		// This is the plain average of the six section fractions, not weighted by section size.
		return Mathf.Clamp01(total / SHIELD_SECTIONS);
	}
	
	public float GetAllShieldLost()
	{
		return lostShields;
	}
    
    public float ReduceDamage(Vector3 impactPoint, float damage)
	{
		// The section index is the Quadrant value found for the impact point.
		Quadrant q = DetermineQuadrant(this.transform, this.Ship.ModelBounds, impactPoint);
        int quadrant = (int)q;

        // The debuff is refreshed before the section is tested, so any level at or below the
        // debuff counts as empty.
        CalculateDebuff();

        float currentShieldLevel = this.shieldLevel[quadrant] - debuff;
        // An empty section absorbs nothing, and the full damage is returned.
        if (currentShieldLevel <= 0)
        {
            ImpactSound();
            return damage;
        }
		// Worked example with no debuff: damage 30, defence power plus bonus 0.5 and
		// EnergyDebuffLevel 1 give 15. A section at 10 drops to -5, so 5 is returned and the
		// section is reset to 0.
		float newDamage = damage * (1 - (this.Ship.DefencePower + this.Ship.DefenceBonus) * Ship.EnergyDebuffLevel);
        DamageMarker.Instance.Add(impactPoint, newDamage, new Color(0.478f, 0.525f, 0.584f));

		shieldLevel[quadrant] -= newDamage;
        lostShields += newDamage;
		
        // Hits of 0.25 or less make no sound.
        if (newDamage > 0.25f)
        {
            ImpactSound();
        }
		
        if (shieldLevel[quadrant] < debuff)
        {
            damage = debuff - shieldLevel[quadrant];
            shieldLevel[quadrant] = debuff;
        }
        else
        {
            damage = 0;
        }

        return damage;
    }

    private void ImpactSound()
    {
        AudioSource audioSource = this.GetComponent<AudioSource>();
        if (audioSource != null)
        {
            if (this.impactSounds != null && this.impactSounds.Length > 0 )
            {
                audioSource.clip = this.impactSounds[RandomEx.Range(0, this.impactSounds.Length)];
                audioSource.Play();
            }
        }
    }
	
	public void CalculateDebuff()
	{
        // Outside a simulation, the last computed debuff is kept unchanged.
        if (!simulating)
            return;

		debuff = MistController.Instance.MistIntersections(this) * MistController.MistShieldDebuff;

        if (Ship.Faction == Faction.Player && Ship.IsFlagShip)
        {
            debuff = SkillsAgent.Instance.ApplyFlagshipSprayAndMistDebuffModifier(debuff);
        }
	}
}
