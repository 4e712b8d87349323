using UnityEngine;

// Explosion that is created when the player collides with something.
public class Explosion : MonoBehaviour
{
	#region Variables
	
	private AudioSource _audioSource;
	private float startTime;

	private Animator[] animators;
	
	#endregion


	#region Methods

	void OnSpawned ()
	{
		startTime = MobiusTime.time;

		_audioSource = GetComponent<AudioSource> ();
		_audioSource.pitch = MobiusTime.multiplier;
		// Reverse time plays the clip backwards from its last sample.
		_audioSource.timeSamples = (MobiusTime.multiplier >= 0) ? 0 : _audioSource.clip.samples - 1;
		_audioSource.Play();
		
		animators = Game.instance.skin.SpawnExplosion(transform);
	}

	public void Rotate (Quaternion rotation)
	{
		for (int i = 0; i < animators.Length; ++i) {
			animators[i].transform.rotation = rotation;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// The time we have been on board for
		float t = MobiusTime.time - startTime;

		// If t is positive need to renormalise
		if (t > 0)
			t = MobiusTime.Normalise (t);
		
		// Now update the sound
		_audioSource.pitch = MobiusTime.multiplier;
		
		// Restarts the sound at the matching offset when time re-enters the clip's span, for
		// example after a rewind.
		if (!_audioSource.isPlaying && t > 0 && t <= _audioSource.clip.length) {
			_audioSource.time = t;
			_audioSource.Play();
		}
	}

	#endregion
}
