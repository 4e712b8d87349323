using UnityEngine;

public class JetTrail : MonoBehaviour
{
	#region Inspector variables
    
	public float baseSpeed = 5.0f;

	public float multiplier = 1.2f;

	public float noiseAmp = 0.1f;

	public float noiseFreq = 4.0f;

	public float minLength = 0.1f;

	public float maxLength = 2f;

	#endregion


	#region Variables

	public Transform trail;

	// Length of the jet trail
	private float length;

	private SpriteRenderer sprite;

	#endregion


	#region Methods

	public float Length
	{
		set {
			length = Mathf.Clamp( value, minLength, maxLength );
		}
	}
	
	public Vector2 Velocity
	{
		set {
			// Length grows exponentially with speed above baseSpeed, e.g. at speed 7 with
			// multiplier 1.2 it is 1.44, before clamping to [minLength, maxLength].
			length = Mathf.Pow( multiplier, value.magnitude - baseSpeed );
			length = Mathf.Clamp( length, minLength, maxLength );
		}
	}
	
	public void Show (bool show)
	{
		// Get the trail sprite if we don't have it yet
		if (sprite == null) {
			sprite = trail.GetComponent<SpriteRenderer>();
		}

		// Show or hide the trail sprite
		sprite.enabled = show;

		// Set the length to zero to give the appearance that the trail grows
		// rather than fade in
		length = 0f;
	}
	
	// Update is called once per frame
	public void Update()
	{
		// Adds a small flicker of ±noiseAmp at noiseFreq Hz. It uses real time, so the flicker
		// runs even while game time is stopped.
		float l = length * (1f + noiseAmp * Mathf.Sin(Time.time * noiseFreq * 2f * Mathf.PI));
		Vector3 scale = new Vector3(1f, l, 1f);
		trail.localScale = scale;
	}

	#endregion
}
