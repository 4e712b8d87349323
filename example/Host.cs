/*
 * Runs the game without a device. Start registers the scene builders, loads the loading scene and
 * steps three frames; Program then passes each typed line to Run. Run splits the line into words,
 * changes Input, Screen or Application to match, and moves time on through Step or Wait, always in
 * whole frames of Frame seconds. Click and PrintScreen look up live objects by type on every call,
 * so they see only what exists at that frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Does the engine's part on a phone: loads the scenes, runs the frames at 60 a second and turns
// typed commands into taps, keys, touches and turns of the device (see README).
public static class Host
{
    /// <summary>
    /// The fixed length of every frame; Wait turns seconds into a count of these, so 0.5 s is 30
    /// frames.
    /// </summary>
    public const float Frame = 1f / 60f;

    /// <summary>
    /// Only these names work in the key command; any other name makes Run report a bad command.
    /// </summary>
    static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode>
    {
        { "Left", KeyCode.LeftArrow }, { "Right", KeyCode.RightArrow }, { "Up", KeyCode.UpArrow },
        { "Down", KeyCode.DownArrow }, { "Z", KeyCode.Z }, { "X", KeyCode.X },
    };

    public static void Start()
    {
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.Loading);
        // Frame 1 builds the loading scene, whose LoadScene loads the game in frame 2; frame 3 starts it.
        for (int i = 0; i < 3; i++) Step();
    }

    // Ends the scene as the engine does when the app quits: every object left is destroyed.
    public static void Quit()
    {
        foreach (GameObject go in Engine.objects.ToArray()) UnityEngine.Object.DestroyImmediate(go);
    }

    // One frame; while rotation is unlocked the screen follows the device first.
    public static void Step(Action input = null)
    {
        bool landscape = Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight;
        bool portrait = Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown;
        // The screen follows the device only under AutoRotation, by swapping width and height when
        // their order disagrees with the device. A 1080 by 1920 screen with the device in
        // LandscapeLeft becomes 1920 by 1080 before the frame runs. Face-up, face-down and unknown
        // orientations match neither flag, so the screen stays as it is.
        if (Screen.orientation == ScreenOrientation.AutoRotation
            && (landscape && Screen.height > Screen.width || portrait && Screen.width > Screen.height))
            (Screen.width, Screen.height) = (Screen.height, Screen.width);
        Engine.Step(Frame, input);
    }

    static void Wait(float seconds, Action each = null)
    {
        // Rounded to the nearest frame count: 0.1 s gives 6 frames, and anything under half a
        // frame gives 0, so no frame is stepped.
        int frames = Mathf.RoundToInt(seconds / Frame);
        for (int i = 0; i < frames; i++)
        {
            // The callback runs before each frame, so that frame sees its change.
            each?.Invoke();
            Step();
        }
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Runs one typed command; false on quit.
    public static bool Run(string line)
    {
        // Runs of spaces give no empty words, so a blank line yields none and is skipped.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        // A missing argument, an unparsable number, or an unknown key or orientation name throws
        // one of the exceptions caught below. The line is printed and reading goes on.
        try
        {
            switch (w[0])
            {
                case "quit":
                    // False stops Program's read loop, which then quits the scene.
                    return false;
                case "wait":
                    Wait(Number(w[1]));
                    break;
                case "click":
                    Click(w[1]);
                    break;
                case "key":
                    if (!keys.TryGetValue(w[1], out KeyCode key)) throw new ArgumentException("no key " + w[1]);
                    // The key stays down for the given seconds of frames. The release is only set
                    // here and is seen at the next frame that runs.
                    Input.SetKey(key, true);
                    Wait(Number(w[2]));
                    Input.SetKey(key, false);
                    break;
                case "touch":
                    Input.SetTouch(new Vector2(Number(w[1]), Number(w[2])));
                    Step();
                    break;
                case "drag":
                    // The offset is split evenly over the frames: "drag 3 0 0.5" gives 30 frames,
                    // each moving the touch by (0.1, 0). At least one frame is used, so a zero
                    // duration moves the whole offset at once instead of dividing by zero.
                    int frames = Math.Max(1, Mathf.RoundToInt(Number(w[3]) / Frame));
                    var delta = new Vector2(Number(w[1]) / frames, Number(w[2]) / frames);
                    Wait(frames * Frame, () => Input.MoveTouch(delta));
                    break;
                case "release":
                    Input.ReleaseTouch();
                    Step();
                    break;
                case "rotate":
                    // Only the device turns here; the screen follows at the next Step, and only if
                    // rotation is unlocked.
                    Input.deviceOrientation = Enum.Parse<DeviceOrientation>(w[1]);
                    break;
                case "network":
                    // Any word other than "off" turns the network back on.
                    Application.internetReachability = w[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "logging":
                    // As the box in the spawners' inspector: read at their next Restart.
                    foreach (CreateAsteroids spawner in UnityEngine.Object.FindObjectsOfType(typeof(CreateAsteroids))) spawner.logging = w[1] == "on";
                    foreach (CreateMinerals spawner in UnityEngine.Object.FindObjectsOfType(typeof(CreateMinerals))) spawner.logging = w[1] == "on";
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
        }
        return true;
    }

    // A tap on the button of the active object with that name, handled in the next frame.
    static void Click(string name)
    {
        // If several active buttons share the name, the first one returned is clicked.
        Button button = ((Button[])UnityEngine.Object.FindObjectsOfType(typeof(Button))).FirstOrDefault(b => b.name == name);
        if (button == null)
        {
            Console.WriteLine("click: no active button " + name);
            return;
        }
        // Walks from the button up through every parent, because a CanvasGroup anywhere above it
        // with interactable off blocks the tap.
        for (Transform t = button.transform; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && !group.interactable)
            {
                Console.WriteLine("click: " + name + " is not interactable now (" + t.name + ")");
                return;
            }
        }
        if (!button.interactable) Console.WriteLine("click: " + name + " is not interactable now");
        else Step(button.onClick.Invoke);
    }

    static string Vec(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", v.x, v.y);

    static int Count(Type type) => UnityEngine.Object.FindObjectsOfType(type).Length;

    public static void PrintScreen()
    {
        foreach (Text text in (Text[])UnityEngine.Object.FindObjectsOfType(typeof(Text)))
            Console.WriteLine("text " + text.name + ": " + text.text);
        foreach (Image image in (Image[])UnityEngine.Object.FindObjectsOfType(typeof(Image)))
            Console.WriteLine("image " + image.name + ": " + (image.sprite == null ? "none" : image.sprite.name) + " " + image.color);
        // There is no ship before launch or once it is destroyed, which prints as "none".
        PlayerFly ship = UnityEngine.Object.FindObjectOfType<PlayerFly>();
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
            "state {0}, wave {1}, time {2:0.00}, multiplier {3:0.00}, ship {4}, asteroids {5}, minerals {6}, clones {7}",
            global::Game.instance.GameState, MobiusTime.wave, MobiusTime.time, MobiusTime.multiplier,
            ship == null ? "none" : Vec(ship.transform.position),
            Count(typeof(AsteroidDrift)), Count(typeof(MineralDrift)), Count(typeof(CloneFly))));
        // Where the asteroids and minerals in view are, so that the ship can be steered.
        foreach (Type type in new[] { typeof(AsteroidDrift), typeof(MineralDrift) })
            Console.WriteLine(type.Name + " in view:" + string.Concat(UnityEngine.Object.FindObjectsOfType(type).Cast<Component>()
                .Where(c => Math.Abs(c.transform.position.y) <= Camera.main.orthographicSize).Select(c => " " + c.name + " " + Vec(c.transform.position))));
    }
}
