using UnityEngine;

public abstract class AbstractShip : MonoBehaviour
{
	#region Inspector variables
	
	public float baseSpeed = 5.0f;
	public float launchTime = 3.5f;
	
	[Header("Debugging")]

	[SerializeField]
	protected bool isDebugging = false;

	#endregion


	#region Variables

	protected internal bool launched;
	protected internal SpriteRenderer[] sprites;
	private JetTrail[] trails;
	private float startTime;
	
	internal virtual bool IsPlayer {
		get {
			return false;
		}
	}

	public delegate void LaunchHandler(int ship);

	/// <summary>
	/// Starts from an empty handler so that invoking _Launch is never null.
	/// </summary>
	private static LaunchHandler _Launch = OnLaunch;

	public static void AddLaunchHandler(LaunchHandler handler) {
		_Launch += handler;
	}

	public static void OnLaunch(int ship) { }

	// The UV offset applied to everything
	public Vector2 uvOffset = new Vector2 (0, 0);

	#endregion


	#region Methods

	public virtual void Initialise ()
	{
		if (isDebugging) {
			Debug.Log ("[AbstractShip.Initialise] " + gameObject.name);
		}

		InitSprites ();

		// Clear launch animation and sound flags
		launched = false;

		// Each ship sprite must carry a JetTrail, otherwise trails[i] is null.
		trails = new JetTrail[sprites.Length];

		for (int i = 0; i < sprites.Length; i++) {
			// Get the auto JetTrail fader
			trails[i] = sprites[i].GetComponent<JetTrail> ();
			
			// Hide the trail
			trails[i].Show (false);
		}
		
		// Time at which it is spawned
		startTime = MobiusTime.time;

		// Initialise colour
		SetColour ();
	}

	protected internal virtual void Launch ()
	{
		launched = true;

		for (int i = 0; i < trails.Length; i++) {
			// Activate the trail
			trails[i].Show (true);
		}

		// Handlers receive the current wave number, not a ship index.
		_Launch (MobiusTime.wave);
	}

	protected internal virtual void Update() {
		// Set UV offset of sprite shader
		SetColour ();
	}

	public void SwapSprites ()
	{
		Game.instance.skin.DespawnShipSprites(transform);
		sprites = Game.instance.skin.SpawnShipSprites (transform, IsPlayer, true);

		// Need to set again when sprites are swapped
		SetColour ();
	}

	protected internal void InitSprites ()
	{
		// Set whether the child sprite objects should be active
		sprites = Game.instance.skin.SpawnShipSprites (transform, IsPlayer, false);
	}
	
	protected internal void Despawn ()
	{
		// Restore the ship to how it should look for the next time
		Game.instance.skin.DespawnShipSprites (transform);

		// Now return the ship to the ship pool
		Singleton<Pool>.Instance.Despawn (this);
	}

	// Set colour of sprite by setting UV offset of sprite's material
	private void SetColour() {
		// Measures the colour phase from the ship's own spawn time. Ships spawned at different
		// times therefore stay out of phase, and the value wraps at colourPeriod.
		float y = (MobiusTime.startTime + MobiusTime.time - startTime) % MobiusTime.colourPeriod;
		y = y / MobiusTime.colourPeriod;

		Vector2 uvOff = uvOffset;
		uvOff.x += y;

		Game.instance.skin.SetShipColor (transform, uvOff);
	}

	protected internal void UpdateSprites(Vector2 speed) {
		// Set UV offset of sprite shader – will need to do this more often when
		// we have a period that varies with time
		SetColour ();

		// Don't want to update sprite if time = 0 and it's a clone, because
		// it'll result in the jet trail disappearing
		if (IsPlayer || MobiusTime.deltaTime != 0) {
			// Translate speed to (x-)component of sprite up vector
			Vector3 up3 = new Vector3 (speed.x, speed.y + baseSpeed, 0);

			// Calculate rotation that takes vector zero to up vector
			Quaternion dir = Quaternion.FromToRotation (Vector3.up, up3);
		
			for (int i = 0; i < sprites.Length; ++i) {
				// Rotate sprite based on speed
				sprites[i].transform.localRotation = dir;
			
				// Pass up vector to sprite's jet trail fader
				JetTrail jetTrail = sprites[i].GetComponent<JetTrail> ();
				// A trail only lengthens once launched. Before that its velocity is zero, which
				// the trail clamps to minLength.
				jetTrail.Velocity = launched ? (Vector2)up3 : Vector2.zero;
			}
		}
	}

	#endregion
}
