/*
 * Touch-drag joystick. When the touch count changes, the centre sprite moves under the newest
 * touch. Each frame the average touch movement, scaled by screen DPI, is added to the stick
 * vector, together with the keyboard axes. The result is clamped to bounds and drives the stick
 * sprite's position and rotation. With no touches the vector resets and the sprites hide.
 */
using UnityEngine;

public class JoystickBounds : Joystick
{
    public bool showJoystick = false;

    public Transform centreSprite;
    public Transform joystickSprite;

    public Rect bounds;
    public float scale = 0.2f;

    int oldCount = 0;
    Touch[] touches;
    Vector2 oldMousePosition;

    void Start() {
        // scale becomes pixels of drag per stick unit; at 0.2 and 320 dpi, 64 pixels move the
        // stick by 1.
        scale *= Screen.dpi;
        touches = new Touch[2];
        oldMousePosition = (Vector2)Input.mousePosition;

        Show(false);
    }

    int GetTouches()
    {
        touches = Input.touches;
        return Input.touchCount;
    }

	void Update() {
        int count = GetTouches();
        if (count == 0) {
            joystick = Vector3.zero;
            oldCount = 0;
            Show(false);
        } else {
            if (count != oldCount) {
                Show(true);
                // The last touch in the array re-anchors the centre.
                int i = count - 1;
                Vector3 position = Camera.main.ScreenToWorldPoint(touches[i].position);
                position.z = 0;

                centreSprite.position = position;
                joystickSprite.localPosition = Vector3.zero;

                oldCount = count;
            }

            Vector2 delta = Vector2.zero;

            for (int i = 0; i < count; i++) {
                delta += touches[i].deltaPosition;
            }

            // count is at least 1 here; averaging makes two fingers moving together count as one
            // drag.
            delta /= count;

            joystick += delta / scale;
        }

        joystick.x += Input.GetAxis("Horizontal");
        joystick.y += Input.GetAxis("Vertical");

        joystick = bounds.Clamp(joystick);
        joystickSprite.localPosition = joystick;
        // Vector2.Angle is unsigned (0..180), so the sign of x splits left from right; at x = 0
        // Mathf.Sign gives 1.
        float angle = Mathf.Sign(joystick.x) * Vector2.Angle(Vector2.up, joystick);
        joystickSprite.localRotation = Quaternion.AngleAxis(angle, -Vector3.forward);
	}

    public override void Show(bool show)
    {
        // Sprites appear only when asked and when showJoystick is set.
        centreSprite.gameObject.SetActive(show && showJoystick);
        joystickSprite.gameObject.SetActive(show && showJoystick);
    }
}
