using UnityEngine;

/// <summary>
/// A fleet ship chosen for the next mission, and where it starts.
/// </summary>
public class StrikeGroupInfo
{
    public int shipId;
    public bool isFlagship;
    public Vector3 startPosition;

    /// <summary>
    /// Leaves shipId 0, isFlagship false and startPosition at the origin.
    /// </summary>
    public StrikeGroupInfo()
    {
    }

    public StrikeGroupInfo(int shipId, bool isFlagship, Vector3 startPosition)
    {
        this.shipId = shipId;
        this.isFlagship = isFlagship;
        this.startPosition = startPosition;
    }
}
