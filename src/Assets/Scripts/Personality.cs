/// <summary>
/// A crew member's outlook: a positive one likes the crew's bias, a negative one dislikes it.
/// </summary>
public enum Personality {
	Positive,
	Negative
}
