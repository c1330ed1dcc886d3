/*
 * Coordinates all AI brains of one faction through a round started by the team-update event.
 * ComputeMoves recounts this faction's missiles and clears last round's requests and reserved
 * positions. It then runs two phases: every brain selects a move, and target-seeking brains are
 * ordered by initiative and each given the lowest-scoring enemy before all brains execute. Scoring
 * adds distance and bearing, applies a strategy-specific adjustment, and penalises ships already
 * chosen by earlier brains. During execution, brains call back to reserve spaced-out positions
 * near a target, ask for missile allowance, and find safe or healing spots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIOverlord : EventReceiverBehaviour {

    /// <summary>
    /// A position reserved near TargetShip for Requester in the current round;
    /// GetLocationNearTarget keeps new positions clear of these.
    /// </summary>
    private class TargetInfo {
        public ShipInfo TargetShip;
        public ShipInfo Requester;
        public Vector3 assignedPosition;
    }

    public int FactionID;
    public int MaxMissilesInPlay;
    public AIStrategy Strategy;

    /// <summary>
    /// Target scores: lower is better, since _SelectAttackTargets takes the minimum. Distance and
    /// bearing each add their weight per unit or degree, and PointsPerAssignedTarget is added for
    /// each earlier brain that picked the same ship.
    /// </summary>
    public float PointsPerDistanceUnit = 1f;
    public float PointsPerDegree = 1f;
    public float PointsPerAssignedTarget = 10f;
    public float PointsForFlagship = 100f;
    public float PointsForWeakestEnemy = 100f;

    /// <summary>
    /// Scales the isolation bonus in CalculateSpatialTightness; tightnessFactor holds each team's
    /// mean pairwise ship distance, refreshed every round.
    /// </summary>
    public float PointsForSeperation = 0.75f;
    private Dictionary<int, float> tightnessFactor = new Dictionary<int, float>();

    /// <summary>
    /// Reset by CountMissiles each round and raised by each granted IsMissileFireAllowed request.
    /// </summary>
    private int missilesInPlay;
    private List<AIBrain> brains;
    private List<TargetInfo> assignedTargetLocations;
    private List<AIBrain> brainNeedsTarget;
    private ShipInfo[] enemyShips;
    private HeatMap3D heatMap;
    private AIOverloadDebug aiDebug;
    private int[] attackers;

    public bool IsWorking { get; private set; }

    public HeatMap3D HeatMap {
        get {
            return heatMap;
        }
    }

    void Awake() {
        assignedTargetLocations = new List<TargetInfo>();
        brainNeedsTarget = new List<AIBrain>();
        brains = new List<AIBrain>();
        heatMap = GetComponent<HeatMap3D>();
        aiDebug = GetComponent<AIOverloadDebug>();
    }

    private void Start() {
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartTeamUpdates, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipCreated, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
    }

    public void RegisterBrainRequestingTarget(AIBrain brain) {
        brainNeedsTarget.Add(brain);
    }

    /// <summary>
    /// Snaps the proposed point to the grid, then pushes it away from any position already reserved
    /// near the same target where the two ships' exclusion radii overlap. This repeats until a pass
    /// moves nothing or 16 passes have run. Each push is the overlap, at least 1, times a factor
    /// that grows 1.2 per pass. Example: radii 10 and 8 with points 12 apart give a first push of 6
    /// units. The final point is always reserved, even when the loop gives up.
    /// </summary>
    public Vector3 GetLocationNearTarget(
        ShipInfo target, ShipInfo requester, Vector3 proposedLocation) {
        
        int tryCount = 0;
        bool tryAgain = false;
        proposedLocation = Grid.Snap(proposedLocation);

        // Only ships that can pitch change altitude toward the target.
        if( proposedLocation.y != target.transform.position.y && requester.MaxPitch > 0 ) {
            proposedLocation = ChangePlane(requester, proposedLocation, target);
        }
        
        float elongateFactor = 1f;
        do {
            tryAgain = false;
            foreach (TargetInfo info in assignedTargetLocations) {
                if (info.TargetShip == target) {
                    float dist = Vector3.Distance(proposedLocation, info.assignedPosition);
                    float collisionDist
                        = requester.CollisionExclusionZoneRadius
                            + info.Requester.CollisionExclusionZoneRadius;

                    if (dist < collisionDist) {
                        Debug.LogWarning(requester.name+" too close to "+info.Requester);

                        // something is too close - move out a bit
                        Vector3 sep = (proposedLocation - info.assignedPosition);

                        // don't ever allow not moving at all
                        if (sep == Vector3.zero)
                            sep = UnityEngine.Random.onUnitSphere;

                        sep.Normalize();
                        float moveOutBy = Mathf.Max(1, collisionDist - dist) * elongateFactor;
                        sep *= moveOutBy;
                        proposedLocation += sep;
                        proposedLocation = Grid.Snap(proposedLocation);
                        tryAgain = true;
                    }
                }
            }

            tryCount++;
            elongateFactor *= 1.2f; // part of endless loop fix
            if (tryCount > 15) {
                Debug.LogError("breaking from GetLocationNearTarget to avoid endless loop");
                break;
            }
        } while (tryAgain);

        TargetInfo newLocationInfo = new TargetInfo();
        newLocationInfo.assignedPosition = proposedLocation;
        newLocationInfo.Requester = requester;
        newLocationInfo.TargetShip = target;
        assignedTargetLocations.Add(newLocationInfo);
        return proposedLocation;
    }

    /// <summary>
    /// True when every living brain ship has the given type; also true when no brains remain.
    /// </summary>
    public bool OnlyMyTypeRemains(ShipType shipType) {
        foreach (AIBrain brain in brains) {
            if (brain.Ship.IsAlive && brain.Ship.ShipType != shipType)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Delegates to the heat map, which is built from enemy weapon ranges in OnShipCreated.
    /// </summary>
    public Vector3 FindSafeLocation(AIBrain brain) {
        Vector3 closestSafeLocation =
            heatMap.FindClosestSafeLocation(brain.transform, brain.Ship.CollisionExclusionZoneRadius);
        return closestSafeLocation;
    }

    /// <summary>
    /// Picks the healer nearest the brain and returns whichever of two points is closer: the one at
    /// the healer's exclusion radius off its port side or off its starboard side. facingDirection
    /// is set to the healer's yaw.
    /// </summary>
    public Vector3 FindHealLocation(AIBrain brain, NautilidHealingAgent healingAgent, out float facingDirection) {
        ShipInfo ship = (from x in healingAgent.Healers
                         orderby Vector3.Distance(brain.transform.position, x.transform.position)
                         select x).FirstOrDefault();

        facingDirection = ship.transform.eulerAngles.y;

        Vector3 port = ship.transform.position + (-ship.transform.right) * ship.CollisionExclusionZoneRadius;
        Vector3 starboard = ship.transform.position + (ship.transform.right) * ship.CollisionExclusionZoneRadius;

        float disToPort = Vector3.Distance(brain.transform.position, port);
        float disToStarboard = Vector3.Distance(brain.transform.position, starboard);

        Vector3 healLocation = Vector3.zero;
        if (disToPort < disToStarboard) {
            healLocation = port;
        } else {
            healLocation = starboard;
        }
        return healLocation;
    }

    /// <summary>
    /// Grants a volley only while the total stays strictly under MaxMissilesInPlay, and books it at
    /// once. Example: with a cap of 6 and 3 in play, a request of 3 is denied because 6 is not
    /// under 6, while a request of 2 is granted and leaves 5.
    /// </summary>
    public bool IsMissileFireAllowed(int limit) {
        Debug.Log("Missile in play test "+missilesInPlay);
        if (missilesInPlay + limit < MaxMissilesInPlay) {
            missilesInPlay += limit;
            Debug.Log("OK");
            return true;
        }
        Debug.Log("denied!");
        return false;
    }

    private void OnDestroy() {
        if (Manager<PubSub>.Exists) {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    #region Events

    public override void OnStartTeamUpdates(int round) {
        ComputeMoves();
    }

    /// <summary>
    /// Own-faction ships with a brain are enlisted and pointed at this overlord; armed ships of any
    /// other faction add a heat region sized to their longest weapon range.
    /// </summary>
    public override void OnShipCreated(GameObject ship) {
        ShipInfo create = ship.GetComponent<ShipInfo>();
        if (create.Faction == FactionID) {
            AIBrain brain = create.GetComponent<AIBrain>();
            if (brain != null) {
                brains.Add(brain);
                brain.Overlord = this;
            }
        } else if (heatMap != null && create.Weapons != null && create.Weapons.Count > 0) {
            // add a heat area for weapons
            heatMap.AddHeatRegion(ship.transform, create.Weapons.Max(x => x.WeaponRange));
        }
        // update AI debug after possible changes to brain
        if (aiDebug != null) {
            aiDebug.Brains = brains;
        }
    }

    /// <summary>
    /// Mirrors OnShipCreated: own losses leave the brain list, and other ships drop their heat
    /// region.
    /// </summary>
    public override void OnShipDestroyed(ShipDestroyedEventArgs e) {
        ShipInfo destroyed = e.Victim;
        if (destroyed.Faction == FactionID) {
            brains.Remove(destroyed.Brain);
        } else if (heatMap != null) {
            heatMap.RemoveHeatRegion(destroyed.transform);
        }
        // update AI debug after possible changes to brain
        if (aiDebug != null) {
            aiDebug.Brains = brains;
        }
    }

    public override void OnResumingMission() {
        // RemoveAll returns the number of items removed
        int count = brains.RemoveAll(x => !x.Ship.IsAlive);
        Debug.LogFormat("removed : {0}", count);
    }

    #endregion

    /// <summary>
    /// Counts every Missile in the scene that was launched from a ship of this faction.
    /// </summary>
    private void CountMissiles() {
        missilesInPlay = 0;
        Missile[] activeMissiles = FindObjectsOfType(typeof(Missile)) as Missile[];
        foreach (Missile missile in activeMissiles) {
            if (missile.Launcher != null
                && missile.Launcher.Ship != null
                && missile.Launcher.Ship.Faction == FactionID) {
                missilesInPlay++;
            }
        }
    }

    // called from subscribed event OnStartTeamUpdates
    public void ComputeMoves() {
        // With no brains the round is skipped and IsWorking is left unchanged.
        if (brains == null || brains.Count == 0)
            return;

        IsWorking = true;
        CountMissiles();
        // Requests and reserved positions only last one round, so both are emptied before brains
        // run again.
        brainNeedsTarget.Clear();

        if (assignedTargetLocations.Count > 0) {
            assignedTargetLocations.Clear();
        }

        StartCoroutine(_DoAI());
    }

    private IEnumerator _DoAI() {
        yield return StartCoroutine(_SelectMoves());
        yield return StartCoroutine(_SelectLocations());
        IsWorking = false;
    }

    /// <summary>
    /// Team tightness is computed for team ids 0 to 2 before brains score targets. Brains start
    /// 0.13 s apart, and the loop then polls every 0.13 s until none reports IsThinking.
    /// </summary>
    private IEnumerator _SelectMoves() {
        yield return new WaitForSeconds(.13f);
        for (int i = 0; i < 3; i++) {
            CalculateEnemyTightnessFactor(i);
        }
        yield return new WaitForSeconds(.13f);
        
        // ask all others how they feel
        foreach (AIBrain brain in brains) {
            StartCoroutine(brain.SelectMove());
            yield return new WaitForSeconds(.13f);
        }

        // wait until all are done
        int thinking = 0;
        do {
            yield return new WaitForSeconds(.13f);

            // how many are thinking
            thinking = 0;
            foreach (AIBrain brain in brains) {
                if (brain.IsThinking)
                    thinking++;
            }

        } while (thinking > 0);
    }

    private IEnumerator _SelectLocations() {
        enemyShips = BattleManager.Instance.GetAllNonAllyShips(FactionID);
        yield return StartCoroutine(_SelectAttackTargets());

        // Brains that registered for a target were already started by _SelectAttackTargets; the
        // rest, such as escaping ships, start here.
        foreach (AIBrain brain in brains) {
            if (!brainNeedsTarget.Contains(brain)) {
                StartCoroutine(brain.ExecuteMove());
            }
        }

        // wait a bit for things to get rolling
        yield return new WaitForSeconds(1f);

        // now, wait for the whole brain set to finish
        int thinking = 0;
        do {
            yield return new WaitForFixedUpdate();
            thinking = 0;
            foreach (AIBrain brain in brains) {
                if (brain.IsThinking)
                    thinking++;
            }
        } while (thinking > 0);
    }

    /// <summary>
    /// Lowest Initiative picks first. Scores are computed one brain per frame, then each brain
    /// takes the enemy with the smallest score, the first index on ties. Example: A scores [50, 55]
    /// and B [52, 60]; A takes enemy 0, B's row becomes [62, 60] with the default penalty, so B
    /// takes enemy 1.
    /// </summary>
    private IEnumerator _SelectAttackTargets() {
        List<float[]> points = new List<float[]>();

        brainNeedsTarget =
            (from x in brainNeedsTarget
             orderby x.Initiative
             select x).ToList();
        for (int brainIndex = 0; brainIndex < brainNeedsTarget.Count; brainIndex++) {
            points.Add(CalculatePoints(brainNeedsTarget[brainIndex], enemyShips));
            yield return new WaitForSeconds(.016f); // roughly one frame (60/sec)
        }

        for (int brainIndex = 0; brainIndex < brainNeedsTarget.Count; brainIndex++) {
            float min = points[brainIndex].Min();
            // Score indexes match enemyShips because CalculatePoints fills them in that order.
            int attackIndex = Array.IndexOf(points[brainIndex], min);
            brainNeedsTarget[brainIndex].SetTarget(enemyShips[attackIndex]);
            StartCoroutine(brainNeedsTarget[brainIndex].ExecuteMove());

            // adjust the penalty for all following brains so they don't target same ship
            for (int i = brainIndex + 1; i < brainNeedsTarget.Count; i++) {
                points[i][attackIndex] += PointsPerAssignedTarget;
            }
        }
    }

    /// <summary>
    /// The base score is distance plus bearing off the brain's nose. Pirate multiplies a flagship's
    /// score by PointsForFlagship, Alien subtracts a bonus for below-average life, and Remnant
    /// subtracts a bonus for ships far from their allies.
    /// </summary>
    private float[] CalculatePoints(AIBrain brain, ShipInfo[] enemy) {
        float[] points = new float[enemy.Length];
        int index = 0;

        // The life range comes from the enemyShips field, the same array _SelectAttackTargets
        // passes in.
        float minLife = enemyShips.Min(x => x.LifePoints);
        float maxLife = enemyShips.Max(x => x.LifePoints);

        foreach (ShipInfo ship in enemy) {
            float calcPoints = 0f;

            float dist = Vector3.Distance(brain.transform.position, ship.transform.position);
            calcPoints = dist * PointsPerDistanceUnit;

            Vector3 vec = ship.transform.position - brain.transform.position;
            float angle = Vector3.Angle(vec, brain.transform.forward);
            calcPoints += angle * PointsPerDegree;

            if (Strategy == AIStrategy.Pirate) {
                if (ship.IsFlagShip) {
                    calcPoints *= PointsForFlagship;
                }
            } else if (Strategy == AIStrategy.Alien) {
                calcPoints -= CalculateWeaknessFactor(ship, minLife, maxLife);
            } else if (Strategy == AIStrategy.Remnant) {
                calcPoints -= CalculateSpatialTightness(ship);
            }
            points[index++] = calcPoints;
        }
        return points;
    }

    /// <summary>
    /// The bonus falls linearly from PointsForWeakestEnemy at the lowest life to 0 at the midpoint
    /// of the range, and is 0 at or above it. Example: life 20 to 100 gives a midpoint of 60, and a
    /// ship with 40 gets 1 - 20/40 = 0.5, so 50 points.
    /// </summary>
    private float CalculateWeaknessFactor(ShipInfo enemy, float min, float max) {
        float avg = (min + max) / 2f;
        if (enemy.LifePoints < avg) {
            float weaknessMultiplier = 1 - (enemy.LifePoints - min) / (avg - min);
            weaknessMultiplier *= PointsForWeakestEnemy;
            return weaknessMultiplier;
        }
        return 0f;
    }

    /// <summary>
    /// Ratio of the ship's distance to its nearest ally over its faction's mean spacing, times
    /// PointsForSeperation. Example: a mean of 100 and a nearest ally at 200 give 1.5. A faction of
    /// fewer than two ships has factor 0, so the float.MaxValue distance is never used.
    /// </summary>
    private float CalculateSpatialTightness(ShipInfo s) {
        float distToClosestAlly = DistanceToClosestAlly(BattleManager.Instance.AllFactionShips(s.Faction), s);
        if (tightnessFactor[s.Faction] > 0f) {
            float pc = distToClosestAlly / tightnessFactor[s.Faction];
            return pc * PointsForSeperation;
        }
        return 0f;
    }

    /// <summary>
    /// The grid rounding of y survives only when both ships share an altitude. Otherwise the point
    /// is placed at the ship's altitude, moved at most 10 units toward the target's. Example: ship
    /// at 0 and target at 25 give 10; a target at -4 gives -4.
    /// </summary>
    private Vector3 ChangePlane(ShipInfo ship, Vector3 proposedLocation, ShipInfo target) {
        proposedLocation.y =
            Mathf.Round(proposedLocation.y / Grid.GridPlaneSpacing)
                * Grid.GridPlaneSpacing;

        float targetAltitude = target.transform.position.y;
        float shipAltitude = ship.transform.position.y;
        if (targetAltitude == shipAltitude)
            return proposedLocation;

        float altitudeChange = 0f;
        if (targetAltitude < shipAltitude) {
            altitudeChange = Mathf.Max(-10f, targetAltitude - shipAltitude);
        } else {
            altitudeChange = Mathf.Min(10f, targetAltitude - shipAltitude);
        }
        proposedLocation.y = shipAltitude + altitudeChange;
        return proposedLocation;
    }

    /// <summary>
    /// Stores the mean distance over all n(n-1)/2 ship pairs of the team. Example: three ships with
    /// pair distances 10, 20 and 30 give 60 / 3 = 20.
    /// </summary>
    private void CalculateEnemyTightnessFactor(int teamId) {
        List<ShipInfo> allShips = BattleManager.Instance.AllFactionShips(teamId);
        if (allShips.Count < 2) {
            tightnessFactor[teamId] = 0f;
            return;
        }
        float distBetweenSum = 0;
        for (int i = 0; i < allShips.Count - 1; i++) {
            for (int j = i + 1; j < allShips.Count; j++) {
                float distToClosestAlly = Vector3.Distance(allShips[i].transform.position, allShips[j].transform.position);
                distBetweenSum += distToClosestAlly;
            }
        }
        float avgDistBetween = distBetweenSum / (allShips.Count * (allShips.Count - 1) / 2f);
        tightnessFactor[teamId] = avgDistBetween;
    }

    /// <summary>
    /// Skips the target itself by ShipId; returns float.MaxValue when there is no other ship.
    /// </summary>
    private float DistanceToClosestAlly(List<ShipInfo> enemies, ShipInfo target) {
        float distance = float.MaxValue;
        Vector3 pos = target.transform.position;
        for (int i = 0; i < enemies.Count; i++) {
            if (enemies[i].ShipId == target.ShipId)
                continue;

            float dist = Vector3.Distance(pos, enemies[i].transform.position);
            if (dist < distance) {
                distance = dist;
            }
        }
        return distance;
    }
}
