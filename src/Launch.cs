using UnityEngine;
using UnityEngine.UI;

public class Launch : MonoBehaviour
{
	#region Inspector variables
	
	public Vector2 uvOffset = new Vector2 (0.5f, 0f);

	#endregion


	#region Variables

	public float startTime;
	public Vector3 startPosView;
	public Vector3 dropPosView;
	private Vector3 startPos;
	private Vector3 dropPos;
	private AudioSource _audioSource;
	public string[] launchText;
	public float duration;
	public bool flipped;

	private Text text;

	#endregion


	#region Methods

	// Use this for initialization
	public void Initialise ()
	{
		_audioSource = GetComponent<AudioSource> ();
		
		// Set the start and drop positions (z-position must be the same as this
		// object's, otherwise fade in/out of the launch text doesn't work)
		startPos = Camera.main.ViewportToWorldPoint (startPosView);
		// Z is forced to 0 because ViewportToWorldPoint takes the camera's z.
		startPos.z = 0;
		dropPos = Camera.main.ViewportToWorldPoint (dropPosView);
		dropPos.z = 0;
		
		// Check if flipped and if so multiply by -1
		if (flipped) {
			startPos.x = -startPos.x;
			dropPos.x = -dropPos.x;
		}

		InitSprites ();
		SetColour ();

		// Initialise our position
		Update ();
	}

	private void InitSprites ()
	{
		SpriteRenderer sprite = Game.instance.skin.SpawnLaunchpadSprite (transform);

		Transform canvas = sprite.transform.Find ("Canvas");
		text = canvas.Find ("Text").GetComponent<Text>();
	}

	protected internal void Despawn ()
	{
		Game.instance.skin.DespawnLaunchpadSprite (transform);
	}

	public void SwapSprites ()
	{
		Despawn ();
		InitSprites ();
		SetColour ();
	}

	void Update ()
	{
		// The time we have been on board for
		float t = MobiusTime.time - startTime;
		
		// If t is positive need to renormalise
		if (t > 0)
			t = MobiusTime.Normalise (t);
		
		// Now update the sound
		_audioSource.pitch = MobiusTime.multiplier;
		
		if (!_audioSource.isPlaying && t > 0 && t <= _audioSource.clip.length) {
			_audioSource.time = t;
			_audioSource.Play ();
		}
		
		// Set the position
		transform.position = startPos + (dropPos - startPos) * t / duration;
		
		// Set the text
		int n = Mathf.FloorToInt (Mathf.Clamp (t / duration * launchText.Length - 1, 0, launchText.Length - 1));
		text.text = launchText [n];
	}
	
	// Set colour of sprite by setting UV offset of sprite's material
	private void SetColour() {
		// Uses only the global start time, so the launchpad colour is fixed for the run rather
		// than cycling.
		float y = MobiusTime.startTime % MobiusTime.colourPeriod;
		y = y / MobiusTime.colourPeriod;
		
		Vector2 uvOff = uvOffset;
		uvOff.x += y;

		Game.instance.skin.SetLaunchpadColor (transform, uvOff);
	}

	#endregion
}
