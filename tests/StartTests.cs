using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartLoadsTheGameSizesTheCameraAndShowsOnlyTheMainMenu()
    {
        Start("wait 3");
        string screen = Screen();

        Assert.Contains("Analytics: camera {height: 1920, width: 1080}", Output);
        Assert.Equal(8f, Camera.main.orthographicSize, 3);
        Assert.NotNull(Camera.main.GetComponent<DoNotDestroy>());
        Assert.Null(GameObject.Find("Loader"));
        Assert.Contains("image Play:", screen);
        Assert.DoesNotContain("image Restart:", screen);
        Assert.DoesNotContain("text Tokens:", screen);
        Assert.Contains("state Menus", screen);
        Assert.DoesNotContain("asteroids 0,", screen);
        AudioSource music = System.Array.Find((AudioSource[])Object.FindObjectsOfType(typeof(AudioSource)), a => a.isPlaying && a.volume > 0.5f);
        Assert.Equal("classic-menu", music.clip.name);
    }
}
