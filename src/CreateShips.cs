/*
 * Records the player's path as time-stamped positions and spawns the launchers, the player and one
 * clone per wave that replays that path. Restart resets the lists and must run before Add or the
 * getters, wave events from MobiusTime drive LaunchClone, and skin changes re-skin the launchers
 * and the active clones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Handles creation and management of space ships.
// - Keeps trail of the player's ship
// - Keeps list of ship clones
public class CreateShips : MonoBehaviour
{
	#region Inspector variables

	public PlayerFly playerPrefab;
	public Launch launcherPrefab;
	public CloneFly clonePrefab;

	[Header("Debugging")]

	[SerializeField]
	private bool isDebugging = false;

	#endregion


	#region Variables

	private PlayerFly player;
	private List<float> timePoints;
	private List<Vector3> positions;
	private List<Launch> launchers = new List<Launch>();
	private List<CloneFly> clones = new List<CloneFly>();

	#endregion


	#region Methods

	protected void Awake() {
		// The skin event is static, so the handler is removed in OnDestroy to stop calls reaching
		// a destroyed spawner.
		SkinManager.OnSkinChanged += OnSkinChanged;
	}

	protected void OnDestroy() {
		SkinManager.OnSkinChanged -= OnSkinChanged;
	}

	public void Restart ()
	{
		MobiusTime.AddNewWaveHandler (LaunchClone);

		launchers.Clear();

		Launch launcher = Singleton<Pool>.Instance.Spawn<Launch>(launcherPrefab);
		launchers.Add (launcher);
		launcher.name = "Launcher 1";
		launcher.startTime = 0;
		launcher.transform.SetParent (transform);
		launcher.flipped = Game.instance.flipped;
		launcher.Initialise ();

		Launch launchRight = Singleton<Pool>.Instance.Spawn<Launch>(launcherPrefab);
		launchers.Add (launchRight);
		launchRight.name = "Launcher 2";
		// The second launcher starts one wave later and faces the opposite way to the first.
		launchRight.startTime = MobiusTime.waveDuration;
		launchRight.transform.SetParent (transform);
		launchRight.flipped = !Game.instance.flipped;
		launchRight.Initialise ();

		timePoints = new List<float>();
		positions = new List<Vector3>();

		player = Singleton<Pool>.Instance.Spawn<PlayerFly>(playerPrefab);
		// The player rides the first launcher at its origin until it launches.
		player.transform.SetParent (launcher.transform);
		player.transform.localPosition = new Vector3 (0f, 0f, 0f);
		player.Initialise ();

		clones.Clear();
	}

	// Launch a ship
	private void LaunchClone (int wave)
	{
		if (isDebugging) {
			Debug.Log ("[CreateShips.LaunchClone] wave = " + wave);
		}

		// Do not create any ships on the first wave or if time has been paused
		if (MobiusTime.time > 0 && MobiusTime.multiplier > 0) {
			// Add a new clone
			CloneFly clone = Singleton<Pool>.Instance.Spawn<CloneFly>(clonePrefab);
			
			clones.Add (clone);
			clone.name = "Clone " + wave;
			clone.transform.SetParent (transform);
			// Odd waves fly mirrored, so wave 3 is flipped with a delay of three wave durations
			// and replays the path from its start.
			clone.flipped = (wave % 2 == 1);
			clone.delay = wave * MobiusTime.waveDuration;
			
			// Initialise the new clone
			clone.Initialise ();
		}
	}

	public void Add (float time, Vector3 position)
	{
		// Drops every stored point at or after the new time so times stay strictly increasing and
		// both lists stay the same length; adding 1.5 to 0, 1, 2 leaves 0, 1, 1.5.
		while (timePoints.Count > 0 && time <= timePoints.Last ()) {
			timePoints.RemoveAt (timePoints.Count - 1);
			positions.RemoveAt (positions.Count - 1);
		}

		timePoints.Add (time);
		positions.Add (position);
	}

	public int nTimePoints {
		get {
			return timePoints.Count;
		}
	}

	public float GetTimePoint (int i)
	{
		return timePoints [i];
	}
	
	public Vector3 GetPosition (int i)
	{
		return positions [i];
	}

	private void OnSkinChanged (Skin skin)
	{
		// Launchers
		for (int i = 0; i < launchers.Count; i++) {
			launchers[i].SwapSprites();
		}

		// Clones
		for (int i = 0; i < clones.Count; i++) {
			// Only do active clones
			if (clones[i].gameObject.activeInHierarchy) {
				clones[i].SwapSprites();
			}
		}
	}
		
	#endregion
}
