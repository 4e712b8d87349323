/*
 * Launches the game with Neon saved as the active skin and checks the state after three seconds:
 * camera size, loader removed, only the main menu with its Neon decor and music, and asteroids
 * placed in mirrored pairs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartLoadsTheGameSizesTheCameraAppliesTheSavedSkinAndShowsOnlyTheMainMenu()
    {
        PlayerPrefs.SetInt("as", 1);
        PlayerPrefs.SetString("skins", "Classic::Neon");
        Start("wait 3");
        string screen = Screen();

        Assert.Contains("Analytics: camera {height: 1920, width: 1080}", Output);
        // An orthographic size of 8 on a 1080 by 1920 view gives a half-width of 8 × 1080 / 1920 =
        // 4.5, the x range the asteroids are checked against.
        Assert.Equal(8f, Camera.main.orthographicSize, 3);
        Assert.NotNull(Camera.main.GetComponent<DoNotDestroy>());
        Assert.Null(GameObject.Find("Loader"));
        Assert.Contains("image Play:", screen);
        Assert.Contains("image NeonDecor:", screen);
        Assert.DoesNotContain("image ClassicDecor:", screen);
        Assert.DoesNotContain("image Restart:", screen);
        Assert.DoesNotContain("text Tokens:", screen);
        Assert.Contains("state Menus", screen);
        Assert.Single(All<AudioSource>(), a => a.isPlaying && a.volume > 0.5f);
        Assert.Equal("neon-menu", PlayingTrack().name);

        var asteroids = All<AsteroidDrift>();
        Assert.NotEmpty(asteroids);
        Assert.All(asteroids, a => Assert.InRange(a.transform.position.x, -4.5f, 4.5f));
        // The twin named Asteroid 0f mirrors Asteroid 0 in x position and drift and enters 20
        // seconds later.
        AsteroidDrift first = asteroids.Single(a => a.name == "Asteroid 0"), twin = asteroids.Single(a => a.name == "Asteroid 0f");
        Assert.Equal(-first.enterPos.x, twin.enterPos.x);
        Assert.Equal(-first.drift.x, twin.drift.x);
        Assert.Equal(first.enterTime + 20f, twin.enterTime);
    }
}
