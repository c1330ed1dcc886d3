using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Bottom bar listing the player's ships, with digit-key selection and previous/next buttons.
/// Layout is in 1920×1080 virtual coordinates.
/// </summary>
public class ShipSelector : EventReceiverBehaviour
{
    #region Constants

    private const int BUTTON_HEIGHT = 60;
    private const int BUTTON_WIDTH = 160;

    #endregion Constants

    #region Fields

    public Vector2 flagshipButtonSize;
    public Vector2 shipButtonSize;

    public GUIStyle buttonStyle;
    public GUIStyle activeShipStyle;
    public GUIStyle deadShipStyle;
    public GUIStyle nextButtonStyle;
    public GUIStyle prevButtonStyle;

    public Texture2D white;
    public Texture2D healthBarFullTexture;

    public Color goodHealthColor;
    public Color mediumHealthColor;
    public Color badHealthColor;
    public Color normalTextColor;
    public Color selectedTextColor;
    public Color backgroundColor;
    public Color selectedShipColor;

    /// <summary>
    /// Holds -1 when the active ship is not in the list.
    /// </summary>
    private int selectedShipIndx;
    private List<ShipInfo> ships;
    private List<Rect> buttonRect;
    /// <summary>
    /// Maps each bar slot to a shield section. The shield loop indexes it up to
    /// Shields.SHIELD_SECTIONS, so there must be at least that many entries.
    /// </summary>
    private static int[] drawOrder = new int[] { 2, 3, 4, 5, 0, 1 };
    private InputManager inputManager;
    private TextRepository generalStrings;
    private bool visible;
    private StringBuilder sb;
    /// <summary>
    /// Kept the same length and order as ships.
    /// </summary>
    private List<Rect> shipRegion;
    float t;

    #endregion Fields

    #region Methods

    private void Awake()
    {
        ships = new List<ShipInfo>();
        sb = new StringBuilder();
        shipRegion = new List<Rect>();
        visible = false;
    }
    // ----------------------------------------------------------------------
    // Initialize this instance to the state it needs to function.
    // ----------------------------------------------------------------------
    private void Start()
    {
        inputManager = FindObjectOfType<InputManager>();
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipCreated, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnChangeActiveShip, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnDronesDocked, this);
    }

    private void Update()
    {
        if (visible)
        {
            int i = 0;
            foreach (ShipInfo ship in ships)
            {
                // Ship i answers to digit key i+1, following list order.
                KeyCode key = (KeyCode)((int)KeyCode.Alpha1 + i);
                if (Input.GetKeyUp(key))
                {
                    if (ship.IsAlive)
                        Manager<PubSub>.Instance.Publish(GameEvent.OnShipSelectorShipChanged, ship);
                    else
                    {
                        // A dead ship cannot be selected, but its key still moves the camera to
                        // it.
                        CameraManager.Instance.Target = ship.transform;
                    }
                }

                i++;
            }
            
            // t drives the pulsing of damaged ships and only advances while the bar is visible.
            t += Time.deltaTime;
        }
    }

    private void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
            Manager<PubSub>.Instance.Unsubscribe(this);
    }

    public override void OnShipCreated(GameObject ship)
    {
        ShipInfo shipInfo = ship.GetComponent<ShipInfo>();

        // Do not list proxy ships nor child ships
        if (shipInfo.IsProxy || shipInfo.IsChild)
            return;

        // Do not allow the AI to select (for now).
        if (shipInfo.Faction == Faction.Player)
        {
            // A region is added with each ship to keep both lists aligned.
            ships.Add(shipInfo);
            shipRegion.Add(new Rect());
        }
    }

    public override void OnDronesDocked(GameObject droneSquadron)
    {
        int indx = ships.IndexOf(droneSquadron.GetComponent<ShipInfo>());
        // Removing an entry before the selection shifts the index down so it still names the same
        // ship.
        if (indx >= 0) { ships.RemoveAt(indx); shipRegion.RemoveAt(indx); if (indx < selectedShipIndx) selectedShipIndx--; }
    }

    public override void OnChangeActiveShip(ShipInfo ship)
    {
        selectedShipIndx = ships.IndexOf(ship);
    }

    /// <summary>
    /// Selects the next ship in the collection. If at the end of the collection,
    /// the first ship will be selected.
    /// </summary>
    /// 
    public void NextShip()
    {
        // At least one living ship guarantees the search loop below ends. If the current ship is
        // the only living one, the search wraps back to it.
        if (!ships.Exists(s => s.IsAlive))
            return;

        int indx = selectedShipIndx;
        do
        {
            indx++;
            indx %= ships.Count;
        }
        while (!ships[indx].IsAlive);

        Manager<PubSub>.Instance.Publish(GameEvent.OnShipSelectorShipChanged, ships[indx]);
    }

    /// <summary>
    /// Selects the previous ship in the collection. If at the beginning of
    /// the collection, the last ship in the collection will be selected.
    /// </summary>
    /// 
    public void PreviousShip()
    {
        if (!ships.Exists(s => s.IsAlive))
            return;

        int indx = selectedShipIndx;

        do
        {
            indx--;
            // Wrapping is done by hand because C# % can return a negative result.
            if (indx < 0)
                indx += ships.Count;
        }
        while (!ships[indx].IsAlive);

        Manager<PubSub>.Instance.Publish(GameEvent.OnShipSelectorShipChanged, ships[indx]);
    }

    /// <summary>
    /// Determines if the cooridnate is inside the control's buttons, as OnGUI draws them.
    /// </summary>
    /// <param name="pos">2d position in screen space coordinates.</param>
    /// <returns>True if it is inside.</returns>
    /// 
    public bool ButtonAtPoint(Vector2 pos)
    {
        int i = 0;

        if (!visible || ships.Count == 0)
            return false;

        // OnGUI's bar in 1920 x 1080: the ships' buttons side by side along the bottom, previous and next at its ends
        pos = new Vector2(pos.x * 1920 / Screen.width, pos.y * 1080 / Screen.height);
        // Must match OnGUI's layout. For example, with 4 ships the width is 240 and the bar starts
        // at 480.
        int width = Mathf.Min(1840 / ships.Count, 240);
        float start = (1920 - (width * ships.Count)) / 2;

        foreach (ShipInfo ship in ships)
        {
            Rect rect = ButtonRect(start, width, i);
            if (rect.Contains(pos))
                return true;

            i++;
        }

        // The previous and next buttons are each 40 px wide, at the two ends of the bar.
        return ButtonRect(0, 40, 0).Contains(pos) || ButtonRect(1920 - 40, 40, 0).Contains(pos);
    }

    public void Show() { visible = true; }
    public void Hide() { visible = false; }

    /// <summary>
    /// Called when rendering the GUI. Performs the ship selection panel drawing
    /// and user input handling.
    /// </summary>
    /// 
    private void OnGUI()
    {
        if (!visible)
            return;

        if (ships.Count == 0)
            return;

        GUIEx.BeginScaling(1920, 1080);

        // 1840 leaves 40 px at each end for the previous and next buttons. For example, 10 ships
        // get 184 px each, and fewer than 8 ships are capped at 240.
        int buttonWidth = 1840 / ships.Count;
        if (buttonWidth > 240)
            buttonWidth = 240;

        // Controls are disabled while input is blocked. This is reset after EndScaling.
        GUI.enabled = InputManager.AllowInput;

        GUI.color = normalTextColor;
        GUI.DrawTexture(new Rect(0, 1080 - 40, 1920, 1F), white);

        float startX = (1920 - (buttonWidth * ships.Count)) / 2;
        for (int i = 0; i < ships.Count; i++)
        {
            bool isPressed = DrawShipSelector(i, startX, 1080 - 40, buttonWidth, ships[i]);
            if (isPressed)
            {
                Manager<PubSub>.Instance.Publish(GameEvent.OnShipSelectorShipChanged, ships[i]);
            }

            startX += buttonWidth;
        }

        GUI.color = Color.white;
        
        if (GUI.Button(new Rect(0, 1080 - 40, 40, 40), string.Empty, prevButtonStyle))
        {
            PreviousShip();
        }
        
        if (GUI.Button(new Rect(1920 - 40, 1080 - 40, 40, 40), string.Empty, nextButtonStyle))
        {
            NextShip();
        }

        GUIEx.EndScaling();
        GUI.enabled = true;

        // GUI.tooltip is non-empty while a button's tooltip content (string 296) is hovered.
        if (!String.IsNullOrEmpty(GUI.tooltip))
        {
            inputManager.ShowTooltip();
        }
    }

    /// <summary>
    /// Draws information about a single ship.
    /// </summary>
    /// <param name="indx">The ship's index.</param>
    /// <param name="x">X coordinate position.</param>
    /// <param name="y">Y coordinate position.</param>
    /// <param name="width">Width of the draw area.</param>
    /// <param name="ship">The ship.</param>
    /// <returns>True if button is clicked.</returns>
    /// 
    private bool DrawShipSelector(int indx, float x, float y, float width, ShipInfo ship)
    {
        GUI.color = ship.IsAlive ? Color.white : Color.gray;

        // Clear and build the string
        sb.Length = 0;
        // Asterisks mark living ships that have not moved yet.
        if (ship.IsAlive && !ship.Moved)
            sb.Append("**");

        sb.Append((indx + 1).ToString());
        sb.Append(". ");
        sb.Append(ship.ShipName.ToUpper());
        if (ship.IsAlive && !ship.Moved)
            sb.Append("**");

        // Determine the button style
        GUIStyle style = buttonStyle;
        if (!ship.IsAlive)
            style = deadShipStyle;
        else
        {
            if(indx == selectedShipIndx)
                style = activeShipStyle;
        }

        // Below 90% hull the colour pulses between white and red on a two-second cycle.
        if (ship.IsAlive && ship.HealthPC < 0.9f)
            GUI.color = Color.Lerp(Color.white, Color.red, Mathf.PingPong(t, 1.0f));

        GUIContent content = new GUIContent(sb.ToString(), generalStrings.GetString(296));

        bool isPressed = GUI.Button(new Rect(x, y, width, 40), content, style);
        GUI.color = Color.white;

        // Draw the ship's type under the button's text
        GUI.Label(new Rect(x + 6, y + 18, 80, 20), ship.Description);

        // Draw shield health
        float w = (width - 82) / 6;
        float healthPC = 0;
        if (ship.Shields != null)
        {
            for (int i = 0; i < Shields.SHIELD_SECTIONS; i++)
            {
                int shieldId = drawOrder[i];
                healthPC = ship.Shields.GetShieldLevelPC(shieldId);

                Color color = goodHealthColor;
                if (healthPC < 0.33f)
                {
                    color = badHealthColor;
                }
                else if (healthPC < 0.66f)
                {
                    color = mediumHealthColor;
                }

                // w - 1 leaves a 1 px gap between segments.
                GUIEx.DrawColoredBar(x + (80 + (i * w)), y + 22, w - 1, 7, healthPC, color, backgroundColor);
            }
        }

        // Draw hull health bar
        healthPC = ship.LifePoints / ship.MaxLifePoints;
        Color c = goodHealthColor;
        if (healthPC < 0.33f)
        {
            c = badHealthColor;
        }
        else if (healthPC < 0.66f)
        {
            c = mediumHealthColor;
        }

        GUIEx.DrawColoredBar(x + 80, y + 32, width - 82, 5, healthPC, c, backgroundColor);

        if (selectedShipIndx == indx)
        {
            GUI.color = selectedShipColor;
            GUI.DrawTexture(new Rect(x, y, width, 1), white);
        }

        return isPressed;
    }

    // ----------------------------------------------------------------------
    // Draws a colored health bar in two pieces: one piece is good health,
    // the other piecs is the caution or bad color.
    // ----------------------------------------------------------------------
    private void DrawHealth(float x, float y, float width, float height, float level)
    {
        GUI.color = goodHealthColor;
        Rect destRect = new Rect(x, y, width * level, height);
        Rect texRect = new Rect(0, 0, level, 1);
        GUI.DrawTextureWithTexCoords(destRect, healthBarFullTexture, texRect);

        if (level < 1)
        {
            GUI.color = badHealthColor;
            destRect = new Rect(x + width * level, y, (1 - level) * width, height);
            texRect = new Rect(level, 0, 1 - level, 1);
            GUI.DrawTextureWithTexCoords(destRect, healthBarFullTexture, texRect);
            GUI.color = Color.white;
        }
    }

    private Rect ButtonRect(float left, int width, int idx)
    {
        Rect rect = new Rect();

        // Slot idx of the given width, measured from left, on the bottom 40 px strip.
        rect.Set(left + (idx * width), 1080 - 40, width, 40);

        return rect;
    }

    #endregion Methods
}
