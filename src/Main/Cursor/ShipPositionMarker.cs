/*
 * Draws a status overlay for the ShipInfo on the same object while a shared show flag is set:
 * OnGUI puts a text label above the ship with its description, stunned note and shield and hull
 * percentages, and LateUpdate traces a circle around it in the camera's view plane. PubSub events
 * flip the flag, hiding the overlay during simulation and replay and bringing it back at scenario
 * start and after simulation, replay or mission resume. Both draw paths skip work when hidden,
 * when no CameraManager exists, or in map camera mode.
 */
using UnityEngine;
using System.Text;
using System;
using Extensions;

[RequireComponent(typeof(ShipInfo))]
public class ShipPositionMarker : EventReceiverBehaviour
{
    #region Fields

    public Material inRangeMaterial;
    public Material outOfRangeMaterial;
    public Material lineOfFireMaterial;
    public GUISkin skin;

    public bool useTextDescription = false;

    bool show;

    // The ship associated with this widget.
    private ShipInfo ship;
    private Shields shields;

    // Caching locals
    private TextRepository generalStrings;

    private bool inRange;

    #endregion Fields

    #region Methods

    /// <summary>
    /// Awake.
    /// </summary>
    private void Awake()
    {
        ship = GetComponent<ShipInfo>();
        shields = GetComponent<Shields>();

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartReplay, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndReplay, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnScenarioStarting, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);

        show = false;
        // Starts visible only if a BattleManager exists and is in the planning phase.
        if (BattleManager.Instance != null)
            show = BattleManager.Instance.Phase == BattlePhase.Planning;

        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");
    }

    private void OnDestroy()
    {
        // Only unsubscribes when the PubSub manager still exists.
        if (Manager<PubSub>.Exists)
            Manager<PubSub>.Instance.Unsubscribe(this);
    }

    /// <summary>
    /// Shows the icon.
    /// </summary>
    /// 
    public void Show()
    {
        // A dead ship is never shown through this method; OnScenarioStarting sets the flag
        // directly without this check.
        if (ship.IsAlive)
            show = true;
    }

    /// <summary>
    /// Hide this object.
    /// </summary>
    /// 
    public void Hide()
    {
        show = false;
    }

    public override void OnScenarioStarting()
    {
        show = true;
    }

    public override void OnStartSimulation()
    {
        show = false;
    }

    public override void OnEndSimulation()
    {
        Show();
    }

    public override void OnResumingMission()
    {
        Show();
    }

    public override void OnStartReplay()
    {
        show = false;
    }

    public override void OnEndReplay()
    {
        Show();
    }

    private void OnGUI()
    {
        if (!show)
            return;

        if (CameraManager.Instance == null || CameraManager.Instance.ActiveMode == CameraMode.Map)
            return;

        GUI.skin = skin;

        // Offsetting along the camera's up by 1.5 times the exclusion radius keeps the label above
        // the ship on screen whatever the camera's rotation.
        Vector3 center = this.transform.position + (Camera.main.gameObject.transform.rotation * (Vector3.up * (ship.CollisionExclusionZoneRadius * 1.5f)));
        Vector3 centerScreen = Camera.main.WorldToScreenPoint(center);
        // A negative z means the point is behind the camera, so nothing is drawn.
        if (centerScreen.z < 0)
            return;

        // Screen points have their origin at the bottom left while GUI rects use the top left, so
        // y is flipped.
        centerScreen.y = Screen.height - centerScreen.y;
        StringBuilder sb = new StringBuilder(1024);
        if (ship.IsStunned)
        {
            sb.Append(ship.Description.ToUpper());
            sb.Append("  ");
            sb.AppendLine(generalStrings.GetString(233));
        }
        else
        {
            sb.AppendLine(ship.Description.ToUpper());
        }

        if (useTextDescription)
        {
            // For example, HealthPC 0.6 gives 0.6 * 4 = 2.4, which rounds to 2 and selects string
            // 117.
            int hcIndx = Mathf.RoundToInt(ship.HealthPC * 4);
            sb.AppendLine(generalStrings.GetString(115 + hcIndx)); //Text repository offset for these values
        }
        else if (shields != null)
        {
            sb.AppendLine(generalStrings.GetStringFormatted(75, Mathf.RoundToInt(shields.GetAllShieldLevelPC() * 100).ToString()));
            sb.AppendLine(generalStrings.GetStringFormatted(76, Mathf.RoundToInt(ship.HealthPC * 100).ToString()));
        }

        // The 200 by 100 rect is centred horizontally on the anchor and ends at it, so the text
        // sits above the point.
        GUI.Label(new Rect(centerScreen.x - 100, centerScreen.y - 100, 200, 100), sb.ToString(), "InRange");
    }

    private void LateUpdate()
    {
        if (!show)
            return;

        if (CameraManager.Instance == null || CameraManager.Instance.ActiveMode == CameraMode.Map)
            return;

        Quaternion inverseRot = Camera.main.gameObject.transform.rotation;
        Material material = inRangeMaterial;

        // The first segment runs from this label anchor down to the top of the circle.
        Vector3 center = this.transform.position + (inverseRot * (Vector3.up * (ship.CollisionExclusionZoneRadius * 1.5f)));
        Vector3 last = Vector3.zero;
        // Steps of 10 degrees from 0 to 360 inclusive give 37 points; the last matches the first,
        // closing the circle.
        for (int i = 0; i <= 360; i += 10)
        {
            Vector3 angle = Vector3.up;
            angle = angle.RotateZ(i * Mathf.Deg2Rad);
            // Rotating by the camera's rotation makes the circle face the viewer.
            last = inverseRot * (angle * ship.CollisionExclusionZoneRadius);
            last += this.transform.position;

            CameraEx.DrawLine(Camera.main, material, center, last);
            center = last;
        }
    }

    #endregion Methods
}
