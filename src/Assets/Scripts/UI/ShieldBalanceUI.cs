/*
 * Draws an IMGUI window where the player moves shield points between the active ship's six
 * sections. Setting Show to true copies the levels into local arrays in InputManager's draw order.
 * Each slider change is then spread over the other enabled sections so the total stays the same.
 * The Cancel and Done buttons go to InputStateController, and Apply maps the slots back and writes
 * the edited values to the ship's Shields through Rebalance. Start must run before Show is set,
 * since Start allocates the arrays.
 */
using System;
using System.Linq;
using UnityEngine;

public class ShieldBalanceUI : MonoBehaviour
{
    public GUISkin skin;
    public Texture2D seperatorTexture;

    private TextRepository generalStrings;
    private bool visible;
    private ShipInfo ship;

    private float[] shield;
    private float[] maxShield;
    /// <summary>
    /// Slider length as a fraction of the largest section maximum.
    /// </summary>
    private float[] width;
    /// <summary>
    /// Sections with their toggle on. Only these can be dragged or receive points from another
    /// slider.
    /// </summary>
    private bool[] allowAdjust;
    private string rechargeMessage;

    private void Start()
    {
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");

        width = new float[Shields.SHIELD_SECTIONS];
        shield = new float[Shields.SHIELD_SECTIONS];
        maxShield = new float[Shields.SHIELD_SECTIONS];
        allowAdjust = new bool[Shields.SHIELD_SECTIONS];
    }

    public InputStateShieldRedistribution InputStateController { get; set; }

    public bool Show
    {
        set
        {
            visible = value;
            if (value)
            {
                ship = BattleManager.Instance.ActiveShip;
                var shields = BattleManager.Instance.ActiveShip.Shields;
                for (int i = 0; i < Shields.SHIELD_SECTIONS; i++)
                {
                    // UI slot i holds Shields section ShieldSegmentDrawOrder[i].
                    shield[i] = shields.AllShieldLevels[InputManager.ShieldSegmentDrawOrder[i]];
                    maxShield[i] = shields.AllMaxShieldLevels[InputManager.ShieldSegmentDrawOrder[i]];
                }

                var maxShieldAll = maxShield.Max();

                for (int i = 0; i < Shields.SHIELD_SECTIONS; i++)
                {
                    // For example, maxima of 100 and 50 give widths of 1 and 0.5, so the sliders
                    // are 250 and 125 units long.
                    width[i] = maxShield[i] / maxShieldAll;
                    allowAdjust[i] = true;
                }

                var statusMessage = string.Empty;
                // The message reports one of three cases: no regeneration, regeneration blocked
                // because pending defence power plus bonus is below the threshold, or the recharge
                // rate to two decimals.
                if (!ship.Shields.canRegenerate)
                {
                    statusMessage = generalStrings.GetStringFormatted(214, generalStrings.GetString(73));
                }
                else if(ship.PendingDefencePower + ship.DefenceBonus < ship.Shields.regenerateThreshold)
                {
                    statusMessage = generalStrings.GetStringFormatted(214, generalStrings.GetString(215));
                }
                else
                {
                    statusMessage =generalStrings.GetStringFormatted(216,string.Format("{0:0.00}", ship.Shields.RechargeRate));
                }

                rechargeMessage = statusMessage;
            }
        }
    }

    private void OnGUI()
    {
        if (!visible)
            return;

        GUI.skin = skin;
        // The rectangles below are laid out in the 1920 by 1080 space passed to
        // GUIEx.BeginScaling.
        GUIEx.BeginScaling(1920f, 1080f);

        GUI.Window(842,
            new Rect(660, 320, 600, 420), _WindowFunc, generalStrings.GetString(182));

        // InputStateController must be assigned before either button is pressed.
        if (GUI.Button(new Rect(700, 775, 120, 50), generalStrings.GetString(24)))
        {
            InputStateController.OnCancel();
        }

        if (GUI.Button(new Rect(1100, 775, 120, 50), generalStrings.GetString(23)))
        {
            InputStateController.OnDone();
        }
        GUIEx.EndScaling();
    }

    private void _WindowFunc(int id)
    {
        GUI.skin = skin;
        GUI.DrawTexture(new Rect(100, 35, 460, 2), seperatorTexture);

        // The dragged slider is itself enabled, so subtracting one leaves the count of other
        // enabled sections that share the change.
        int maxAdjust = allowAdjust.Count(x => x == true) - 1;

        int y = 80;

        for (int i = 0; i < Shields.SHIELD_SECTIONS; i++)
        {
            GUI.Label(new Rect(10, y, 100, 30), generalStrings.GetString(26 + InputManager.ShieldSegmentDrawOrder[i] ));

            GUI.enabled = allowAdjust[i];
            float newShield = GUI.HorizontalSlider(new Rect(140, y + 5, 250 * width[i], 30), shield[i], 0, maxShield[i]);

            if (newShield != shield[i])
            {
                // amount is what the other sections must absorb: positive when the slider was
                // lowered, negative when raised. For example, lowering 50 to 40 with two enabled
                // partners that have room gives each one +5 in a single pass.
                var amount = shield[i] - newShield;
                var total = 0f;
                var iterations = 0;

                // Each pass splits what is left evenly and clips each share to the target's range
                // of 0 to its max. The loop ends when nothing is left or after 11 passes.
                while (!Mathf.Approximately(amount, 0))
                {
                    var a = amount / maxAdjust;
                    for (int j = 0; j < Shields.SHIELD_SECTIONS; j++)
                    {
                        if (j != i && allowAdjust[j])
                        {
                            var aa = a;

                            if (shield[j] + aa < 0)
                            {
                                aa = - shield[j];
                            }
                            else if (shield[j] + aa > maxShield[j])
                            {
                                aa = maxShield[j] - shield[j];
                            }

                            shield[j] += aa;
                            // total gathers what the partners actually took, and the dragged
                            // section then loses only that amount. This keeps the sum unchanged
                            // even when partners hit their limits.
                            total += aa;
                            amount -= aa;
                        }
                    }
                    if (++iterations > 10)
                        break;
                }

                //if our distribution loop did not succeed, make sure we don't lose any points
                shield[i] -= total;
            }
            
            GUI.enabled = true;

            allowAdjust[i] = GUI.Toggle(new Rect(400, y, 28, 28), allowAdjust[i], string.Empty);
            // Values are rounded for display; for example, 37.6 of 80 reads 38/80 (47%).
            GUI.Label(new Rect(375, y, 200, 30), string.Format("{0}/{1} ({2}%)", 
                Mathf.RoundToInt(shield[i]),
                Mathf.RoundToInt(maxShield[i]),
                Mathf.RoundToInt((shield[i] / maxShield[i]) * 100)));

            y += 40;
        }

        y += 10;
        GUI.Label(new Rect(50, y, 500, 30), rechargeMessage, skin.GetStyle("RechargeLabel"));

        y += 30;
        GUI.Label(new Rect(50, y, 500, 40), generalStrings.GetString(203), skin.GetStyle("HelpLabel"));
    }

    public void Apply()
    {
        // s[i] takes the UI slot converter[i]. This table must be the inverse of
        // InputManager.ShieldSegmentDrawOrder for values to land in the sections they were read
        // from.
        int[] converter = new int[6] { 4, 5, 0, 1, 2, 3 };
        float[] s = new float[Shields.SHIELD_SECTIONS];

        for (int i = 0; i < Shields.SHIELD_SECTIONS; i++)
        {
            s[i] = shield[converter[i]];
        }

        // Rebalance copies the values without clamping; the sliders and the distribution loop keep
        // each one between 0 and its max.
        BattleManager.Instance.ActiveShip.Shields.Rebalance(s);
    }

    public void OnChangeSlider()
    {
    }

    public void OnChangeToggle()
    {
    }
}
