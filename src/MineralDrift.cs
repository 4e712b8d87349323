using System;
using System.Collections.Generic;
using UnityEngine;

public class MineralDrift : MonoBehaviour
{
	#region Inspector variables
	
	public Vector2 magicColourUVOffset = new Vector2 (0, 0);
	public float magicColourPeriod = 0.5f;
	
	#endregion


	#region Variables

	public enum Magic { None, SlowTime, StopTime, ReverseTime };

	private const string COLLECT_PLAYER = "CollectPlayer";
	private const string COLLECT_CLONE = "CollectClone";
	private const string RESET = "Reset";

	// Time of entry
	public float enterTime;

	// Position at time of entry
	public Vector3 enterPos;

	// Drift vector
	public Vector3 drift;

	// On collection, the ability the player gets
	public Magic magic;

	private Magic wasMagic;

	private Range screenBoundsX;

	private bool collected;
	private HashSet<GameObject> collectedBy;

	// Keep track of the old time so that we can see whether we have gone over
	// the entry time
	private float tOld;

	private AudioSource _audioSource;

	private Animator[] animators;

	#endregion


	#region Methods

	// Use this for initialization
	public void Initialise ()
	{
		_audioSource = GetComponent<AudioSource> ();
		screenBoundsX = new Range (
			Camera.main.ViewportToWorldPoint (Vector3.zero).x,
			Camera.main.ViewportToWorldPoint (Vector3.one).x);

		collected = false;

		collectedBy = new HashSet<GameObject> ();

		// Negative infinity makes the first frame never count as crossing the entry time, since
		// the crossing test needs tOld on the opposite side.
		tOld = Mathf.NegativeInfinity;

		// Keeps the original power so that it can be restored when time runs back past the entry
		// time.
		wasMagic = magic;

		InitSprites ();

		// Initialise our position
		Update ();
	}

	// Set up the visual representation
	private void InitSprites()
	{
		// Set whether the child sprite objects should be active
		animators = Game.instance.skin.SpawnMineralSprites(transform, magic);

		// Toggling enabled restarts the animators, and the triggers are cleared so a pooled
		// mineral does not replay an old collect or reset.
		foreach (Animator anim in animators) {
			anim.enabled = false;
			anim.enabled = true;
			anim.ResetTrigger (COLLECT_PLAYER);
			anim.ResetTrigger (COLLECT_CLONE);
			anim.ResetTrigger (RESET);
		}

		SetColour ();
	}

	public void SwapSprites ()
	{
		Game.instance.skin.DespawnMineralSprites(transform);
		InitSprites();
	}

	public void OnTriggerEnter2D (Collider2D collider)
	{
		// Ignore mineral trigger calls when MobiusTime is paused
		if (MobiusTime.time == 0) {
			return;
		}
		
		// Assumes the collider sits two levels below the ship root, which is the object used as
		// the collector key.
		GameObject ship = collider.transform.parent.parent.gameObject;

		// A player collection blocks every ship. A clone collection only blocks that clone, so the
		// player can still collect it afterwards.
		if (!collected && !collectedBy.Contains(ship)) {
			// Make sure that the sound reverses with MobiusTime if the multiplier is negative
			_audioSource.pitch = MobiusTime.multiplier;
			// When time runs backwards the clip starts from its last sample, so it plays in
			// reverse from the end.
			_audioSource.timeSamples = (MobiusTime.multiplier >= 0) ? 0 : _audioSource.clip.samples - 1;
			_audioSource.Play();
			
			Game.instance.scorekeeper.AddPoints(Scorekeeper.mineralPoints);

			// If the mineral has been collected by the player, hide the
			// graphic and disable the collider, otherwise hide the
			// graphic and the power but not the collider
			if (ship.gameObject.layer == 11) {
				// Player

				// Hide the graphic and disable the collider
				foreach (Animator anim in animators) {
					anim.SetTrigger(COLLECT_PLAYER);
				}

				// Setting the power to None stops the time trigger from firing again on a later
				// contact.
				if (magic != Magic.None) {
					MobiusTime.animator.SetTrigger (magic.ToString ());
					magic = Magic.None; // Prevent setting trigger multiple times
					SetColour ();
				}

				collected = true;
			} else {
				// Clone

				// Hide the graphic only
				foreach (Animator anim in animators) {
					anim.SetTrigger(COLLECT_CLONE);
				}
			
				// If a clone collects the mineral, we need to mark it in a dictionary
				// Use hashset as we don't care about the dictionary value
				// Also this hopefully will be better for memory
				collectedBy.Add (ship);

				// Set the power to none
				magic = Magic.None;
				SetColour();
			}
		}
	}

	// Update is called once per frame
	public void Update ()
	{
		_audioSource.pitch = MobiusTime.multiplier;

		// The time we have been on board for
		float t = MobiusTime.time - enterTime;

		// Make sure power is correct
		if (magic != Magic.None) {
			SetColour ();
		}

		// If t is positive need to renormalise
		if (t > 0)
			t = MobiusTime.Normalise (t);

		// A negative t is left unnormalised, so before entry the mineral sits back along its drift
		// line.
		Vector3 pos = enterPos + drift * t;

		// Screenwrap the x-coordinate
		pos.x = screenBoundsX.Wrap (pos.x);

		// Set the position
		transform.position = pos;

		// If the signs of t and deltaTime are different, we have passed over
		// from one to the other - so we need to change back to the original state
		if ((MobiusTime.deltaTime > 0 && tOld > 0 && t < 0) || (MobiusTime.deltaTime < 0 && tOld < 0 && t > 0)) {

			// Reset the collected state
			if (collected) {
				foreach (Animator anim in animators) {
					anim.SetTrigger(RESET);
				}
			}
			
			collectedBy.Clear ();
			collected = false;

			// Make sure power is set back
			magic = wasMagic;
			SetColour ();

			for (int i = 0; i < transform.childCount; i++) {
				transform.GetChild (i).gameObject.SetActive (true);
			}
		}

		// Set old value
		tOld = t;
	}

	private void SetColour()
	{
		// Set the graphic's power
		if (magic == Magic.None) {
			Game.instance.skin.SetMineralColor (transform);
		} else {
			// Cycles the UV x offset once per magicColourPeriod, e.g. with period 0.5 and time
			// 1.2, t is 0.2 and the offset grows by 0.4.
			float t = MobiusTime.time % magicColourPeriod;
			t = t / magicColourPeriod;

			Vector2 uvOff = magicColourUVOffset;
			uvOff.x += t;

			Game.instance.skin.SetMineralColor (transform, uvOff);
		}
	}

	#endregion
}
