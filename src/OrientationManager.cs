/*
 * Tracks whether the device is held in portrait or landscape and resizes the main orthographic
 * camera to match. Update watches device readings only while the game is in Menus and restarts
 * CR_SetOrientation whenever the reading changes. The coroutine waits for the screen's width and
 * height to settle into the new shape, then sets the camera size, sends an analytics event and
 * raises OnOrientationChanged. LockScreenRotation pins the screen to the last reading, and while
 * locked the coroutine does nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;

public class OrientationManager : Singleton<OrientationManager> {
    public delegate void OrientationChangedDelegate(Orientation newOrientation);
    public static event OrientationManager.OrientationChangedDelegate OnOrientationChanged;

    [Header("Debugging")]
    [SerializeField]
    private bool isDebugging;

    [Header("Settings")]
    [SerializeField]
    private float baseSize = 6.0f;

    // State
    private bool isLocked = false;
    public Orientation Orientation { get { return this.orientation; } }
    public bool IsLocked { get { return this.isLocked; } }

    private Orientation orientation;
    /// <summary>
    /// Null until the first orientation is applied, which lets the first run apply unconditionally
    /// and skip the landscape wait.
    /// </summary>
    private Orientation? lastOrientation;
    /// <summary>
    /// Null until Update has seen a usable reading.
    /// </summary>
    private DeviceOrientation? lastDeviceOrientation;
    private Coroutine orientationCR;

    // Use this for initialization
    protected void Start() {
        // Start with auto rotation off
        LockScreenRotation(false);
        // Set orientation on start
        this.orientationCR = StartCoroutine(CR_SetOrientation());
    }

    // Update is called once per frame
    #region Update
    protected void Update() {
        // Rotation is only tracked while no round is played (Menus). During play the orientation,
        // and with it the high score slot, stays fixed.
        if (Game.instance.GameState != GameState.Menus) {
            return;
        }
        if (Input.deviceOrientation == DeviceOrientation.Unknown
            || Input.deviceOrientation == DeviceOrientation.FaceUp
            || Input.deviceOrientation == DeviceOrientation.FaceDown) {
            return;
        }
        // Check if orientation has changed
        if (this.lastDeviceOrientation != Input.deviceOrientation) {
            // A running coroutine may still be waiting on the old shape; it is stopped so that
            // only one run applies the newest reading.
            if (this.orientationCR != null) {
                StopCoroutine(this.orientationCR);
            }
            this.orientationCR = StartCoroutine(CR_SetOrientation());
        }
        this.lastDeviceOrientation = Input.deviceOrientation;
    }
    #endregion

    public void LockScreenRotation(bool _isLocked) {
        this.isLocked = _isLocked;
        if (this.isLocked) {
            // With no reading yet (null), no case matches and Screen.orientation is left as it
            // was.
            switch (this.lastDeviceOrientation) {
                case DeviceOrientation.PortraitUpsideDown:
                    Screen.orientation = ScreenOrientation.PortraitUpsideDown;
                    break;
                case DeviceOrientation.LandscapeLeft:
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                    break;
                case DeviceOrientation.LandscapeRight:
                    Screen.orientation = ScreenOrientation.LandscapeRight;
                    break;
                case DeviceOrientation.Portrait:
                    Screen.orientation = ScreenOrientation.Portrait;
                    break;
            }
        } else {
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
    }

    private IEnumerator CR_SetOrientation() {
        if (this.isLocked) {
            this.orientationCR = null;
            yield break;
        }
        this.orientation = GetOrientation();

        if (this.lastOrientation == null || this.orientation != this.lastOrientation) {
            if (this.orientation == Orientation.Portrait) {
                // Screen size can lag the rotation by frames; waiting until the screen is no
                // longer wider than tall keeps the camera from being sized for the old shape.
                yield return new WaitWhile(() => (Screen.width > Screen.height));
            } else if (this.orientation == Orientation.Landscape && this.lastOrientation != null) {
                yield return new WaitWhile(() => (Screen.height > Screen.width));
            }
            // Scales by the square root of height over width: with baseSize 6, a 1080x1920 screen
            // gives 6 × √1.78 ≈ 8, and 1920x1080 gives 6 × 0.75 = 4.5.
            Camera.main.orthographicSize = this.baseSize * Mathf.Sqrt((1.0f * Screen.height) / Screen.width);
            Analytics.CustomEvent("camera", new System.Collections.Generic.Dictionary<string, object> {
                    { "height", Screen.height }, { "width", Screen.width }
            });
            if (isDebugging) {
                Debug.Log(string.Format("Width: {0}, Height: {1}", Screen.width, Screen.height));
                Debug.Log("Orientation Changed: " + this.orientation.ToString());
                Debug.Log("Ortho Size: " + Camera.main.orthographicSize);
            }
            if (OnOrientationChanged != null) {
                OnOrientationChanged(this.orientation);
            }
            // Recorded only after the event, so a coroutine stopped during its wait leaves the
            // change to be applied again by the next run.
            this.lastOrientation = this.orientation;
        }

        this.orientationCR = null;
    }

    /// <summary>
    /// Landscape readings count as landscape, portrait ones (PortraitUpsideDown included) as portrait.
    /// A reading that says neither (unknown, lying flat) follows the screen's own shape.
    /// </summary>
    private Orientation GetOrientation() {
        return (Input.deviceOrientation == DeviceOrientation.LandscapeLeft
            || Input.deviceOrientation == DeviceOrientation.LandscapeRight
            || (Input.deviceOrientation != DeviceOrientation.Portrait
                && Input.deviceOrientation != DeviceOrientation.PortraitUpsideDown
                && Screen.width > Screen.height))
            ? Orientation.Landscape
            : Orientation.Portrait;
    }
}
