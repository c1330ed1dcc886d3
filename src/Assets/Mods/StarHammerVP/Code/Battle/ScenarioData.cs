using System;
using UnityEngine;

namespace CalriVik.SerializableEntities
{
    /// <summary>
    /// A battle scenario as read by ScenarioLoader: a campaign mission or a skirmish location. Holds the grid
    /// size, the objectives, the AI strategy, the dialogue, the mist lines and mines, where the player's fleet
    /// starts, the enemy waves and NPC ships, and the opening camera (zero: behind the first player ship).
    /// </summary>
    [Serializable]
    public class ScenarioData
    {
        public string scenarioID;
        public int gridSize;
        public MissionObjective[] missionObjectives;
        public AIStrategy AIStrategy;
        public Conversation[] conversations;
        public SprayLine[] sprayLines;
        public Vector3[] mines;
        public Vector3 playerFleetStartingPosition;
        public float playerFleetStartingAngle;
        public ShipStartingPosition[] enemyStartingPosition;
        public NPCStartingPosition[] npcShipStartingPosition;
        public Vector3 cameraStartPosition;
        public Vector3 cameraStartRotation;
    }
}
