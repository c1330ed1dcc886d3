using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The shortcut keys panel of the pause menu. Show lists the keys of the battle screen: the fixed keys of the
/// planning and simulation screens, the camera keys (CameraManager.config) and the command keys of the active
/// ship's commands (IUICommand.Shortcut), a row (ShortcutKeyWidget) for each: the key and what it does. Close hides it.
/// </summary>
public class ShortcutKeyUI : MonoBehaviour
{
    public UIGrid grid;
    public GameObject shortcutKeyWidgetPrefab;

    /// <summary>
    /// Each row holds the key text, then the action text. Show lists these rows first, in this
    /// order.
    /// </summary>
    private static readonly string[,] FixedKeys = {
        { "Return", "End turn" },
        { "Escape", "Pause menu" },
        { "F", "Focus on the active ship" },
        { "[", "Previous ship" },
        { "]", "Next ship" },
        { "V", "Show or hide weapon arcs" },
        { "P", "Show or hide ghosts" },
        { "Page Up", "Destination up a plane" },
        { "Page Down", "Destination down a plane" },
        { "Arrow keys", "Scroll the camera" },
        { "Space", "Pause or resume the simulation" }
    };

    public bool Visible { get; private set; }

    public void Show()
    {
        List<string> keys = new List<string>();
        List<string> actions = new List<string>();

        // keys and actions stay parallel: index i of each list is one row.
        for (int i = 0; i < FixedKeys.GetLength(0); i++)
        {
            keys.Add(FixedKeys[i, 0]);
            actions.Add(FixedKeys[i, 1]);
        }

        // Camera keys are left out when there is no CameraManager or config. A config entry with
        // KeyCode.None gets no row.
        if (CameraManager.Instance != null && CameraManager.Instance.config != null)
        {
            foreach (CameraManager.CameraConfig cfg in CameraManager.Instance.config)
            {
                if (cfg.shortcutKey != KeyCode.None)
                {
                    keys.Add(cfg.shortcutKey.ToString());
                    actions.Add(Words(cfg.mode.ToString()) + " camera");
                }
            }
        }

        ShipInfo ship = BattleManager.Instance != null ? BattleManager.Instance.ActiveShip : null;
        if (ship != null)
        {
            foreach (IUICommand command in ship.GetComponentsInChildren<IUICommand>())
            {
                if (command.Shortcut != KeyCode.None)
                {
                    keys.Add(command.Shortcut.ToString());
                    // The row text is the command's type name with "Command" removed:
                    // FireMissileCommand gives "Fire missile". Replace removes every occurrence,
                    // not only the suffix.
                    actions.Add(Words(command.GetType().Name.Replace("Command", string.Empty)));
                }
            }
        }

        // Rows from an earlier Show are removed so repeated calls don't stack them.
        foreach (Transform row in grid.GetChildList())
        {
            // Detaching first keeps the old rows out of Reposition, because Destroy only takes
            // effect at the end of the frame.
            row.parent = null; // out of the grid now: Destroy waits for the frame's end, Reposition below does not
            Destroy(row.gameObject);
        }
        for (int i = 0; i < keys.Count; i++)
        {
            NGUITools.AddChild(grid.gameObject, shortcutKeyWidgetPrefab).GetComponent<ShortcutKeyWidget>().Configure(keys[i], actions[i]);
        }
        grid.Reposition();

        gameObject.SetActive(true);
        Visible = true;
    }

    public void Hide()
    {
        Visible = false;
        gameObject.SetActive(false);
    }

    public void OnClose()
    {
        Hide();
    }

    void Update()
    {
        if (Visible && Input.GetKeyUp(KeyCode.Escape))
        {
            Hide();
        }
    }

    // "FireMissile" -> "Fire missile"
    private static string Words(string name)
    {
        // The extra 8 leaves room for the inserted spaces. The builder grows if more are needed.
        StringBuilder sb = new StringBuilder(name.Length + 8);
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            // The first character keeps its case. Every later capital gets a space and is lowered,
            // so "HUD" becomes "H u d".
            if (i > 0 && char.IsUpper(c))
            {
                sb.Append(' ');
                sb.Append(char.ToLowerInvariant(c));
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
}
