/*
 * Moves a ship along its path one point per simulation tick: Tick pops the next point into a
 * segment and Update interpolates position and rotation across it. BeginMovement starts from the
 * current pose and ticks at once, so the first segment begins immediately.
 */
using UnityEngine;

public class ShipMovementAgent : MovementAgent, IBattleCommandExecutor
{

	public float TotalDistanceMoved { get; set; }

	protected Vector3 startPos, targetPos;
	protected Quaternion targetRotation;
	protected Quaternion startRotation;
	protected float t;

	public override void BeginMovement()
	{
		if (HasPath)
		{
			isMoving = true;
			targetPos = transform.position;
			targetRotation = Ship.transform.rotation;
			Complete = false;

			Debug.Log(name + " : " + Ship.transform.eulerAngles.y);

			Tick();
		}
	}

	private void Update()
	{
		if (isMoving)
		{
			var pos = transform.position;
			// t reaches 1 after one simulation tick's worth of time, so each segment lasts one
			// tick.
			var time = Time.deltaTime * BattleSimulation.SimulationTicksPerSecond;
			t = Mathf.Clamp01(t + time);

			// Move our position a step closer to the target.
			transform.position = Vector3.Lerp(startPos, targetPos, t);
			transform.rotation = Quaternion.Lerp(startRotation, targetRotation, t);

			TotalDistanceMoved += Vector3.Distance(transform.position, pos) * Time.timeScale;
		}
	}

	public override void Tick()
	{
		if (isMoving)
		{
			if (Path.PointsCount == 0)
			{
				targetPos.y = Ship.DestinationHeight;
				transform.position = targetPos;

				Vector3 e = transform.rotation.eulerAngles;
				transform.rotation = Quaternion.AngleAxis(e.y, Vector3.up);
				isMoving = false;
				Complete = true;
				HasPath = false;
			}
			else
			{
				if (Ship.IsStunned)
				{
					// While stunned the path is not consumed; the ship drifts along its forward at
					// its current velocity with unchanged heading.
					startPos = targetPos;
					targetPos = startPos + (transform.forward * Ship.Velocity);
					startRotation = targetRotation;
				}
				else
				{
					startPos = targetPos;
					targetPos = Path.Points[0];
					// Velocity becomes the segment length, in units per tick.
					Ship.Velocity = Vector3.Distance(startPos, targetPos);

					startRotation = targetRotation;

					targetRotation = Quaternion.LookRotation(targetPos - startPos);

					//clamp pitch
					Vector3 e = targetRotation.eulerAngles;
					if (Ship.MaxPitch == 1 || Ship.NeverTiltChangingPitch)
					{
						e.x = 0f;
						targetRotation = Quaternion.Euler(e);
					}
					else if ((e.x > 25f && e.x < 180) || (e.x < 335f && e.x > 180))
					{
						// Pitch wraps into 0 to 360, so values strictly between 25 and 335 are
						// clamped to the nearer limit; 40 becomes 25 and 300 becomes 335.
						e.x = e.x > 180 ? 335 : 25f;
						targetRotation = Quaternion.Euler(e);
					}

					Path.Points.RemoveAt(0);
				}

				t = 0f;
			}
		}
	}
}
