using UnityEngine;

/// <summary>
/// Simple command to rotate a ship from its current Y axis rotation to a new one.
/// </summary>
public class ShipRotationAgent : MonoBehaviour, IBattleCommandExecutor
{
    /// <summary>
    /// Rotate the ship over this period of time.
    /// </summary>
    public float smooth = 0.3f;

    /// <summary>
    /// The maximum rotation speed in degrees/s.
    /// </summary>
    public float maxVelocity = 20f;

    /// <summary>
    /// If we are currently rotating
    /// </summary>
    private bool rotating;

    /// <summary>
    /// The desired Y axis rotation
    /// </summary>
    private float targetAngle;

    /// <summary>
    /// The velocity of the ship's Y axis rotation.
    /// </summary>
    private float velocity;

    #region IBattleCommandExecutor members

    public bool Complete
    {
        get;
        set;
    }

    /// <summary>
    /// Ship always resolves to the ShipInfo on this object, and assignments are ignored.
    /// </summary>
    public ShipInfo Ship
    {
        get { return GetComponent<ShipInfo>(); }
        set { }
    }

    #endregion

    #region Other methods

    /// <summary>
    /// Initialise this ship to rotate towards a target angle.
    /// </summary>
    public void RotateTo(float targetAngle)
    {
        rotating = true;
        velocity = 0;
        this.targetAngle = targetAngle;
        Complete = false;
    }

    #endregion

    #region IBattleCommandExecutor members

    public void Tick()
    {
        // Ticks before RotateTo, or after the target is reached, change nothing.
        if (!rotating)
        {
            return;
        }

        var angles = transform.eulerAngles;
        // A fixed 0.1 step is used instead of Time.deltaTime, so each Tick advances the same
        // amount whatever the frame rate.
        float y = Mathf.SmoothDampAngle(angles.y, targetAngle, ref velocity, smooth, maxVelocity, 0.1f);

        float diff = Mathf.Abs(Mathf.DeltaAngle(y, targetAngle));

        // The damping only approaches the target, so within 0.1 degrees the angle snaps to it
        // exactly.
        if (diff < 0.1f)
        {
            angles.y = targetAngle;
            rotating = false;
            Complete = true;
        }
        else
        {
            angles.y = y;
        }

        transform.eulerAngles = angles;
    }

    public void Cancel()
    {
    }

    #endregion

}
