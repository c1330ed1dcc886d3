/*
 * Fills the post-battle summary screen. Setting Visible to true shows the panel and runs Configure
 * once. Configure sets the mission title, the outcome, the turns, the duration and the warscale,
 * builds a button for each eligible player ship and shows the first ship in the list. A button
 * click passes its stored list index to SetActiveShip, which refills the per-ship stats. In
 * campaign mode the title comes from hub strings and the XP area is shown. Campaign totals and
 * captain XP appear only when the ship is found in the active campaign fleet. Otherwise a generic
 * title is used and the XP area is hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using CalriVik.SerializableEntities;

namespace CalriVik.StarHammerVP
{
    public class PostBattleUI : MonoBehaviour {
    	/// <summary>
    	/// The flagship's XP label shows CrewXP; every other campaign ship shows FleetXP.
    	/// </summary>
    	public int FleetXP { get; set; }
    	public int CrewXP { get; set; }

        public bool Succeeded { get; set; }
        /// <summary>
        /// The sign picks the defensive (negative) or offensive label; only the magnitude is
        /// printed.
        /// </summary>
        public float Warscale { get; set; }

        public MissionDialogueUI dialogUI;

        public Texture2D blackTexture;

        public UIPanel canvas;
        public UILabel missionCompleteLabel;
        public UILabel missionNameLabel;
    
        public UILabel turnsLabel;
        public UILabel timeLabel;
    
        public UILabel selectedShipnameLabel;
        public UILabel classnameLabel;
    
        public UILabel mostUsedEnergyLabel;
    
        public UILabel enemyKillsThisBattleLabel;
        public UILabel enemyKillsTotalLabel;
    
        public UITexture strongestKillImage;
        public UILabel strongestEnemyKilledLabel;
    
        public UILabel hullDamageLabel;
        public UILabel shieldLostLabel;
        public UILabel missileFiresLabel;
    
        public UILabel repairsLabel;
        public UILabel pcShieldLostLabel;
        public UILabel totalDamageDoneLabel;
    
        public UILabel captainNameLabel;
        public UILabel XPGainLabel;
        public UIProgressBar levelProgressBar;
        public UIWidget warscaleAndXPArea;

        public UIProgressBar weaponsPower;
        public UIProgressBar shieldsPower;
        public UIProgressBar enginesPower;
        
        public UIGrid shipButtonGrid;
        public UIButton shipButton;

        public UILabel warscaleTypeLabel;
        public UILabel warscaleValueLabel;

        public Color offensiveColor;
        public Color defensiveColor;

        public GUISkin skin;

    	[HideInInspector]
        public ScenarioData scenarioData;
        [HideInInspector]
        public HubInfo hubData;
        
        TextRepository hubStrings;
        TextRepository generalStrings;

        HubScenarioInfo hubScenarioInfo;

        List<ShipInfo> ships;
        ShipInfo displayedShip;
        string classDescription;

        ShipInfo strongestKill;

        CampaignData campaign;

        /// <summary>
        /// Set at the end of Configure, so later Visible = true calls only toggle the panel and
        /// keep the existing contents.
        /// </summary>
        bool configured = false;
        
        public bool Visible
        {
            set
            {
                canvas.gameObject.SetActive(value);
                canvas.enabled = value;
                if(value)
                {
                    Configure();
                }
            }
        }
    	
    	void Awake()
    	{
    		// Reuses a shared hub-string repository if one is registered; otherwise loads it from
    		// file and registers it for later lookups.
    		hubStrings = RepositoryManager<TextRepository>.Instance.GetRepository ("HubStrings");
    		
    		if(hubStrings == null)
    		{
                hubStrings = new TextRepository();
                hubStrings.LoadFromFile("data/hubstrings.txt");
                RepositoryManager<TextRepository>.Instance.RegisterRepository("HubStrings", hubStrings );
    		}
			
			// General strings are only looked up here, never loaded, so the repository must
			// already be registered.
			generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository ("GeneralStrings");
        }
        
		public void OnShipButtonClicked(GameObject go)
		{
			// The UIParameter value is the index into ships that CreateShipButtons stored.
			var p = go.GetComponent<UIParameter>();
			if(p != null)
			{
				SetActiveShip(p.value);
			}
		}
		
    	public void OnClickNext()
    	{
            AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
            // The panel is hidden before BattleManager starts the post-game fade out.
            canvas.enabled = false;
            BattleManager.Instance.StartPostGameFadeOut();
        }

        
        void Configure()
        {
        	if(configured)
        	{
        		return;
        	}
        	
            if (Manager<GlobalData>.Instance.State.GameType == GameType.Campaign)
            {
                // Uses the first hub scenario with the current scenario id. If none matches, the
                // mission name label keeps whatever text it had.
                hubScenarioInfo = hubData.scenarios.Where(x => x.scenarioId == scenarioData.scenarioID).FirstOrDefault();
                if (hubScenarioInfo != null)
                {
                    string txt = hubStrings.GetString(hubScenarioInfo.nameId);
                    missionNameLabel.text = txt.ToUpper();
                }
                
                campaign = Manager<GlobalData>.Instance.ActiveCampaign;
                
                warscaleAndXPArea.gameObject.SetActive(true);
            }
            else
            {
                missionNameLabel.text = generalStrings.GetString(102);
                campaign = null;
                
                warscaleAndXPArea.gameObject.SetActive(false);
            }

            // The full faction-0 list is kept so button indices match list positions, even though
            // CreateShipButtons skips some ships.
            ships = BattleManager.Instance.AllFactionShips(0);  // PLAYER_FACTION
            CreateShipButtons(ships);
            SetActiveShip(0);
            
            if (!Succeeded)
            {
                missionCompleteLabel.text = generalStrings.GetString(3);
            }
            else
            {
                missionCompleteLabel.text = generalStrings.GetString(45);
            }
            
            string s = generalStrings.GetStringFormatted(46, BattleManager.Instance.Rounds.ToString());
            turnsLabel.text = s;

            System.TimeSpan ts = BattleManager.Instance.MissionDuration;
            // Example: 1 hour 5 minutes 7 seconds is shown as "1:05:07".
            s = string.Format("{0}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
            timeLabel.text = s;
            
            if(Warscale < 0.0f)
            {
                warscaleTypeLabel.text = generalStrings.GetString(206);
                warscaleTypeLabel.color = defensiveColor;
            }
            else
            {
                warscaleTypeLabel.text = generalStrings.GetString(205);
                warscaleTypeLabel.color = offensiveColor;
            }

            // Example: a Warscale of -2.5 picks the defensive text and color and prints "2.5".
            warscaleValueLabel.text = string.Format("{0:0.0}", Mathf.Abs(Warscale));
            
            configured = true;
        }
		
		void SetActiveShip(int indx)
		{
			// With no player ships, the ship labels keep whatever they showed before.
			if(ships.Count > 0)
			{
                displayedShip = ships[indx];

                FleetShipInfo fleetShip = null;
                if (campaign != null)
                {
                    // Matched by ShipId. fleetShip stays null outside a campaign or when the ship
                    // is not in the fleet.
                    fleetShip = campaign.PlayerFleet.Where(x => x.shipId == displayedShip.ShipId).FirstOrDefault();
                }


	            selectedShipnameLabel.text = displayedShip.ShipName.ToUpper();
	            classDescription = generalStrings.GetStringFormatted(47, displayedShip.Description, displayedShip.DevelopmentLevel);
	            classnameLabel.text = classDescription.ToUpper();

                string s = generalStrings.GetString(20);  // Balanced
                var avg = displayedShip.AverageEnergyDistribution;
                // Comparisons are strict, so ties and a weapons-led split both keep the default
                // string 20. Example: weapons 0.5, shields 0.3, propulsion 0.2 matches neither
                // branch.
                if(avg.Propulsion > avg.Shields && avg.Propulsion > avg.Weapons)
                {
                    s = generalStrings.GetString(22);  // Mot Useg ENG
                }
                else if(avg.Shields > avg.Weapons && avg.Shields > avg.Propulsion)
                {
                    s = generalStrings.GetString(21);  // Most used SHD
                }
                mostUsedEnergyLabel.text = s;

				weaponsPower.value = displayedShip.AverageEnergyDistribution.Weapons;
				shieldsPower.value = displayedShip.AverageEnergyDistribution.Shields;
				enginesPower.value = displayedShip.AverageEnergyDistribution.Propulsion;

	            strongestKill = displayedShip.GetStrongestKill();
	            if (strongestKill != null)
	            {
                    // The icon comes from the first factory prototype of the same ship type; with
                    // no match the image is cleared.
                    var proto = ShipFactory.Instance.prototype.Where(x => x.shipType == strongestKill.ShipType).FirstOrDefault();
                    if(proto != null)
                    {
                        strongestKillImage.mainTexture = proto.icon;
                    }
                    else
                    {
                        strongestKillImage.mainTexture = null;
                    }
	                strongestEnemyKilledLabel.text = strongestKill.Description;
	            }
	            else
	            {
	                strongestKillImage.mainTexture = null;
	                strongestEnemyKilledLabel.text = generalStrings.GetString(61);
	            }

	            enemyKillsThisBattleLabel.text = displayedShip.KillsCount.ToString();
                // In a campaign, the total comes from the fleet record, falling back to this
                // battle's count when the ship has no record; outside a campaign string 73 is
                // shown.
                if (campaign != null)
	            {
	            	if(fleetShip != null)
	            	{
		                enemyKillsTotalLabel.text = fleetShip.kills.ToString();
	            	}
	            	else
	            	{
	            		enemyKillsTotalLabel.text = displayedShip.KillsCount.ToString();
	            	}
	            }
	            else
	            {
	                enemyKillsTotalLabel.text = generalStrings.GetString(73);
	            }

	            // Hull damage is max life minus current life, rounded to a whole number.
	            hullDamageLabel.text = Mathf.RoundToInt(displayedShip.MaxLifePoints - displayedShip.LifePoints).ToString();

	            if (displayedShip.Shields != null)
	            {
	                var lost = displayedShip.Shields.GetAllShieldLost();
	                var total = displayedShip.Shields.GetAllTotalShields();
	                shieldLostLabel.text = string.Format("{0:00}", lost);
	                // The percentage is rounded to a whole number before formatting, so it is
	                // always printed with ".0".
	                pcShieldLostLabel.text = string.Format("{0:0.0}%", Mathf.RoundToInt(lost / total * 100));
	            }
	            else
	            {
	                shieldLostLabel.text = generalStrings.GetString(73);
	                pcShieldLostLabel.text = generalStrings.GetString(73);
	            }

	            // Missiles fired is the starting count minus the missiles left.
	            missileFiresLabel.text = (displayedShip.MaxMissiles - displayedShip.Missiles).ToString();

	            repairsLabel.text = Mathf.RoundToInt(displayedShip.TotalRepairs).ToString();
	            totalDamageDoneLabel.text = Mathf.RoundToInt(displayedShip.WeaponDamageInflicted).ToString();

                // Captain name, XP gain and level progress show only for ships found in the
                // campaign fleet.
                bool validCampaign = fleetShip != null;

                captainNameLabel.enabled = validCampaign;
                XPGainLabel.enabled = validCampaign;
                levelProgressBar.enabled = validCampaign;
                
                if (validCampaign)
                {
                    captainNameLabel.text = displayedShip.CaptainsName;
					
					int flagshipXP = 0;
					if(displayedShip.IsFlagShip)
					{
						flagshipXP = CrewXP; 
					}
					else
					{
						flagshipXP = FleetXP;
					}
					
                    XPGainLabel.text = generalStrings.GetStringFormatted(58, flagshipXP.ToString()); 
 					
 					// Level progress comes from the fleet record's captain level and XP, not from
 					// the battle ship.
 					levelProgressBar.value = SkillsAgent.Instance.GetLevelProgressPC(fleetShip.captainLevel, fleetShip.captainXp);
                }
			}

		}
		
		void CreateShipButtons(List<ShipInfo> ship)
		{
			// Removes buttons left from an earlier call before adding new ones.
			foreach(var c in shipButtonGrid.GetChildList())
			{
				Destroy(c.gameObject);
			}
			
			for(int i = 0; i < ship.Count; i++)
			{
				// NPC, child and proxy ships get no button, but i stays the index into the full
				// list.
				if(!ship[i].IsNPC && !ship[i].IsChild && !ship[i].IsProxy)
				{
                    Debug.Log("Add ship button " + ship[i].ShipName);
					GameObject go = NGUITools.AddChild(shipButtonGrid.gameObject, shipButton.gameObject);
					var l = go.GetComponentInChildren<UILabel>();
					if(l != null)
					{
						l.text = ship[i].ShipName;
					}

                    var uiP = go.GetComponent<UIParameter>();
                    uiP.value = i;

                    // Each button routes its click to OnShipButtonClicked, which reads the stored
                    // index.
                    UIEventListener.Get(go).onClick += OnShipButtonClicked;
				}
			}
			
			shipButtonGrid.Reposition();
		}
    }
}
