/// <summary>
/// The answer of a ConfirmDialog; None until the user answers.
/// </summary>
public enum DialogResult
{
    /// <summary>
    /// None is 0, so a new result field starts unanswered.
    /// </summary>
    None,
    Yes,
    No,
    OK
}
