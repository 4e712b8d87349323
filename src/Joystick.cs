/*
 * Abstract base for input sources that produce a 2D stick vector. The instance that last ran Awake
 * is stored statically, and its vector is read through static x and y.
 */
using UnityEngine;

public abstract class Joystick : MonoBehaviour
{
    public static Joystick theJoystick;

    public static float x
    {
        get { return theJoystick.joystick.x; }
    }

    public static float y
    {
        get { return theJoystick.joystick.y; }
    }

    public Vector2 joystick;

    void Awake()
    {
        // A later Awake on another joystick replaces this one as the static source.
        theJoystick = this;
        joystick = Vector2.zero;
    }

    public abstract void Show(bool show);

    public virtual void Recentre()
    {
        joystick = Vector3.zero;
    }
}
