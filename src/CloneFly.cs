using UnityEngine;

public class CloneFly : AbstractShip
{
	#region Inspector variables

	public bool flipped;
	public float delay;
	public Explosion explosionPrefab;

	#endregion

	
	#region Variables

	private int timePoint;
	private float width;
	private CreateShips shipSpawner;

	#endregion


	#region Methods

	public override void Initialise ()
	{
		base.Initialise ();

		if (isDebugging) {
			Debug.Log ("[CloneFly.Initialise] " + gameObject.name);
		}

		shipSpawner = Game.instance.shipSpawner;

		// Sit in bottom corner until delay is up
		transform.position = shipSpawner.GetPosition(0);
		// Index 1 makes the first segment run between the first two recorded points.
		timePoint = 1;
		
		// The world width given the height of the camera view
		width = 2 * Camera.main.orthographicSize * Camera.main.aspect;
	}

	// Update is called once per frame
	protected internal override void Update ()
	{
		base.Update ();

		// t is the time minus the delay, i.e. the simulation time
		// We allow t to be negative because we play time backwards
		float t = MobiusTime.time - delay;

		// Get the time and position at the start of this section
		float timeStart = shipSpawner.GetTimePoint (timePoint - 1);

		// Get the time and position at the end of this section
		float timeEnd = shipSpawner.GetTimePoint (timePoint);

		// If timeStart is greater than t, we need to go back in time
		while (timeStart > t) {
			// Keep decrementing until we have a new timeStart
			float timeStartNew;

			do {
				// Decrement the timePoint
				timePoint -= 1;

				// If timePoint is zero, this clone has never launched,
				// so just set it to be hidden and return
				if (timePoint == 0) {
					// Rewinding past the first point means the clone is not yet in play, so it
					// returns to the pool.
					Despawn ();
					return;
				}

				// Get the new timeStart
				timeStartNew = shipSpawner.GetTimePoint (timePoint - 1);

			// Check that timeStart is different, otherwise the while loop
			// will be infinite.
			} while (timeStartNew == timeStart);

			// Now that we have a new timeStart, we can set timeEnd to be the
			// old timeStart
			timeEnd = timeStart;

			// And get a new timeStart
			timeStart = timeStartNew;
		}

		// If timeEnd is less than or equal to t, we need to go forward in time
		while (timeEnd <= t) {
			// Keep incrementing until we have a new timeStart
			float timeEndNew;
			do {
				// Increment the timePoint
				timePoint += 1;
				
				// If timePoint is past the last point, we let the clone fly off
				// the top corner of the screen to self-destruct
				if (timePoint >= shipSpawner.nTimePoints) {
					Quaternion exRot = sprites[0].transform.rotation;
					
					// Explosion is NOT parented to this clone because we have returned to the pool
					Singleton<Pool>.Instance.Spawn (explosionPrefab, transform.position, exRot);

					Despawn ();
					return;
				}

				// Get the new timeEnd
				timeEndNew = shipSpawner.GetTimePoint (timePoint);

			// Check that timeEnd is different, otherwise the while loop
			// will be infinite.
			} while (timeEndNew == timeEnd);

			// Now that we have a new timeEnd, we can set timeStart to be the
			// old timeEnd
			timeStart = timeEnd;

			// And get a new timeEnd
			timeEnd = timeEndNew;
		}
		
		// Same again with the position
		Vector3 posStart = shipSpawner.GetPosition (timePoint - 1);
		Vector3 posEnd = shipSpawner.GetPosition (timePoint);
		
		// Need to do comparison like this to avoid problems with floating-point
		// rounding resulting in infinite width
		if (posEnd.x - posStart.x > width / 2) {
			posStart.x += width;
		} else if (posEnd.x - posStart.x < -width / 2) {
			posStart.x -= width;
		}

		// Calculate normalised time
		float u = (t - timeStart) / (timeEnd - timeStart);

		Vector3 endPos = Vector3.Lerp (posStart, posEnd, u);

		// Check if flipped and if so multiply by -1
		if (flipped) {
			// Odd waves mirror the recorded path about x = 0.
			endPos.x = -endPos.x;
		}

		// Calculate the position difference to work out the speed
		Vector3 deltaPos = endPos - transform.position;

		// Set the position
		transform.position = endPos;
		
		// Need to do comparison like this to avoid problems with floating-point
		// rounding resulting in infinite width
		if (deltaPos.x < -width / 2) {
			deltaPos.x += width;
		} else if (deltaPos.x > width / 2) {
			deltaPos.x -= width;
		}

		// If launch time has been reached, launch!
		if (!launched && MobiusTime.time > (launchTime + delay)) {
			Launch ();
		}

		// Set sprites to match speed
		UpdateSprites ((Vector2)deltaPos * (1f / MobiusTime.deltaTime));
	}

	#endregion
}
