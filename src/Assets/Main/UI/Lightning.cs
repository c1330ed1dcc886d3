/*
 * Fire starts a coroutine that runs until the duration is used up and then destroys this game
 * object. Every 0.1 s, it sets each line renderer's two end points to the current positions of the
 * from and to transforms, so the lines follow moving objects.
 */
using UnityEngine;
using System.Collections;

public class Lightning : MonoBehaviour
{
    public LineRenderer[] lines;

    public void Fire(Transform from, Transform to, float duration)
    {
        StartCoroutine(_Lightning(from, to, duration));
    }

    IEnumerator _Lightning(Transform from, Transform to, float duration)
    {
        // Change the position of the lines to create a jagged effect
        Debug.Log("Start lightning");

        while (duration > 0f)
        {
            if (lines.Length > 0)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    lines[i].SetPosition(0, from.position);
                    lines[i].SetPosition(1, to.position);
                }
            }

            yield return new WaitForSeconds(0.1f);

            duration -= 0.1f;
        }
        Debug.Log("End lightning");

        Object.Destroy(gameObject);
    }
}
