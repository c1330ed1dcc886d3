using UnityEngine;

/// <summary>
/// Draws a looping texture animation over a world-space target on the GUI layer, optionally sized
/// by camera depth.
/// </summary>
public class AnimatedOverlay : MonoBehaviour 
{
	[HideInInspector]
	public Transform target;
	public Texture2D[] animationFrames;
	public float framesPerSecond;

	public bool useScaling;
	public FloatRange scaleRange;
	public FloatRange iconSizeRange;
	
	private float frameNo;
	private Texture2D currentFrame;
	
	void Update ()
	{
		// The fractional frame counter wraps by modulus. With 4 frames at 10 fps, 3.8 plus 0.5
		// becomes 0.3, which selects frame 0.
		frameNo += (Time.deltaTime * framesPerSecond);
		frameNo %= animationFrames.Length;
		currentFrame = animationFrames[Mathf.FloorToInt(frameNo)];
	}
	
	void OnGUI()
	{
		if(target != null && currentFrame != null)
		{
			Vector3 screenPos = Camera.main.WorldToScreenPoint(target.position);
			
			// Positive z means the target is in front of the camera; targets behind it are not
			// drawn.
			if(screenPos.z > 0)
			{
				float iconSize = 0;
				if(!useScaling)
				{
					iconSize = currentFrame.width;
				}
				else
				{
					float t = scaleRange.T(screenPos.z);
					iconSize = iconSizeRange.Evaluate(t);
				}

				// Screen y runs upward and GUI y runs downward, so y is flipped, and the icon is
				// centred on the point.
				GUI.DrawTexture(new Rect(screenPos.x - iconSize / 2, 
				                         Screen.height - screenPos.y - iconSize / 2, iconSize, iconSize), currentFrame);
			}
		}
	}
}
