using System;
using UnityEngine;

/// <summary>
/// One objective of a scenario: its type, its description (a text id of data/objectivestrings.txt, or -1 for the
/// type's default text), the ship or NPC it concerns, the waypoints or zone, how many rounds it lasts, and the
/// index of the objective that follows on success and on failure (-1: the battle ends).
/// </summary>
[Serializable]
public class MissionObjective
{
    public MissionObjectiveType missionType;
    public int descriptionTextId = -1;
    public int targetId;
    public int expireRounds;
    public int onSuccess = -1;
    public int onFailure = -1;
    public Vector3[] waypoints;
    public bool flagshipOnly;
    public float zoneSize;
}
