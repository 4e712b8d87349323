/*
 * Plays whole rounds through the GameTest host and checks scoring, the end of a round, the
 * game-over screen, leaderboard submission and wave spawning. The checks read the printed screen,
 * the captured console, PlayerPrefs and private fields. Place, Crash and Collect force a collision
 * by moving an asteroid or mineral's entry point onto the ship and then letting 0.1 s run. Each
 * test starts from GameTest's reset: empty PlayerPrefs, Random seeded with 1 and a fresh console
 * buffer. Counts such as 64 asteroids and 20 minerals therefore hold only because tests never run
 * in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class GameOverTests : GameTest
{

    /// <summary>
    /// The null-conditional covers only a name that finds no object. An object found without a Text
    /// component still makes the .text read fail.
    /// </summary>
    static string Text(string name) => GameObject.Find(name)?.GetComponent<Text>().text;

    /// <summary>
    /// Only non-public instance fields that the runtime type itself declares are matched. A
    /// misspelt name, a public field or a private field of a base class makes GetField return null,
    /// and GetValue then throws.
    /// </summary>
    static object Get(object o, string field) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    // Moves an asteroid or mineral onto the ship; the physics step does the rest.
    static void Place(Component c)
    {
        // enterTime and enterPos are set together, as the object's entry moment and entry point.
        // With both at the ship's current time and place, the object sits on the ship when the
        // next wait runs.
        c.Set("enterTime", MobiusTime.time).Set("enterPos", Object.FindObjectOfType<PlayerFly>().transform.position);
        Run("wait 0.1");
    }

    /// <summary>
    /// Takes the first asteroid FindObjectsOfType returns. Nothing sets impervious here, so in
    /// these tests this ends the round.
    /// </summary>
    static void Crash() => Place(All<AsteroidDrift>().First());

    static void Collect(int n)
    {
        // Take(n) places fewer minerals, without failing, when fewer than n exist. Each Place adds
        // a 0.1 s wait, so Collect(3) runs 0.3 s.
        foreach (MineralDrift m in All<MineralDrift>().Take(n)) Place(m);
    }

    [Fact]
    public void FlyingIntoAMineralScoresFiftyRaisesTheHighScoreAndFiresItsMagic()
    {
        // The 4 s wait covers the launch. RoundTests shows the ship leaving its launcher 4 s after
        // Play.
        Start("wait 1", "click Play", "wait 4");
        PlayerFly ship = Find<PlayerFly>();
        // Keeps asteroids met on the way from ending the round before a mineral is reached.
        ship.impervious = true;
        // Whichever mineral gets hit, its magic is then known, so the StopTime trigger can be
        // checked.
        foreach (MineralDrift m in All<MineralDrift>()) m.magic = MineralDrift.Magic.StopTime;
        // At most 300 steps of 0.1 s, about 30 s. The loop stops as soon as the score leaves 0.
        for (int i = 0; i < 300 && Game.instance.scorekeeper.Score == 0; i++)
        {
            Vector3 s = ship.transform.position;
            // Targets the lowest mineral that is at least 0.5 above the ship and below y = 8.
            MineralDrift m = All<MineralDrift>().Where(m => m.transform.position.y > s.y + 0.5f && m.transform.position.y < 8).OrderBy(m => m.transform.position.y).FirstOrDefault();
            float dx = m == null ? 0 : m.transform.position.x - s.x;
            // Within 0.2 horizontally the ship just waits; otherwise it taps 0.1 s toward the
            // target. For example dx = -1.3 gives "key Left 0.1". With no target, dx is 0 and the
            // ship waits.
            Run(Math.Abs(dx) < 0.2f ? "wait 0.1" : dx < 0 ? "key Left 0.1" : "key Right 0.1");
        }
        string screen = Screen();
        // The trailing newline makes the match exact, so a score of 500 would not pass.
        Assert.Contains("text Score: 50\n", screen);
        Assert.Contains("text HighScore: 50\n", screen);
        Assert.True(MobiusTime.animator.IsTriggerSet("StopTime"));
        // Only the collected mineral has lost its magic, so exactly one mineral was taken.
        Assert.Single(All<MineralDrift>(), m => m.magic == MineralDrift.Magic.None);
    }

    [Fact]
    public void AnAsteroidInTheShipsPathEndsTheRoundAndAPairLeavesEachWave()
    {
        Start("wait 1", "click Play", "wait 4");
        // The ship is not impervious here. The loop waits up to 80 × 0.25 = 20 s for an asteroid
        // to destroy it, which makes Find return null.
        for (int i = 0; i < 80 && Find<PlayerFly>() != null; i++) Run("wait 0.25");
        Assert.Equal(GameState.PostGame, Game.instance.GameState);
        Assert.Contains("Analytics: gameover {wave: 0, score: 0}", Output);
        Assert.True(Find<Explosion>().GetComponent<AudioSource>().isPlaying);
        // Play hands the menu's sprites out again: every middle copy has its collider, no edge copy's is on.
        var colliders = All<AsteroidDrift>().Select(a => a.transform.Find("middle").GetComponent<Collider2D>()).ToList();
        // Each middle copy's collider is on exactly when its sprite is visible.
        Assert.All(colliders, c => Assert.Equal(c.GetComponent<SpriteRenderer>().isVisible, c.enabled));
        // The property pattern is false for a null collider, so a left copy with no collider also
        // passes.
        Assert.DoesNotContain(All<AsteroidDrift>(), a => a.transform.Find("left").GetComponent<Collider2D>() is { enabled: true });
        Assert.DoesNotContain("DisableColliderOffscreen", Output);
        // At least one middle collider is off, so the visibility rule was really exercised.
        Assert.Contains(colliders, c => !c.enabled);
        // The comma keeps counts such as 640 from matching.
        Assert.Contains("asteroids 64,", Screen());
        while (MobiusTime.wave == 0) Run("wait 1");
        // Six seconds into wave 1 the count has dropped by one pair, from 64 to 62.
        Run("wait 6");
        Assert.Contains("asteroids 62,", Screen());
    }

    [Fact]
    public void TheGameOverScreenCountsUpSavesTokensAndTheBestAndItsButtonsLeave()
    {
        // Saved values shown later as HighScoreValue and TokenValue.
        PlayerPrefs.SetInt("hsp", 60);
        PlayerPrefs.SetInt("t", 3);
        Start("wait 1", "click Play", "wait 4");
        // Three minerals at 50 points each give 150, then the crash ends the round.
        Collect(3);
        Crash();
        Run("wait 2.9");
        // At 2.9 s the screen still shows the stored best and no "New" label.
        Assert.Equal("60", Text("HighScoreValue"));
        Assert.Null(GameObject.Find("New"));
        // Waits in frames of about 1/60 s, up to 100 frames, until the score starts counting up.
        for (int i = 0; i < 100 && Text("ScoreValue") is null or "0"; i++) Run("wait 0.0167");
        Assert.NotEqual("150", Text("ScoreValue"));
        // A touch skips the count-up to the final 150. "New" appears because 150 beats the stored
        // 60.
        Run("touch 540 960", "release");
        Assert.Equal("150", Text("ScoreValue"));
        Assert.NotNull(GameObject.Find("New"));
        Run("wait 0.1");
        // 150 points earn one token, shown first as a pending "+1" next to the old 3.
        Assert.Equal(("3", "+1"), (Text("TokenValue"), Text("NewTokens")));
        Run("wait 1");
        Assert.Equal(("4", null), (Text("TokenValue"), Text("NewTokens")));
        // Both the merged tokens and the new best are written to PlayerPrefs.
        Assert.Equal((4, 150), (PlayerPrefs.GetInt("t"), PlayerPrefs.GetInt("hsp")));

        Run("click Restart", "wait 4");
        Assert.Equal(GameState.InGame, Game.instance.GameState);
        Crash();
        // The Store shows the token total saved by the previous round.
        Run("wait 3", "click Store", "wait 1");
        Assert.Contains("text Tokens: 4\n", Screen());
        Run("click Back", "wait 1", "click Play", "wait 4");
        Crash();
        Run("wait 3", "click Menu", "wait 1");
        // Menu leaves the game-over screen for the main menu, so the GameOver object is gone.
        Assert.Contains("image Play:", Screen());
        Assert.Null(GameObject.Find("GameOver"));
    }

    [Fact]
    public void ScoresAreSubmittedOnlyOnlineAndAHigherLeaderboardBestReplacesTheHighScore()
    {
        // The network is off before the first round, so its 50 points must not be submitted.
        Start("network off", "wait 1", "click Play", "wait 4");
        Collect(1);
        Crash();
        Run("wait 5");
        Assert.DoesNotContain("GameService: submitted", Output);
        UM_GameServiceManager service = UM_GameServiceManager.Instance;
        Run("network on");
        service.Connect();
        // A best of 900 is put on the leaderboard directly. The service is then disconnected, so
        // the next round has to connect again by itself.
        service.SubmitScore("highscoresPortrait", 900);
        service.Disconnect();
        Run("click Restart", "wait 4");
        Collect(1);
        Crash();
        Run("wait 5");
        Assert.Contains("GameService: submitted 50 to highscoresPortrait", Output);
        Assert.Equal(UM_ConnectionState.CONNECTED, service.ConnectionSate);
        // The leaderboard's 900 beats the local best of 50. It replaces the best both in memory
        // and in the "hsp" key.
        Assert.Equal((900, 900), (Game.instance.scorekeeper.HighScore, PlayerPrefs.GetInt("hsp")));
    }

    [Fact]
    public void ScorekeeperCountsOnlyInGameKeepsABestPerOrientationAndSavesThem()
    {
        PlayerPrefs.SetInt("t", 7);
        PlayerPrefs.SetInt("hsl", 300);
        Start("wait 1");
        Scorekeeper k = Game.instance.scorekeeper;
        // Outside a round the points are ignored. Tokens are already loaded from "t".
        k.AddPoints(50);
        Assert.Equal((0, 7), (k.Score, k.Tokens));
        Run("click Play", "wait 1");
        k.AddPoints(120);
        // 120 points raise the Portrait best from nothing to 120.
        Assert.Equal(120, k.HighScore);
        OrientationManager.Instance.Set("orientation", Orientation.Landscape);
        // Landscape has its own best, read from "hsl".
        Assert.Equal(300, k.HighScore);
        k.AddPoints(200);
        // The score keeps running: 120 + 200 = 320, which beats the Landscape 300.
        Assert.Equal(320, k.HighScore);
        k.Tokens = 9;
        k.SaveValues();
        // A new Scorekeeper loads whatever SaveValues wrote.
        Scorekeeper saved = new GameObject().AddComponent<Scorekeeper>();
        Assert.Equal((9, 320), (saved.Tokens, saved.HighScore));
        OrientationManager.Instance.Set("orientation", Orientation.Portrait);
        // Switching back shows that the Portrait best of 120 was saved too.
        Assert.Equal(120, saved.HighScore);
    }

    [Fact]
    public void AMineralGoesToThePlayerOnceAndToEachCloneForItselfUntilTimeRunsBackPastItsEntry()
    {
        Start("wait 1", "click Play", "wait 1");
        MineralDrift m = Find<MineralDrift>();
        m.magic = MineralDrift.Magic.ReverseTime;
        Animator anim = m.transform.Find("middle").GetComponent<Animator>();
        Collider2D player = Find<PlayerFly>().transform.Find("middle").Find("Hull").GetComponent<Collider2D>();
        Collider2D[] clones = { Clone(), Clone() };
        Scorekeeper k = Game.instance.scorekeeper;
        m.OnTriggerEnter2D(clones[0]);
        // A second entry by the same clone adds nothing.
        m.OnTriggerEnter2D(clones[0]);
        Assert.Equal((50, MineralDrift.Magic.None), (k.Score, m.magic));
        Assert.True(anim.IsTriggerSet("CollectClone"));
        // The clone's pickup clears the magic without firing the ReverseTime trigger.
        Assert.False(MobiusTime.animator.IsTriggerSet("ReverseTime"));
        m.OnTriggerEnter2D(player);
        m.OnTriggerEnter2D(player);
        m.OnTriggerEnter2D(clones[1]);
        // The three further contacts add just 50 in total, for a score of 100.
        Assert.Equal(100, k.Score);
        Assert.True(anim.IsTriggerSet("CollectPlayer"));
        m.enterTime = MobiusTime.time - 1;
        Run("wait 0.05");
        // Game time first passes the entry time going forward, then is seen behind it, as if time
        // ran back past the entry.
        m.enterTime = MobiusTime.time + 1;
        Run("wait 0.05");
        Assert.True(anim.IsTriggerSet("Reset"));
        m.OnTriggerEnter2D(clones[0]);
        // After the Reset, the same clone can score again: 100 + 50 = 150.
        Assert.Equal(150, k.Score);
    }

    static Collider2D Clone()
    {
        Transform t = new GameObject { layer = Scenes.CloneLayer }.transform;
        t.gameObject.SetActive(false);
        for (int i = 0; i < 2; i++)
        {
            Transform child = new GameObject().transform;
            child.SetParent(t);
            t = child;
        }
        // The collider sits on the grandchild, two levels below the layer-tagged root. This
        // matches the depth of the player's middle/Hull collider.
        return t.gameObject.AddComponent<CircleCollider2D>();
    }

    [Fact]
    public void EachWaveFromStartDeletingOnWaveSendsOnePairAwayAndOneMoreMineralComesInGame()
    {
        Start("wait 1");
        // The test keeps this same list instance and watches its count change as waves are forced.
        var asteroids = (List<AsteroidDrift>)Get(Find<CreateAsteroids>(), "spawnedAsteroids");
        AsteroidDrift[] before = asteroids.ToArray();
        // Wave 0 removes nothing and leaves all 64.
        MobiusTime.Instance._NewWave(0);
        Assert.Equal(64, asteroids.Count);
        MobiusTime.Instance._NewWave(1);
        string[] gone = before.Except(asteroids).Select(a => a.name).ToArray();
        Assert.Equal(2, gone.Length);
        // Except keeps the order of before, so the pair appears as a name followed by the same
        // name with an "f" added.
        Assert.Equal(gone[0] + "f", gone[1]);
        Find<CreateAsteroids>().startDeletingOnWave = -1;
        MobiusTime.Instance._NewWave(2);
        // With startDeletingOnWave at -1, wave 2 leaves the count at 62.
        Assert.Equal(62, asteroids.Count);

        CreateMinerals minerals = Find<CreateMinerals>();
        minerals.OnNewWave(1);
        // Before Play, a new wave spawns no minerals.
        Assert.Empty(All<MineralDrift>());
        Run("click Play", "wait 1");
        minerals.magicalWave = 2;
        minerals.OnNewWave(1);
        minerals.OnNewWave(1);
        // A round starts with 20 minerals. Two wave-1 calls add one each, giving 22.
        Assert.Equal(22, All<MineralDrift>().Length);
        minerals.OnNewWave(2);
        // With magicalWave at 2, only the pair "Mineral 11" and its "f" copy get SlowTime.
        Assert.Equal(new[] { "Mineral 11", "Mineral 11f" }, All<MineralDrift>().Where(m => m.magic == MineralDrift.Magic.SlowTime).Select(m => m.name));
    }

    [Fact]
    public void TheGameOverScreenGivesATokenPerHundredShowsNewOnlyForABestAndLogsAFailedSubmit()
    {
        Start("network off", "wait 1");
        Scorekeeper k = Game.instance.scorekeeper;
        GameOverScreen screen = UIManager.Instance.GameOverScreen;
        k.Tokens = 2;
        // The private fields are set directly, so Show runs without a round having been played.
        k.Set("score", 299).Set("lastRoundHighScore", 300);
        screen.Show();
        // Tokens are saved as soon as Show runs. 2 + 299 / 100 (rounded down to 2) = 4.
        Assert.Equal(4, PlayerPrefs.GetInt("t"));
        Run("wait 3");
        Assert.Equal(("299", "4"), (Text("ScoreValue"), Text("TokenValue")));
        // 299 does not beat the last best of 300, so no "New" label.
        Assert.Null(GameObject.Find("New"));
        k.Set("score", 99).Set("lastRoundHighScore", 0);
        screen.Show();
        Run("wait 3");
        // 99 points earn no token, so the total stays at 4. "New" shows because 99 beats 0.
        Assert.Equal(("99", "4"), (Text("ScoreValue"), Text("TokenValue")));
        Assert.NotNull(GameObject.Find("New"));

        MethodInfo submitted = typeof(GameOverScreen).GetMethod("OnScoreSubmitted", BindingFlags.Instance | BindingFlags.NonPublic);
        // A null result is passed to the private callback, as well as a failed one carrying a
        // leaderboard value of 5000.
        submitted.Invoke(screen, new object[] { null });
        submitted.Invoke(screen, new object[] { new UM_LeaderboardResult(new UM_Leaderboard(5000), new UM_Error("offline")) });
        // The log names the orientation and prints (null) for a missing message.
        Assert.Contains("Orientation: Portrait\nMessage: (null)", Output);
        Assert.Contains("Message: offline", Output);
        // The failed result's 5000 does not become the best.
        Assert.Equal(0, k.HighScore);
    }
}
