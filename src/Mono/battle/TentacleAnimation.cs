/*
 * Lets other code stop the tentacle animation, doing nothing when none is assigned.
 */
using UnityEngine;

public class TentacleAnimation : MonoBehaviour
{

	public Animation tentacleAnimation;
	

	public void StopAnimation()
	{
		if(tentacleAnimation != null)
		{
		tentacleAnimation.Stop();
			
		}
	}
	

}
