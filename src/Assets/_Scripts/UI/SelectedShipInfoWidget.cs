/*
 * Fills a detail panel for one fleet ship: type and names, captain level with XP progress, stat
 * bars with level-scaled upgrade bars, and kill icons. Start resolves the name generator and
 * string repository, and Init must supply the fleet list before Configure runs. Configure finds
 * the ship by the StrikeGroupInfo's shipId, fills the labels, then calls SetStats with the ship
 * type's prototype prefab and SetKills with the ship's kill count. Stats are read from components
 * on that prefab, so every ship of a type shows the same base values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SelectedShipInfoWidget : MonoBehaviour {

    public UILabel shipTypeLabel;
    public UILabel shipNameLabel;
    public UILabel captainNameLabel;
    public UILabel captainLevelLabel;

    public UIProgressBar levelProgressBar;
    public UILabel levelProgressLabel;

    public UITexture insigniaIcon;

    public UIProgressBar velocityStatBar;
    public UIProgressBar velocityStatUpgradeBar;

    public UIProgressBar turnStatBar;
    public UIProgressBar turnStatUpgradeBar;

    public UIProgressBar shieldStatBar;
    public UIProgressBar shieldStatUpgradeBar;

    public UIProgressBar hullStatBar;
    public UIProgressBar hullStatUpgradeBar;

    public UIProgressBar weaponStatBar;
    public UIProgressBar weaponUpgradeBar;

	public UIButton dismissButton;

	public UIGrid killsGrid;
	public UILabel additionalKillsLabel;

	public Texture2D killiconTexture;

    public Texture2D[] insigniaTextures;

    private List<FleetShipInfo> fleet;
    private FleetShipInfo activeFleetShip;

    private NameGenerator nameGen;
    private TextRepository generalStrings;
     



	// Use this for initialization
	void Start () {
        
        this.nameGen = FindObjectOfType<NameGenerator>();
        this.generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
	}

    public void Init(List<FleetShipInfo> fleet){
        this.fleet = fleet;
    }



    public void Configure(StrikeGroupInfo si)
    {
        // A null group hides the panel. An unknown shipId leaves the panel visible with whatever
        // it showed before.
        if (si == null){
            gameObject.SetActive(false);
            return;
        }else{
            gameObject.SetActive(true);
        }

        this.activeFleetShip = fleet.Where(x => x.shipId == si.shipId).FirstOrDefault();
        if (this.activeFleetShip == null)
        {
            return;
        }
           

        // The static entry for the ship type is used without a null check, so a type missing from
        // ShipData throws on the next line.
        ShipStaticInfo shipStaticInfo = StaticData.Instance.ShipData.Where(x => this.activeFleetShip.shipType == x.shipType).FirstOrDefault();

        shipTypeLabel.text = generalStrings.GetString(shipStaticInfo.shipTypeTextId);
        shipNameLabel.text = nameGen.GetShipName(this.activeFleetShip.shipType, this.activeFleetShip.shipNicknameId, this.activeFleetShip.shipNameNumber);
        captainNameLabel.text = nameGen.GetCaptainName(this.activeFleetShip.shipType, this.activeFleetShip.shipCaptainTextId);

        int level = this.activeFleetShip.captainLevel;
        captainLevelLabel.text = generalStrings.GetStringFormatted(95, this.activeFleetShip.captainLevel);

        

        // Level 1 shows texture 0, and level 4 or higher shows texture 3, so at least four
        // insignia textures are needed.
        insigniaIcon.mainTexture = insigniaTextures[Mathf.Clamp(level - 1, 0, 3)];

        
        

        // Levels 1 to 3 show progress within the current level. For example, with thresholds 0,
        // 100, 250 and a level 2 captain at 180 XP, the range is 100 to 250, giving a label of
        // "80/150". Level must be at least 1 here, because level - 1 indexes the threshold table.
        if (level < 4)
        {
            int minExpRequired = StaticData.Instance.DevelopmentLevelThreshold[level - 1];
            int maxExpRequired = StaticData.Instance.DevelopmentLevelThreshold[level ];
            int expRequired = maxExpRequired - minExpRequired;
            int currentExp = this.activeFleetShip.captainXp - minExpRequired;
            Debug.Log(string.Format("lower {0}  upper {1}  required {2} progess {3}", minExpRequired, maxExpRequired, expRequired, currentExp));
            // The bar fraction comes from SkillsAgent, while the label is computed locally from
            // the thresholds.
            levelProgressBar.value = SkillsAgent.Instance.GetLevelProgressPC(this.activeFleetShip.captainLevel,this.activeFleetShip.captainXp);
            levelProgressLabel.text = string.Format("{0}/{1}", currentExp, expRequired);
        }
        else
        {
            // At level 4 and above, the bar is full and the progress text is cleared.
            levelProgressBar.value = 1.0f;
            levelProgressLabel.text = string.Empty;
        }
        

        ShipPrototypeInfo proto = ShipFactory.Instance.prototype.Where(x => x.shipType == this.activeFleetShip.shipType).FirstOrDefault();
        // If no prototype matches the type, the stat bars keep their previous values.
        if (proto != null)
        {
            SetStats(proto.prefab, level);
        }


		SetKills(this.activeFleetShip.kills);

		// The flagship's dismiss button is disabled.
		dismissButton.isEnabled = (!si.isFlagship);
    }

    /// <summary>
    /// For each stat, the base bar is the prefab value divided by the matching FleetLoadoutUI
    /// maximum and clamped to 0..1. The upgrade bar scales that value by 1 + (level - 1) × the
    /// per-level percentage, without clamping, or is 0 if the prefab disallows that upgrade. For
    /// example, MaxVelocity 20 against a maximum of 40, at level 3 with 0.1 per level, gives a base
    /// of 0.5 and an upgrade bar of 0.6.
    /// </summary>
    private void SetStats(GameObject prefab, int level)
    {
        ShipInfo shipInfo = prefab.GetComponent<ShipInfo>();
        PropulsionInfo proInfo = prefab.GetComponent<PropulsionInfo>();
        ShipUpgradeInfo shipUpgradeInfo = prefab.GetComponent<ShipUpgradeInfo>();

        // velocity
        velocityStatBar.value = Mathf.Clamp01(proInfo.MaxVelocity / FleetLoadoutUI.MAX_VELOCITY);
        if (shipUpgradeInfo.AllowVelocityUpgrade)
        {
            float velocityUpgradePC = 1f + ((level - 1) * shipUpgradeInfo.VelocityUpgradePerLevelPC);
            float maxVel = (proInfo.MaxVelocity * velocityUpgradePC) / FleetLoadoutUI.MAX_VELOCITY;
            velocityStatUpgradeBar.value = maxVel;
        }
        else
        {
            velocityStatUpgradeBar.value = 0.0f;
        }


        // turn rate
        turnStatBar.value = Mathf.Clamp01(shipInfo.MaxTurnRate / FleetLoadoutUI.MAX_TURNRATE);
        if (shipUpgradeInfo.AllowTurnRateUpgrade)
        {
            float turnUpgradePC = 1f + ((level - 1) * shipUpgradeInfo.TurnRateUpgradePerLevelPC);
            float maxTurn = (shipInfo.MaxTurnRate * turnUpgradePC) / FleetLoadoutUI.MAX_TURNRATE;
            turnStatUpgradeBar.value = maxTurn;
        }
        else
        {
            turnStatUpgradeBar.value = 0.0f;
        }

        // shields
        Shields shields = prefab.GetComponent<Shields>();
        // The shield strength is the sum of all default shield values. Aggregate without a seed
        // throws on an empty array.
        float totalShieldStrength = shields.DefaultMaxShields.Aggregate((x, y) => x + y);
        shieldStatBar.value = Mathf.Clamp01(totalShieldStrength / FleetLoadoutUI.MAX_SHIELDS);
        if (shipUpgradeInfo.AllowShieldUpgrade)
        {
            float shieldUpgradePC = 1f + ((level - 1) * shipUpgradeInfo.ShieldUpgradePC);
            float upShieldStrength = (totalShieldStrength * shieldUpgradePC) / FleetLoadoutUI.MAX_SHIELDS;
            shieldStatUpgradeBar.value = upShieldStrength;
        }
        else
        {
            shieldStatUpgradeBar.value = 0.0f;
        }

        // hull
        Health health = prefab.GetComponent<Health>();
        hullStatBar.value = Mathf.Clamp01(health.MaxHealth / FleetLoadoutUI.MAX_HULL);
        if (shipUpgradeInfo.AllowHullStrengthUpgrade)
        {
            float hullUpgradePC = 1f + ((level - 1) * shipUpgradeInfo.HullStrengthUpgradePerLevelPC);
            float upHullStrength = (health.MaxHealth * hullUpgradePC) / FleetLoadoutUI.MAX_HULL;
            hullStatUpgradeBar.value = upHullStrength;
        }else{
            hullStatUpgradeBar.value = 0.0f;
        }

        // weapon power 
        var weaponStatValue = 0.0f;
        // Passing true includes mount points on inactive children.
        WeaponMountPoint[] wps = prefab.GetComponentsInChildren<WeaponMountPoint>(true);
        foreach (WeaponMountPoint wp in wps)
        {
            // Each weapon type adds a fixed weight to the weapon score, and types not listed add
            // nothing. For example, two DualPulseLasers and one TriPhasor score 4.
            switch (wp.weaponType)
            {
                case WeaponType.DualPulseLaser:
                    weaponStatValue += 1;
                    break;
                case WeaponType.DualPhasor:
                    weaponStatValue += 1;
                    break;
                case WeaponType.TriPhasor:
                    weaponStatValue += 2;
                    break;
                case WeaponType.TriPhasorBlueGreen:
                    weaponStatValue += 2.5f;
                    break;
                case WeaponType.TriPhasorOrangeAmber:
                    weaponStatValue += 5f;
                    break;
            }
        }
        weaponStatBar.value = (weaponStatValue / FleetLoadoutUI.MAX_WEAPONS);
        if (shipUpgradeInfo.AllowWeaponPowerUpgrade)
        {
            float weaponUpgradePC = 1f + ((level - 1) * shipUpgradeInfo.WeaponPowerUpgradePerLevelPC);
            float upWeaponStatValue = (weaponStatValue * weaponUpgradePC) / FleetLoadoutUI.MAX_WEAPONS;
            weaponUpgradeBar.value = upWeaponStatValue;
        }
        else
        {
            weaponUpgradeBar.value = 0.0f;
        }
    }



    /// <summary>
    /// Rebuilds the kill row, showing at most 40 icons with the overflow in a label. For example,
    /// 47 kills show 40 icons and "+7".
    /// </summary>
    private void SetKills(int kills)
    {
        foreach (Transform child in killsGrid.GetChildList())
        {
            // Old icons are destroyed before new ones are added, so repeated calls do not
            // accumulate icons.
            Destroy(child.gameObject);
        }

        for (int i = 0; i < Mathf.Min(kills, 40); i++)
        {
            UITexture tex = NGUITools.AddChild<UITexture>(killsGrid.gameObject);
            tex.mainTexture = killiconTexture;
            tex.SetDimensions(16, 16);
        }

        // Asks the NGUI grid to lay out its children again after the rebuild.
        killsGrid.repositionNow = true;

        if (kills > 40)
        {
            additionalKillsLabel.enabled = true;
            additionalKillsLabel.text = "+" + (kills - 40).ToString();
        }else{
            additionalKillsLabel.enabled = false;
        }
    }

}
