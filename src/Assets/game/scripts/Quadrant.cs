/// <summary>
/// Side of a ship. The six sides index the shield sections and damage modifiers (Shields, DamageModifier);
/// None means no side.
/// </summary>
public enum Quadrant
{
	Top = 0,
	Bottom = 1,
	Port = 2,
	Starboard = 3,
	Fore = 4,
	Aft = 5,
	None = 6
}
