/*
 * Shows a crew trait bonus as text and as a point inside a triangle graphic. The amount is clamped
 * to 0 through 20 and scaled to a fraction from 0 to 1. PositionWidget then turns that fraction
 * into an offset from the triangle's centre.
 */
using UnityEngine;

public class CrewBonusWidget : MonoBehaviour
{
    public UILabel bonusLabel;
    public UIWidget powerTriangleBase;
    public UIWidget indicatorWidget;

    public void UpdateBonus(TraitBias bias, float amount)
    {
        TextRepository generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository( "generalStrings" );

        string bonusString = string.Empty;
        amount = Mathf.Clamp( amount, 0, 20f );

        // Defensive moves the indicator down-left, Offensive straight up and Neutral down-right;
        // any other value leaves the label empty and the indicator where it was.
        switch (bias)
        {
            case TraitBias.Defensive:
                bonusString = generalStrings.GetStringFormatted( GeneralString.CREW_DEFENSIVE_BONUS, Mathf.RoundToInt( amount ) );
                PositionWidget( -amount / 20f, -amount / 20f );
                break;

            case TraitBias.Offensive:
                bonusString = generalStrings.GetStringFormatted( GeneralString.CREW_OFFENSIVE_BONUS, Mathf.RoundToInt( amount ) );
                PositionWidget( 0, amount / 20f );
                break;

            case TraitBias.Neutral:
                bonusString = generalStrings.GetStringFormatted( GeneralString.CREW_NEUTRAL_BONUS, Mathf.RoundToInt( amount ) );
                PositionWidget( amount / 20f, -amount / 20f );
                break;
        }

        bonusLabel.text = bonusString;
    }

    void PositionWidget(float x, float y)
    {
        Vector3 position = Vector3.zero;
        // Fractions run from -1 to 1 of half the base size, so Offensive 10 on a base 100 high
        // gives y = 50 * 0.5 = 25.
        position.x = (powerTriangleBase.width / 2)* x;
        position.y = (powerTriangleBase.height / 2) * y;

        indicatorWidget.transform.localPosition = position;

    }
}
