/*
 * Caches the Grid on the camera's object in Awake; ScrollDirection values are bit flags, so Left |
 * Up gives 5.
 */
using UnityEngine;

public class CameraBase : MonoBehaviour
{
    public Grid Grid { get; private set; }

    protected virtual void Awake()
    {
        Grid = gameObject.GetComponent<Grid>();
    }
}
public class ScrollDirection
{
    public const int None = 0;
    public const int Left = 1;
    public const int Right = 2;
    public const int Up = 4;
    public const int Down = 8;
}
