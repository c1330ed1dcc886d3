/*
 * Each frame, draws height guides for the ship: a vertical line to the grid plane height, a short
 * facing line on that plane, and small crosses at each grid level in between. A show flag, seeded
 * from showOnAwake in Start, turns off when a simulation or replay starts. It turns on when one
 * ends, when the opening cinematic completes or when a mission resumes. Map camera mode suppresses
 * drawing, and so do heights outside the arena when clipping is on.
 */
using UnityEngine;

public class ShipHeightVisualiser : EventReceiverBehaviour
{
    public bool showOnAwake = false;

    const float DIRECTION_LINE_LENGTH = 5f;

    public Material lineMaterial;


    Grid grid;

    bool show = false;

    /// <summary>
    /// When true, ships below zero or above BattleManager's arena height get no guides.
    /// </summary>
    public bool clipToBattleArenaHeight = true;

    void Start()
    {
        show = showOnAwake;

        if (lineMaterial == null)
        {
            Debug.LogWarning("WARNING! : ShipHeightVisualiser has no material!! : " + this.name);
        }

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnOpeningCinematicComplete, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartReplay, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndReplay, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);

        grid = FindObjectOfType<Grid>();
        if (grid == null)
        {
            Debug.LogError("ShipHeightVisualiser: No Grid found. Distaster will ensue!!");
        }
        
    }

    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            // Guarded by Exists so a destroy during shutdown does not reach a PubSub that is
            // already gone.
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public override void OnStartReplay()
    {
        show = false;
    }

    public override void OnEndReplay()
    {
        show = true;
    }

    public override void OnStartSimulation()
    {
        show = false;
    }

    public override void OnEndSimulation()
    {
        show = true;
    }

    public override void OnOpeningCinematicComplete()
    {
        show = true;
    }

    public override void OnResumingMission()
    {
        show = true;
    }
    
    void Update()
    {
        if (!show) return;
        if (CameraManager.Instance != null && CameraManager.Instance.ActiveMode == CameraMode.Map) { return; }

        Lines line = UnityEngine.Camera.main.GetLineRenderer(); ;
        Vector3 shipPos = transform.position;

        if (clipToBattleArenaHeight)
        {
            if (shipPos.y < 0 || shipPos.y > BattleManager.Instance.BattleAreaHeight)
            {
                return;
            }
        }

        if (lineMaterial != null && line != null)
        {
            // A ship level with the grid plane has nothing to show, so drawing stops before any
            // line.
            if (Grid.Y == shipPos.y) { return; }

            //y height line from ship to grid plane height
            line.DrawLine(lineMaterial, new Vector3(shipPos.x, Grid.Y, shipPos.z), shipPos);

            //short line indicating direction the ship is facing
            Vector3 extendedShipPos = shipPos;
            // Yaw in radians; sin goes to x and cos to z, so yaw 0 points along +z and yaw 90
            // gives an end point 5 units along +x.
            float degToRad = transform.eulerAngles.y * Mathf.Deg2Rad;
            extendedShipPos.z += Mathf.Cos(degToRad) * DIRECTION_LINE_LENGTH;
            extendedShipPos.x += Mathf.Sin(degToRad) * DIRECTION_LINE_LENGTH;
            extendedShipPos.y = Grid.Y;
            line.DrawLine(lineMaterial, new Vector3(shipPos.x, Grid.Y, shipPos.z), extendedShipPos);
            

            //draw the plus shapes up/down the grid heights (up if the ship is higher, down otherwise)
            float dir = Grid.Y < shipPos.y ? 1f : -1f;
            if (dir > 0)
            {
                // Crosses start one spacing past the plane and stop before the ship: plane at 0,
                // spacing 10 and ship at 25 give crosses at 10 and 20.
                for (float y = Grid.Y + Grid.GridPlaneSpacing; y < shipPos.y; y += Grid.GridPlaneSpacing)
                {
                    // Each cross is two 2-unit lines, one along x and one along z, centred on the
                    // ship's column.
                    line.DrawLine(lineMaterial, new Vector3(shipPos.x - 1, y, shipPos.z), new Vector3(shipPos.x + 1, y, shipPos.z));
                    line.DrawLine(lineMaterial, new Vector3(shipPos.x, y, shipPos.z - 1), new Vector3(shipPos.x, y, shipPos.z + 1));
                }
            }
            else
            {
                for (float y = Grid.Y - Grid.GridPlaneSpacing; y > shipPos.y; y -= Grid.GridPlaneSpacing)
                {
                    line.DrawLine(lineMaterial, new Vector3(shipPos.x - 1, y, shipPos.z), new Vector3(shipPos.x + 1, y, shipPos.z));
                    line.DrawLine(lineMaterial, new Vector3(shipPos.x, y, shipPos.z - 1), new Vector3(shipPos.x, y, shipPos.z + 1));
                }
            }
        }
    }
}
