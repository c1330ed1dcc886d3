/*
 * Pops up a ship detail panel. Show grows the panel from 1% scale while filling in the hull, the
 * ability text and the six side labels. Once fully grown, it moves two orthographic cameras to
 * frame the ship from the side and from above. The ship's mesh objects are moved to the "ShipInfo"
 * layer for those views, and their old layers are kept in storedMasks. OnHide shrinks the panel,
 * restores those layers, hides the panel and both cameras, and sets input back to ChooseAction.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
public class ShipDisplayUI : MonoBehaviour
{
	public UILabel shipTypeLabel;
	public UILabel shipDescriptionLabel;
	public UILabel hullLabel;
	public UILabel leftLabel;
	public UILabel rightLabel;
	public UILabel frontLabel;
	public UILabel rearLabel;
	public UILabel topLabel;
	public UILabel bottomLabel;

	public UITexture sideViewTexture;
	public UITexture topViewTexture;

    public Camera sideCamera;
    public Camera topCamera;

	public Color goodColor;
    public Color badColor;

	private InputManager inputManager;
	private TextRepository generalStrings;
	/// <summary>
	/// Holds each ship mesh object's original layer. ConfigureLayers fills it and _Hide writes the
	/// layers back and empties it.
	/// </summary>
	private Dictionary<MeshRenderer, int> storedMasks;

    private void Start()
    {
        inputManager = FindObjectOfType<InputManager>();
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");

        storedMasks = new Dictionary<MeshRenderer, int>();

        sideCamera.gameObject.SetActive(false);
        topCamera.gameObject.SetActive(false);

		gameObject.SetActive(false);
    }

    public void Show(ShipInfo ship)
    {
		gameObject.SetActive(true);
		// Starts almost invisible so that _Show can grow it.
		transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		
		StartCoroutine(_Show(ship));
    }

	IEnumerator _Show(ShipInfo ship)
	{
		var bt = ship.GetComponent<BattlefieldTooltip>();

		shipTypeLabel.text = ship.Description;
		// Hull is rounded up, so 12.2 of 40 shows "13/40". Color.Lerp clamps HealthPC to 0..1 to
		// blend from bad to good colour.
		hullLabel.text = string.Format("{0}/{1}", Mathf.CeilToInt(ship.LifePoints), ship.MaxLifePoints);
		hullLabel.color = Color.Lerp(badColor, goodColor, ship.HealthPC);

		// An id of zero or below means no ability text, so the label is blanked.
		if (bt.abilityDescriptionTextId > 0)
		{
			shipDescriptionLabel.text = generalStrings.GetString(bt.abilityDescriptionTextId);
		}
		else
		{
			shipDescriptionLabel.text = string.Empty;
		}

		ConfigureText(bt, ship);

		// t rises by 5 × deltaTime per frame, so the grow takes about 0.2 s. The loop stops before
		// drawing t ≥ 1, so the scale is then set to exactly one.
		float t = 0.01f;
		while (t < 1f)
		{
			transform.localScale = new Vector3(t, t, t);
			yield return new WaitForEndOfFrame();
			t += Time.deltaTime * 5;
		}

		transform.localScale = Vector3.one;

		// The cameras and layers are set only after the grow finishes.
		ConfigureCameras(ship);
	}

	void ConfigureText(BattlefieldTooltip bt, ShipInfo ship)
	{
		// Shields win over damage modifiers. When neither flag is set, all six labels are cleared.
		if (bt.showShields)
		{
			SetShield(leftLabel, ship, Quadrant.Port);
			SetShield(rightLabel, ship, Quadrant.Starboard);
			SetShield(topLabel, ship, Quadrant.Top);
			SetShield(bottomLabel, ship, Quadrant.Bottom);
			SetShield(frontLabel, ship, Quadrant.Fore);
			SetShield(rearLabel, ship, Quadrant.Aft);
		}
		else if (bt.showDamageModifiers)
		{
			var modifier = ship.GetComponent<DamageModifier>();

			SetModifier(leftLabel, modifier.left);
			SetModifier(rightLabel, modifier.right);
			SetModifier(topLabel, modifier.top);
			SetModifier(bottomLabel, modifier.bottom);
			SetModifier(frontLabel, modifier.front);
			SetModifier(rearLabel, modifier.rear);
		}
		else
		{
			leftLabel.text = string.Empty;
			rightLabel.text = string.Empty;
			topLabel.text = string.Empty;
			bottomLabel.text = string.Empty;
			frontLabel.text = string.Empty;
			rearLabel.text = string.Empty;
		}
	}

	void SetShield(UILabel label, ShipInfo ship, Quadrant q)
	{
		// The Quadrant value is used directly as the index into the shield arrays, so the enum
		// order must match the array order.
		var i = (int)q;

		// A level of 37.6 of a maximum of 50 at 0.752 shows "38/50" and then "(75%)" on the next
		// line.
		label.text = string.Format("{0}/{1}\n({2}%)",
		                           Mathf.RoundToInt(ship.Shields.AllShieldLevels[i]),
		                           ship.Shields.AllMaxShieldLevels[i],
		                           Mathf.RoundToInt(ship.Shields.GetShieldLevelPC(i) * 100));
		label.color = Color.Lerp(badColor, goodColor, ship.Shields.GetShieldLevelPC(i));
	}

	void SetModifier(UILabel label, float modifier)
	{
		// A modifier of 0.8 passes "20" to general string 225 in the bad colour. A modifier of
		// 1.25 passes "25" to string 224 in the good colour. Exactly 1 blanks the text and leaves
		// the colour unchanged.
		if (modifier < 1)
		{
			label.text = generalStrings.GetStringFormatted(225, ((1 - modifier)*100).ToString());
			label.color = badColor;
		}
		else if (modifier > 1)
		{
			label.text = generalStrings.GetStringFormatted(224, ((modifier - 1)*100).ToString());
			label.color = goodColor;	
		}
		else
		{
			label.text = string.Empty;
		}
	}

	void ConfigureLayers(ShipInfo ship)
	{
		var layerMask = LayerMask.NameToLayer("ShipInfo");

		// Emptied first so that Add does not meet keys from an earlier show.
		storedMasks.Clear();

		var renderers = ship.GetComponentsInChildren<MeshRenderer>();
		foreach (var mesh in renderers)
		{
			storedMasks.Add(mesh, mesh.gameObject.layer);
			mesh.gameObject.layer = layerMask;
		}
	}

    void ConfigureCameras(ShipInfo ship)
    {
		ConfigureLayers(ship);

		// The side camera sits one exclusion radius off the ship's right and looks back at it. Its
		// half-height is 1.25 × radius, so a radius of 8 gives 10 and leaves a margin around the
		// ship.
		sideCamera.transform.position = ship.transform.position + (ship.transform.right * ship.CollisionExclusionZoneRadius);
        sideCamera.transform.LookAt(ship.transform.position);


		sideCamera.orthographicSize = ship.CollisionExclusionZoneRadius * 1.25f;

		var focusPoint = ship.transform.position;
		// The top camera sits one radius above the ship along its up axis with a half-height of
		// one radius.
		topCamera.transform.position = focusPoint + ship.transform.up * ship.CollisionExclusionZoneRadius;
		topCamera.transform.LookAt(focusPoint);
		topCamera.orthographicSize = ship.CollisionExclusionZoneRadius;

		var topAngles = topCamera.transform.eulerAngles;
		// After LookAt, the yaw is replaced with the ship's yaw so the top view turns with the
		// ship's heading.
		topAngles.y = ship.transform.eulerAngles.y;
		topCamera.transform.eulerAngles = topAngles;

		sideCamera.gameObject.SetActive(true);
		topCamera.gameObject.SetActive(true);
    }

    public void OnHide()
    {
		StartCoroutine(_Hide());
    }

	/// <summary>
	/// Shrinks at the same rate as _Show, then restores layers, hides the panel and the cameras in
	/// that order.
	/// </summary>
	IEnumerator _Hide()
	{
		var t = 1f;
		while (t > 0f)
		{
			transform.localScale = new Vector3(t, t, t);
			yield return new WaitForEndOfFrame();
			t -= Time.deltaTime * 5;
		}
		foreach (var r in storedMasks.Keys)
		{
			r.gameObject.layer = storedMasks[r];
		}
		storedMasks.Clear();

		gameObject.SetActive(false);

		// Stays null when no InputManager was found in Start, and then the input state is left
		// alone.
		if (inputManager != null)
		{
			inputManager.SetState(InputContext.ChooseAction);
		}


		sideCamera.gameObject.SetActive(false);
        topCamera.gameObject.SetActive(false);
	}
}
