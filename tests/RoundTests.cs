/*
 * Plays rounds through the GameTest host to check the launch, steering, screen wrap, clones
 * replaying the recorded path, and time running faster or backwards. Launched starts a round and
 * makes the ship impervious once it exists, then runs past the launch before the given commands.
 * Step jumps the private game time and runs one frame, so the wave and clone tests can land on
 * exact times. The later tests build joysticks, a jet trail or path points by hand and compare
 * exact positions and scales traced from known inputs.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest
{
    /// <summary>
    /// Only x and y are compared, each to the given number of decimal places; z is ignored.
    /// </summary>
    static void At(float x, float y, Component c, int digits = 3)
    {
        Assert.Equal(x, c.transform.position.x, digits);
        Assert.Equal(y, c.transform.position.y, digits);
    }

    static PlayerFly Launched(params string[] commands)
    {
        // The ship exists 0.6 s after Play, so impervious can be set. The further 3.5 s ends 4.1 s
        // after Play, just past the launch at 4 s.
        Start("wait 1", "click Play", "wait 0.6");
        PlayerFly ship = Find<PlayerFly>();
        ship.impervious = true;
        Run("wait 3.5");
        Run(commands);
        return ship;
    }

    [Fact]
    public void PlayStartsARoundWhoseShipLaunchesFromTheFirstLauncher()
    {
        Start("wait 1", "click Play", "wait 1");
        string screen = Screen();

        Assert.Contains("text Score: 0", screen);
        Assert.Contains("text Text: 3", screen);
        Assert.DoesNotContain("image Play:", screen);
        Assert.Contains("state InGame, wave 0, time 0.5", screen);
        Assert.Contains("minerals 20, clones 0", screen);
        Assert.DoesNotContain("asteroids 0,", screen);
        Assert.Equal(2, All<Launch>().Length);
        Assert.Equal("classic-ingame", PlayingTrack().name);
        PlayerFly ship = Find<PlayerFly>();
        Assert.Equal("Launcher 1", ship.transform.parent.name);
        float width = 2 * Camera.main.orthographicSize * Camera.main.aspect;
        // The left copy sits one screen width, 2 × orthographicSize × aspect, to the left of the
        // ship.
        Assert.Equal(ship.transform.position.x - width, ship.transform.Find("left").position.x, 3);

        Run("wait 2.9");
        Assert.Equal("Launcher 1", ship.transform.parent.name);
        Run("wait 0.1");
        // At 3.9 s the ship still hangs from Launcher 1; by 4 s it has moved under CreateShips.
        Assert.Equal("CreateShips", ship.transform.parent.name);
        Assert.True(UIManager.Instance.JoystickUI.activeSelf);
        Assert.Contains("text Text: GO", Screen());
    }

    [Fact]
    public void KeysAndJoysticksSteerTheShipWhichWrapsAndStopsAtTheTopAndBottom()
    {
        PlayerFly ship = Launched();
        Transform t = ship.transform;
        Vector3 a = t.position;
        Run("key Right 1");
        Assert.InRange(t.position.x - a.x, 2.2f, 2.35f); // sideAcc ramps up to maxSideSpeed
        a = t.position;
        Run("key Up 1");
        Assert.InRange(t.position.y - a.y, 2.3f, 2.45f);
        Assert.InRange(t.Find("middle").GetComponent<JetTrail>().trail.localScale.y, 1.4f, 1.75f);

        // The ship's y is limited so its "Top" child reaches the top of the view, not the ship's
        // own centre.
        float top = Camera.main.ViewportToWorldPoint(Vector3.one).y - t.Find("Top").localPosition.y;
        t.position = new Vector3(0, top - 1, 0);
        Run("key Up 1");
        At(0, top, ship);
        t.position = new Vector3(0, 1 - top, 0);
        Run("key Down 1");
        // The bottom limit mirrors the top one, at -top.
        At(0, -top, ship);
        float left = Camera.main.ViewportToWorldPoint(Vector3.zero).x;
        t.position = new Vector3(left + 0.5f, 0, 0);
        Run("key Left 1", "wait 0.3");
        // Starting half a unit inside the left edge and steering left, the ship wraps to the right
        // side of the screen.
        Assert.InRange(t.position.x, 1, -left);

        a = t.position;
        // A 100-pixel drag to the right over 0.5 s steers like the Right key.
        Run("touch 540 960", "drag 100 0 0.5");
        Assert.Contains("image JoystickStick", Screen());
        Run("release");
        Assert.True(t.position.x > a.x + 0.3f);
        Run("wait 0.3");

        GameObject follow = new GameObject("Follow");
        follow.AddComponent<JoystickFollow>();
        a = t.position;
        // With JoystickFollow added, a touch at the left edge moves the ship left.
        Run("touch 0 960", "wait 0.5", "release");
        Assert.True(t.position.x < a.x - 0.3f);
        Run("wait 0.3");

        Object.Destroy(follow);
        // An Animator is added before JoystickSimple, as in the later joystick test.
        new GameObject("Simple").AddComponent<Animator>().gameObject.AddComponent<JoystickSimple>();
        a = t.position;
        Run("touch 540 960", "drag 0 -100 0.5", "release");
        Assert.True(t.position.y < a.y - 0.3f);
    }

    [Fact]
    public void EachWaveAClonePlaysTheRecordedPathBackMirroredOnOddWaves()
    {
        // Clicking Achievements before Play unlocks "First launch", checked at the end.
        Start("wait 1", "click Achievements", "click Play", "wait 0.6");
        Find<PlayerFly>().impervious = true;
        Run("wait 20");
        Assert.Contains("wave 1,", Screen());
        CloneFly clone = Find<CloneFly>();
        CreateShips ships = Find<CreateShips>();
        // The clone replays the path delay seconds behind game time. The loop finds the first
        // recorded point at or after that time.
        float t = MobiusTime.time - clone.delay;
        int i = 0;
        while (ships.GetTimePoint(i) < t) i++;
        Vector3 p = ships.GetPosition(i);
        Assert.True(p.x < 0);
        // On odd wave 1 the clone is at the point's mirrored x, to 1 decimal place.
        At(-p.x, p.y, clone, 1);
        Assert.Equal(new[] { "First launch" }, UM_GameServiceManager.Achievements);
    }

    [Fact]
    public void TimeKeysSpeedUpAndReverseGameTimeAndEverythingRetracesIt()
    {
        Launched("key X 2");
        // Two seconds of X raise the multiplier to 2.2.
        Assert.Equal(2.2f, MobiusTime.multiplier, 3);
        Run("wait 7.5");
        AsteroidDrift asteroid;
        // Waits until some asteroid is within y -6 to 6, so its movement can be seen.
        while ((asteroid = System.Array.Find(All<AsteroidDrift>(), d => Mathf.Clamp(d.transform.position.y, -6, 6) == d.transform.position.y)) == null)
            Run("wait 0.1"); // one in view
        Assert.Contains("wave 1,", Screen());
        float t1 = MobiusTime.time;
        var moving = new Component[] { Find<CloneFly>(), Find<MineralDrift>(), asteroid };
        Vector3[] before = System.Array.ConvertAll(moving, c => c.transform.position);

        Run("key Z 6");
        // Six seconds of Z turn the multiplier to -1.4, yet time is still more than 2 s past t1.
        Assert.Equal(-1.4f, MobiusTime.multiplier, 3);
        Assert.True(MobiusTime.time > t1 + 2);
        Assert.NotEqual(before[2], asteroid.transform.position);
        while (MobiusTime.time > t1) Run("wait 0.0167");
        // Once time has run back to t1, the clone, the mineral and the asteroid are each within
        // 0.2 of where they were.
        for (int i = 0; i < moving.Length; i++) Assert.InRange((moving[i].transform.position - before[i]).magnitude, 0, 0.2f);

        while (MobiusTime.time > 21) Run("wait 0.1");
        AudioSource launch = GameObject.Find("Launcher 2").GetComponent<AudioSource>();
        Assert.True(launch.isPlaying);
        Assert.Equal(MobiusTime.time - 20, launch.time, 1);
        // The second launcher's sound plays backwards with the multiplier, at game time minus 20.
        Assert.Equal(-1.4f, launch.pitch, 3);
        while (MobiusTime.time > 19.9f) Run("wait 0.1");
        Assert.Contains("wave 0,", Screen());
        // Back in wave 0 the clone is inactive.
        Assert.False(moving[0].gameObject.activeInHierarchy);
    }

    static void Step(float time)
    {
        // Sets the private time directly; the one-frame wait then lets everything react to it.
        MobiusTime.Instance.Set("_Time", time);
        Run("wait 0.0167");
    }

    [Fact]
    public void GameTimeFoldsIntoTwoWavesAndEachWaveChangeFiresOnceBackwardsToo()
    {
        Start("wait 1");
        Assert.Equal(-15f, MobiusTime.Normalise(25f), 3);
        Assert.Equal(-20f, MobiusTime.Normalise(20f), 3);
        Assert.Equal(5f, MobiusTime.Normalise(5f), 3);
        // 25 and 20 both drop by 40, to -15 and -20, while 5 and -30 are returned unchanged.
        Assert.Equal(-30f, MobiusTime.Normalise(-30f), 3);

        var waves = new List<int>();
        MobiusTime.AddNewWaveHandler(waves.Add);
        Step(95);
        MobiusTime.multiplier = -1;
        Step(0);
        Run("wait 0.5");
        // Jumping forward to 95 fires wave 4 once. Running back to 0 fires -1 once, not every wave
        // in between.
        Assert.Equal(new[] { 4, -1 }, waves);
        Assert.Equal(-1, MobiusTime.animator.GetInteger("Wave"));
    }

    [Fact]
    public void ThePathDropsLaterPointsAndClonesReplayMirrorRewindAndExplode()
    {
        Start("wait 1");
        // A multiplier of 0 stops time from moving between frames, so only Step sets it.
        MobiusTime.multiplier = 0;
        CreateShips ships = Find<CreateShips>().Set("timePoints", new List<float>()).Set("positions", new List<Vector3>());
        ships.Add(0, Vector3.zero);
        ships.Add(1, new Vector3(9, 9, 0));
        ships.Add(2, new Vector3(9, 9, 0));
        ships.Add(1, new Vector3(1, 2, 0));
        ships.Add(2, new Vector3(3, 4, 0));
        // Adding time 1 again drops the later point at 2, then 2 is added anew. The result is
        // three points, 0, 1 and 2, with (1, 2) at time 1.
        Assert.Equal(3, ships.nTimePoints);
        Assert.Equal(1f, ships.GetTimePoint(1));
        Assert.Equal(new Vector3(1, 2, 0), ships.GetPosition(1));

        CloneFly a = Pool.Instance.Spawn(ships.clonePrefab), b = Pool.Instance.Spawn(ships.clonePrefab);
        a.delay = 10;
        b.delay = 9;
        b.flipped = true;
        a.Initialise();
        b.Initialise();
        Step(10.5f);
        // a, delayed by 10, is 0.5 s along the path at time 10.5: halfway from (0, 0) to (1, 2),
        // so (0.5, 1).
        At(0.5f, 1, a);
        // b, delayed by 9, is at path time 1.5: halfway from (1, 2) to (3, 4), which gives (2, 3),
        // mirrored to (-2, 3).
        At(-2, 3, b);
        Step(9.5f);
        // At 9.5, a's path time is -0.5, before the first point, so it goes inactive without
        // exploding.
        Assert.False(a.gameObject.activeInHierarchy);
        At(-0.5f, 1, b);
        Assert.Null(Find<Explosion>());
        Step(11.5f);
        // At 11.5, b's path time of 2.5 is past the last point. It deactivates and explodes where
        // it last stood, (-0.5, 1).
        Assert.False(b.gameObject.activeInHierarchy);
        At(-0.5f, 1, Find<Explosion>());
    }

    [Fact]
    public void JoysticksAddUpDragsAndClampTheirValues()
    {
        Start("wait 1");
        UIManager.Instance.JoystickUI.SetActive(true);
        JoystickBounds bounds = Find<JoystickBounds>();
        GameObject go = new GameObject("Sticks");
        go.AddComponent<Animator>();
        JoystickSimple simple = go.AddComponent<JoystickSimple>();
        JoystickFollow follow = go.AddComponent<JoystickFollow>();
        PlayerFly player = new GameObject("Player").AddComponent<PlayerFly>();
        player.enabled = false;
        player.transform.position = new Vector3(0, -3, 0);
        follow.scale = 0.5f;

        Run("touch 540 960", "drag 16 0 0.0167");
        // A 16-pixel drag already gives 0.5 on both bounded sticks.
        Assert.Equal(new Vector2(0.5f, 0), bounds.joystick);
        Assert.Equal(new Vector2(0.5f, 0), simple.joystick);
        Run("drag 108 0 0.0167", "drag -16 0 0.0167");
        Assert.Equal(new Vector2(0.5f, 0), bounds.joystick);
        // After a further 108 pixels and a 16-pixel drag back, both still read 0.5. JoystickFollow
        // reads x 0.45 and y 1.
        Assert.Equal(new Vector2(0.5f, 0), simple.joystick);
        Assert.Equal(0.45f, follow.joystick.x, 3);
        Assert.Equal(1f, follow.joystick.y);

        Run("release", "wait 0.0167");
        Assert.Equal(Vector2.zero, bounds.joystick);
        Assert.Equal(Vector2.zero, simple.joystick);
        // Releasing sets all three back to zero.
        Assert.Equal(Vector2.zero, follow.joystick);
        Input.touchSupported = false;
        Run("key Left 0.0167");
        // Without touch support, JoystickFollow takes the arrow keys: Left gives (-1, 0).
        Assert.Equal(new Vector2(-1, 0), follow.joystick);
    }

    [Fact]
    public void JetTrailLengthGrowsWithSpeedWithinItsLimits()
    {
        JetTrail jet = new GameObject("Ship").AddComponent<JetTrail>();
        jet.trail = new GameObject("Trail").transform;
        jet.trail.gameObject.AddComponent<SpriteRenderer>();
        // Only the speed counts: (3, 4) has speed 5 and gives 1. Speed 7 gives 1.44, 0 gives
        // 0.4019, and 20 is held at 2.
        foreach ((Vector2 v, float length) in new[] { (new Vector2(0, 7), 1.44f), (new Vector2(3, 4), 1f), (Vector2.zero, 0.4019f), (new Vector2(0, 20), 2f) })
        {
            jet.Velocity = v;
            jet.Update();
            Assert.Equal(length, jet.trail.localScale.y, 3);
        }
        jet.Show(false);
        jet.Update();
        // Hiding sets the length to 0 and turns the trail's renderer off.
        Assert.Equal(0f, jet.trail.localScale.y);
        Assert.False(jet.trail.GetComponent<SpriteRenderer>().enabled);
    }
}
