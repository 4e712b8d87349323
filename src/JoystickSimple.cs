/*
 * Relative touch-drag stick. The average touch movement, scaled by DPI, and the keyboard axes are
 * added to a vector clamped to -1..1 per axis. An Animator "Visible" bool shows the hint only
 * while no finger is down and Show(true) was the last call.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class JoystickSimple : Joystick
{
    private static string VISIBLE = "Visible";

    private Animator animator;
    public bool shown = false;

    public float scale = 0.2f;

	protected void Start() {
        // Converts scale to pixels per unit; at 0.2 and 320 dpi, 64 pixels of drag make 1 unit.
        scale *= Screen.dpi;

        animator = GetComponent<Animator>();
        animator.SetBool(VISIBLE, false);
	}
	
	protected void Update()
	{
        // Lifting every finger resets the vector, and only then may the hint reappear.
        if (Input.touchCount == 0) {
            joystick = Vector3.zero;
            if (shown)
                animator.SetBool(VISIBLE, true);
        } else
        {
            animator.SetBool(VISIBLE, false);

            Vector2 delta = Vector2.zero;

            for (int i = 0; i < Input.touchCount; i++)
            {
                delta += Input.touches[i].deltaPosition;
            }

            delta /= Input.touchCount;

            joystick += delta / scale;
        }

        joystick.x += Input.GetAxis("Horizontal");
        joystick.y += Input.GetAxis("Vertical");


        joystick.x = Mathf.Clamp(joystick.x, -1f, 1f);
        joystick.y = Mathf.Clamp(joystick.y, -1f, 1f);
	}

    public override void Show(bool show)
    {
        // Show(false) hides at once; Show(true) only takes effect in a later Update with no
        // touches.
        shown = show;
        if (!shown)
        {
            animator.SetBool(VISIBLE, false);
        }
    }
}
