/*
 * Draws an immediate-mode GUI tooltip box for the ship on the same object, stacking rows downward
 * from a running y offset: an optional status label, optional name, life points, optional shield
 * percentages, optional per-side damage modifiers, then an optional ability description. Display
 * must run in an OnGUI pass after Start has cached the ship and the string repository. Row colours
 * come from the good, medium and bad colours, picked by 0.66 and 0.33 thresholds.
 */
using UnityEngine;
using System.Text;

public class BattlefieldTooltip : MonoBehaviour
{

	public bool showShields;
    public bool showShipName;
    public int abilityDescriptionTextId;
    public bool showDamageModifiers;

	public Vector2 size = new Vector2(100, 100);
	public Color goodColor = new Color(0.509f, 0.788f, 0.631f);
	public Color mediumColor = new Color(0.99f, 0.866f, 0.533f);
	public Color badColor = new Color(0.96f, 0.47f, 0.482f);
	public int descriptionId = -1;

	/// <summary>
	/// Reused for every row by resetting Length to zero, so drawing builds no new builder per row.
	/// </summary>
	StringBuilder sb = new StringBuilder(100);

	ShipInfo ship;
	TextRepository generalStrings;

	//start array at 2 because we are doing clockwise order
    static int[] drawOrder = new int[] {2, 3, 4, 5, 0, 1};

	void Start() {
		ship = GetComponent<ShipInfo>();
		generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
	}

	public void Display(Vector2 pos)
	{
		GUIStyle style = GUI.skin.GetStyle("BattleTooltipLabel");
		GUI.enabled = true;
        // The description falls back from the text id, to the ship's own description, to empty
        // when neither is set.
        string desc = descriptionId != -1 ? generalStrings.GetString(descriptionId) : ship != null ? ship.Description : string.Empty;
		GUI.Box(new Rect(pos.x, pos.y, size.x, size.y), desc);
		// Running vertical offset below the box top; each drawn row adds its own height so later
		// rows stack beneath it.
		float y = 22;
		if (ship != null) {
            if (ship.IsStunned)
            {
                GUI.Label(new Rect(pos.x, pos.y + 10, size.x, 20), generalStrings.GetString(233), style);
            }
            else if (ship.IsDormant)
            {
                GUI.Label(new Rect(pos.x, pos.y + 10, size.x, 20), generalStrings.GetString(351), style);
            }

			if (showShipName) {
				GUI.Label (new Rect (pos.x + 5, pos.y + y, size.x - 10, 30), ship.ShipName, style);
				y += 30;
			}

			sb.Length = 0;
			// Life is rounded up, so 42.3 of 100 shows as "43/100"; a ratio of 0.7 picks
			// goodColor, 0.5 mediumColor and 0.2 badColor.
			sb.Append(Mathf.CeilToInt(ship.LifePoints).ToString());
			sb.Append("/");
			sb.Append(ship.MaxLifePoints.ToString());
			float pc = ship.LifePoints / ship.MaxLifePoints;
			GUI.color = pc > 0.66f ? goodColor : pc > 0.33f ? mediumColor : badColor;
			GUI.Label(new Rect(pos.x + 10, pos.y + y, size.x - 20, 20), sb.ToString(), style);
			y += 20f;

			if (showShields) {
	            for(int i = 0; i < Shields.SHIELD_SECTIONS; i++)
	            {
	                // drawOrder starts at 2, so iteration 0 shows side 2 and iteration 4 shows
	                // side 0; it needs at least Shields.SHIELD_SECTIONS entries, and each side's
	                // label is text id 26 plus its side index.
	                int side = drawOrder[i];
					
					sb.Length = 0;
                    sb.Append(generalStrings.GetString(26 + side));
					sb.Append(" : ");
	                pc = ship.Shields.GetShieldLevelPC(side);
					GUI.color = pc > 0.66f ? goodColor : pc > 0.33f ? mediumColor : badColor;
					// The percentage is truncated, so a level of 0.668 shows 66% while still
					// choosing goodColor.
					sb.Append(((int)(pc * 100f)).ToString());
					sb.Append("%");
					GUI.Label(new Rect(pos.x + 10, pos.y + y, size.x - 20, 15), sb.ToString(), style);
					y += 15;
	            }
			}

	        if (showDamageModifiers)
	        {
				// Reset here because the rows above leave GUI.color set to a status colour.
				GUI.color = Color.white;
				GUIStyle styleDamageModifiers = GUI.skin.GetStyle("BattleTooltipModifiersLabel");
				DamageModifier modifier = ship.GetComponent<DamageModifier>();
				if (modifier != null)
				{
					float modY = pos.y + y;
					GUI.Label(new Rect(pos.x + 15, modY, size.x, 15), generalStrings.GetString(223), styleDamageModifiers);
					modY += 18;

					// Only sides whose modifier differs from 1 get a row, so an all-neutral
					// component shows just the heading.
					if (modifier.front != 1)
					{
						ShowModifier(modifier.front, 30, pos.x + 15, ref modY, styleDamageModifiers);
					}
					if (modifier.rear != 1)
					{
						ShowModifier(modifier.rear, 31, pos.x + 15, ref modY, styleDamageModifiers);
					}
					if (modifier.left != 1)
					{
						ShowModifier(modifier.left, 28, pos.x + 15, ref modY, styleDamageModifiers);
					}
					if (modifier.right != 1)
					{
						ShowModifier(modifier.right, 29, pos.x + 15, ref modY, styleDamageModifiers);
					}
					if (modifier.top != 1)
					{
						ShowModifier(modifier.top, 26, pos.x + 15, ref modY, styleDamageModifiers);
					}
					if (modifier.bottom != 1)
					{
						ShowModifier(modifier.bottom, 27, pos.x + 15, ref modY, styleDamageModifiers);
					}
					// Converts the absolute modY back into an offset so the ability description
					// starts below the modifier rows, with 10 extra padding.
					y = modY - pos.y;
					y += 10;
				}
	        }

		}

        // display ability description if it is set
        GUI.color = Color.white;
        float descHeight = 0;
        // Ids of zero or below mean no description; the height is measured from the style so
        // wrapped text gets the room it needs.
        if (abilityDescriptionTextId > 0)
        {
            GUIContent cont = new GUIContent(generalStrings.GetString(abilityDescriptionTextId));
            descHeight = style.CalcHeight(cont, size.x-20);
            GUI.Label(new Rect(pos.x + 10, pos.y + y, size.x-20, descHeight), cont, style);            
        }
	}

	/// <summary>
	/// Writes one damage modifier row and advances the caller's y by 12 through the ref parameter.
	/// A modifier below 1 uses badColor and text id 225 with the reduction, so 0.75 gives 25;
	/// otherwise goodColor and id 224 with the increase, so 1.5 gives 50.
	/// </summary>
	private void ShowModifier(float modifier, int textID, float x, ref float y, GUIStyle style)
	{
		sb.Length = 0;
		sb.Append(generalStrings.GetString(textID));
		sb.Append(" : ");
		if (modifier < 1f)
		{
			GUI.color = badColor;
			sb.Append(generalStrings.GetStringFormatted(225, ((1f - modifier) * 100f).ToString()));
		}
		else
		{
			GUI.color = goodColor;
			sb.Append(generalStrings.GetStringFormatted(224, ((modifier - 1f) * 100f).ToString()));
		}
		Rect r = new Rect(x, y, size.x - 10, 20);
		GUI.Label(r, sb.ToString(), style);
		y += 12;
	}
}
