/*
 * Lets the player pick a point in 3D with a spawned Cursor3D: holding the left mouse drags it, the
 * up and down buttons move it 10 units in height, and OK passes its position to Callback.
 * Callback.LocationChanged decides whether the cursor is Valid, and that gates OK. Move makes this
 * state its own callback, so an area of effect marker follows the cursor and its missile command
 * is retargeted on OK. Cancel or Escape puts a moved marker back. After done is set, the next
 * ProcessCommand destroys the cursor and returns to ChooseAction.
 */
using UnityEngine;

/// <summary>
/// used when the player chooses a 3d location, for bomb placement or missile aiming
/// </summary>
public class InputStateChoose3DLocation : InputState, I3DLocationSelectedCallback
{
    public GameObject Cursor3DPrefab;

    // the saved cursor location from the previous frame. We only move the target ring when it
    // actually changes.
    private Vector3 last3DCursorLocation;

    // input state machine
    private bool ready;

    // external systems
    public UIWidget changePlaneRegion;

    //state for moving markers
    private AreaOfEffectMarker marker;
    /// <summary>
    /// Marker position captured in Move and restored on Cancel or Escape.
    /// </summary>
    private Vector3 initalMarkerLocation;

    /// <summary>
    /// Called by every cursor move and by OK. It must be set before the state runs, either by the
    /// caller or by Move.
    /// </summary>
    public I3DLocationSelectedCallback Callback { get; set; }

    public Cursor3D Cursor { get; private set; }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void EnterState()
    {
        inputManager.ShowCommandButtons = false;
        inputManager.ShowShipSelector = false;

        marker = null;
        // The first ProcessCommand after entering is swallowed through ready, so the command that
        // opened this state does not also move the cursor.
        ready = false;
        done = false;
    }

    /// <summary>
    /// Set by OK, Cancel or Escape, but only ProcessCommand acts on it. A button press in PresentUI
    /// therefore ends the state on the following command.
    /// </summary>
    private bool done ;
    private Rect okRect;
    private Rect cancelRect;
    
    public override void PresentUI()
    {
        GUIEx.BeginScaling(1920,1080);
        if (inputManager.Button(inputManager.upButton, ""))
        {
            ChangeCursorHeight(10f);
        }
        if (inputManager.Button(inputManager.downButton, ""))
        {
            ChangeCursorHeight(-10f);
        }
        GUIEx.EndScaling();
        // These rects are in unscaled screen pixels because they come after EndScaling. On
        // 1920x1080, x is 960 and y is 756, so OK spans 1060 to 1210 and Cancel spans 710 to 860.
        float x = Screen.width / 2;
        float y = Screen.height * 0.7f;
        okRect = new Rect(x+100, y, 150, 50);
        GUI.enabled = Cursor.Valid;
        if (GUI.Button(okRect, "OK"))
        {
            Callback.LocationSelected(Cursor.transform.position);
            done = true;
        }
        GUI.enabled = true;
        cancelRect = new Rect(x - 250, y, 150, 50);
        if (GUI.Button(cancelRect,"Cancel"))
        {
            if (marker != null)
                marker.transform.position = initalMarkerLocation; // a moved marker goes back where it was
            done = true;
        }

    }

    public override void ProcessCommand(InputCommandData command)
    {
        if (!ready)
        {
            ready = true;
            return;
        }

        bool mouseOverUI = MouseOverUIElement();
        // The cursor only follows the mouse while the button is held outside the OK and Cancel
        // rects and the change-plane widget. The callback is consulted only when the position
        // actually changed.
        if (Input.GetMouseButton((int)MouseButton.Left) && !mouseOverUI)
        {
            Cursor.UpdatePosition();
            if (Cursor.transform.position != last3DCursorLocation)
            {
                Cursor.Valid = Callback.LocationChanged(Cursor.transform.position);
                last3DCursorLocation = Cursor.transform.position;
            }
        }
 
        // keyboard input
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (marker != null)
                marker.transform.position = initalMarkerLocation;
            done = true;
        }

        if (done)
        {
            // finish 3d location choice
            Destroy(Cursor.gameObject);
            inputManager.SetState(InputContext.ChooseAction);
        }
    }

    public void Init(Vector3 startPos, float targetSize)
    {
        GameObject cursor = Instantiate(Cursor3DPrefab) as GameObject;
        cursor.transform.position = startPos;
        cursor.transform.localScale = new Vector3(targetSize, targetSize, targetSize);
        Cursor = cursor.GetComponent<Cursor3D>() ;
    }

    public void Move(AreaOfEffectMarker marker)
    {
        initalMarkerLocation = marker.transform.position;
        // This state's own LocationChanged moves the marker, and its LocationSelected updates the
        // launcher's missile command.
        Callback = this;
        Init(marker.transform.position, 1f);
        this.marker = marker;
        Cursor.ShowLine(marker.Launcher.transform.position);
    }

    // 3d location choose callback interface ---------------------------------- 
    public bool LocationChanged(Vector3 pos)
    {
        // only used for when we are repositioning markers in the UI editor
        if (marker != null)
        {
            marker.transform.position = pos;
        }
        return Cursor.Valid;
    }

    public void LocationSelected(Vector3 target)
    {
        BattleManager.Instance.UpdateLaunchMissileCommandLocation(marker.Launcher, target);
    }

    // Internal Methods -----------------------------------------------------------------

    private bool MouseOverUIElement()
    {
        Vector3 pos =  Input.mousePosition;
        // Input.mousePosition counts y up from the bottom, while GUI rects count down from the
        // top, so y is flipped before the rect tests.
        pos.y = Screen.height - pos.y;
        if ( okRect.Contains(pos) || cancelRect.Contains(pos))
            return true;
        if (UICamera.hoveredObject == changePlaneRegion.gameObject)
            return true;
        return false;
    }

    private void ChangeCursorHeight(float deltaY)
    {
        Vector3 pos = Cursor.transform.position;
        pos.y += deltaY;
        // Height is clamped to the range 0 to Grid.ActiveGrid.height. For example, with a height
        // of 50 and y at 45, a +10 step ends at 50.
        if (pos.y < 0)
            pos.y = 0;
        if (pos.y > Grid.ActiveGrid.height)
            pos.y = Grid.ActiveGrid.height;
        Cursor.transform.position = pos;
        Cursor.Valid = Callback.LocationChanged(pos);
    }
}
