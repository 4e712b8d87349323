using UnityEngine;

public class PlayerFly : AbstractShip
{
	#region Inspector variables
	
	public float maxSideSpeed = 2.5f;
	public float sideAcc = 12.5f;
	public float fwdAcc = 25f;
	public float bwdAcc = 12.5f;
	public float maxFwdSpeed = 5f;
	public float minFwdSpeed = -2.5f;

	public Explosion explosionPrefab;
	public bool impervious;
	
	#endregion


	#region Variables
	
	private Vector2 speed;
	
	private Transform top, bottom;

	private CreateShips shipSpawner;
	
	internal override bool IsPlayer {
		get {
			return true;
		}
	}

	#endregion

	
	#region Methods

	// Use this for initialization
	public override void Initialise ()
	{
		base.Initialise ();

		// All stationary to start with
		speed = Vector2.zero;

		shipSpawner = Game.instance.shipSpawner;
		// Records the spawn position so clones have a first time point.
		shipSpawner.Add (MobiusTime.time, transform.position);

		top = GameObject.Find ("Top").transform;
		bottom = GameObject.Find ("Bottom").transform;
	}
	
	protected internal override void Launch(){
		base.Launch ();

		// Parent to grandparent
		transform.parent = transform.parent.parent;

		// Show virtual joystick
		Joystick.theJoystick.Show(true);
	}

	// Update is called once per frame
	protected internal override void Update() {
		base.Update ();

		if (launched) {
			// Fly the ship
			Fly ();

			UpdateSprites (speed);
		} else if (MobiusTime.time > launchTime) {
			Launch ();
		}

		// Records the path every frame, including before launch, so clones reproduce the wait on
		// the pad.
		shipSpawner.Add (MobiusTime.time, transform.position);
	}
	
	public void OnTriggerEnter2D(Collider2D other) {
		// Ignore ship trigger calls when MobiusTime is paused
		if (MobiusTime.time == 0) {
			return;
		}
		
		int layer = other.gameObject.layer;
		
		switch (layer) {
		// Layers 12 and 8 are the lethal ones. The ship is despawned before GameOver runs.
		case 12: // Bullet
		case 8: // Asteroid
			if (!impervious) {
				// Blow up ship if it's been shot or runs into an asteroid
				Explosion ex = Singleton<Pool>.Instance.Spawn<Explosion>(explosionPrefab, transform.position, transform.rotation);
				ex.Rotate (sprites[0].transform.rotation);

				Despawn();

				// Trigger game over event
				Game.instance.GameOver ();
			}
			break;
		}
	}

	private void Fly ()
	{
		// Steering uses real deltaTime, so the player flies at normal speed whatever game time is
		// doing.
		float dt = Time.deltaTime;
		
		float sideSpeed = Joystick.x * maxSideSpeed;
		float forwardSpeed = Joystick.y;
		
		// If it's in the forward phase, multiply by half forward phase speed
		// so that it varies positively
		// If it's in the backward phase, multiply by backward phase speed so
		// that it varies positively
		forwardSpeed = forwardSpeed > 0 ?
			forwardSpeed * maxFwdSpeed / 2f :
			- forwardSpeed * minFwdSpeed;
		
		// Speed moves toward the target by a limited acceleration and never overshoots it.
		if (speed.x < sideSpeed) {
			speed.x += sideAcc * dt;
			speed.x = Mathf.Min (speed.x, sideSpeed);
		} else if (speed.x > sideSpeed) {
			speed.x -= sideAcc * dt;
			speed.x = Mathf.Max (speed.x, sideSpeed);
		}
		
		speed.x = Mathf.Clamp (speed.x, -maxSideSpeed, maxSideSpeed);
		
		if (speed.y < forwardSpeed) {
			speed.y += fwdAcc * dt;
			speed.y = Mathf.Min (speed.y, forwardSpeed);
		} else if (speed.y > forwardSpeed) {
			speed.y -= bwdAcc * dt;
			speed.y = Mathf.Max (speed.y, forwardSpeed);
		}
		
		speed.y = Mathf.Clamp (speed.y, minFwdSpeed, maxFwdSpeed);

		Vector3 deltaPos = speed * dt;
		
		// Make sure the ship doesn't leave the top of the screen
		Vector3 viewportTopMove = Camera.main.WorldToViewportPoint (top.position + deltaPos);
		
		// The move is trimmed so the top marker stops at the screen edge, and vertical speed is
		// zeroed.
		if (viewportTopMove.y > 1) {
			viewportTopMove.y = 1;
			
			// Reset accordingly
			deltaPos = Camera.main.ViewportToWorldPoint(viewportTopMove) - top.position;
			speed.y = 0;
		}
		
		// Same with the bottom
		Vector3 viewportBottomMove = Camera.main.WorldToViewportPoint (bottom.position + deltaPos);
		
		if (viewportBottomMove.y < 0) {
			viewportBottomMove.y = 0;
			deltaPos = Camera.main.ViewportToWorldPoint(viewportBottomMove) - bottom.position;
			speed.y = 0;
		}

		transform.Translate (deltaPos, Space.World);
		
		// Toroidal movement - just edit the viewport co-ordinate
		Vector3 viewportPos = Camera.main.WorldToViewportPoint (transform.position);
		
		// Make x positive so that % always gives a +ve value
		viewportPos.x = (viewportPos.x % 1f + 1f) % 1f;
		
		// Move it back to the world
		transform.position = Camera.main.ViewportToWorldPoint (viewportPos);
	}

	#endregion
}
