/// <summary>
/// Mouse buttons by their Input.GetMouseButton number.
/// </summary>
public enum MouseButton
{
    Left,
    Right,
    Middle
}
