/*
 * Shows a rolling average frame rate in the editor or debug builds. Update writes each frame's
 * rounded rate into a 20-slot ring buffer, and OnGUI averages all 20 slots.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
    float[] _fps;
    int index;

    void Start()
    {
        _fps = new float[20];
    }

    // Update is called once per frame
    void Update()
    {
        if (Application.isEditor || Debug.isDebugBuild)
        {
            _fps[index] = Mathf.Round(1.0f / Time.deltaTime);
            index++;
            if (index == 20)
            {
                index = 0;
            }
        }
    }

    void OnGUI() 
    {
        if (Application.isEditor || Debug.isDebugBuild)
        {
            float total = 0.0f;
            for (int i = 0; i < 20; i++)
            {
                total += _fps[i];
            }

            // Slots not yet written stay 0, so the average reads low during the first 20 frames.
            int avgFps = Mathf.RoundToInt(total / 20.0f);

            GUI.color = (avgFps < 25) ? Color.red : Color.white;
            GUI.Label(new Rect(10, 10, 100, 30), avgFps.ToString() + " fps");
            GUI.color = Color.white;
        }
    }
}
