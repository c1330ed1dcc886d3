/*
 * Plays the bay's open animation once at half speed with its sound; the open flag makes later Open
 * calls do nothing.
 */
using UnityEngine;

public class MissileBayAnimation : MonoBehaviour
{
    public string openAnimationName;
    public string closeAnimationName;

    private bool open;

    public void Open()
    {
        if (!open)
        {
            Animation a = GetComponent<Animation>();
            a[openAnimationName].wrapMode = WrapMode.Once;
            a[openAnimationName].normalizedSpeed = 0.5f;
            a.Play(openAnimationName);
            open = true;
            GetComponent<AudioSource>().Play();
        }
    }
}
