/*
 * Sets the stick vector to point from the PlayerFly to the first touch in world units, scaled.
 * Without touch support it reads the keyboard axes instead. Each axis is then clamped to -1..1.
 */
using UnityEngine;

public class JoystickFollow : Joystick
{



    PlayerFly player;

    private PlayerFly Player
    {
        get
        {
            // The scene is searched only while no player is cached; a destroyed player compares
            // equal to null under Unity, so it is searched for again.
            if (player == null)
            {
                player = FindObjectOfType<PlayerFly>();
            }

            return player;
        }
    }

    public float scale = 1f;

    public override void Show(bool show) { }

	void Update() {
        // The vector is left untouched until a PlayerFly exists.
        if (Player == null) return;

        if (Input.touchSupported) {
            if (Input.touchCount == 0) joystick = Vector3.zero;
            else {
                Vector3 touch = Camera.main.ScreenToWorldPoint(Input.touches[0].position);
                // The cast drops z; a touch 2 units right of the player at scale 1 gives x 2,
                // clamped to 1.
                joystick = (Vector2) (touch - Player.transform.position);
                joystick *= scale;
            }
        } else {
            joystick.x = Input.GetAxis("Horizontal");
            joystick.y = Input.GetAxis("Vertical");
        }

        joystick.x = Mathf.Clamp(joystick.x, -1f, 1f);
        joystick.y = Mathf.Clamp(joystick.y, -1f, 1f);
    }
}
