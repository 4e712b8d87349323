/*
 * Tests the menus, audio, orientation and canvas scaling through the GameTest host. They read
 * private fields and call private methods by reflection, inspect mixer volumes, and check the
 * printed screen and console. Volume reads a group's exposed "volume" through the controller's
 * private configs; -80 marks a muted group and 0 an audible one. Music sorts the controller's
 * sources so the loudest playing one comes first. UntilCrash ends a round by turning
 * invulnerability off and waiting. Several tests set the device screen size or rotation before
 * Start, because the layout is chosen from those values when the host starts.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Mix = AudioController.MixerType;

public class MenuTests : GameTest
{
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// GetMethod throws when a private method of that name is overloaded, and returns null, making
    /// Invoke throw, when no such method exists.
    /// </summary>
    static object Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, Private).Invoke(o, args);

    static GameObject Child(Component c, string name) => c.transform.Find(name).gameObject;

    static float Volume(Mix type)
    {
        var configs = (AudioController.AudioMixerConfig[])typeof(AudioController).GetField("mixerConfigs", Private).GetValue(AudioController.Instance);
        // First throws if no config has the given type.
        configs.First(c => c.type == type).group.audioMixer.GetFloat("volume", out float v);
        return v;
    }

    // The music sources: the one playing loudest first.
    static AudioSource[] Music() => All<AudioSource>()
        .Where(s => s.gameObject == AudioController.Instance.gameObject).OrderByDescending(s => s.isPlaying ? s.volume : -1).ToArray();

    static void UntilCrash()
    {
        Find<PlayerFly>().impervious = false;
        // Waits at most 60 × 0.5 = 30 s. The loop does not fail by itself if the round never ends;
        // the later checks do.
        for (int i = 0; i < 60 && Game.instance.GameState != GameState.PostGame; i++) Run("wait 0.5");
    }

    [Fact]
    public void LeaderboardsAndAchievementsShowOnlineAndFailOfflineForTwoSeconds()
    {
        var service = UM_GameServiceManager.Instance;
        // Connects before Start to give the service a best of 120 and an unlocked achievement,
        // then disconnects.
        service.Connect();
        service.SubmitScore("highscoresPortrait", 120);
        service.UnlockAchievement("First launch");
        service.Disconnect();
        Start("wait 1", "click Leaderboards", "click Achievements");
        GameObject overlay = Child(Find<MainMenuScreen>(), "LoadingOverlay");
        Assert.Contains("GameService: leaderboard highscoresPortrait best 120", Output);
        Assert.Contains("GameService: achievement First launch", Output);
        // Online, both screens open without leaving the loading overlay up.
        Assert.False(overlay.activeSelf);

        Run("network off", "click Leaderboards", "wait 1.9", "click Play");
        Assert.Contains("text ErrorLabel: UNABLE TO LOAD LEADERBOARD.", Screen());
        // At 1.9 s the error is still up and the options are blocked, so the Play click is
        // refused.
        Assert.Contains("click: Play is not interactable now (Options)", Output);
        Run("wait 0.2");
        Assert.False(overlay.activeSelf);
        // 0.2 s later, past two seconds in all, the overlay is gone and the options take clicks
        // again.
        Assert.True(Child(overlay.transform.parent, "Options").GetComponent<CanvasGroup>().interactable);

        Run("click Achievements", "wait 0.5");
        Assert.Contains("text ErrorLabel: UNABLE TO LOAD ACHIEVEMENTS.", Screen());
        // Cancel closes the error before its two seconds are up.
        Run("click Cancel", "wait 0.1");
        Assert.False(overlay.activeSelf);
        Assert.Equal(1f, Child(overlay.transform.parent, "Options").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void CreditsShowTheirLayoutOpenTheLinksAndGoBack()
    {
        Start("wait 1", "click Credits", "wait 1", "click IxroFen", "click SydeRix", "click Dalladex", "click Caldavel");
        var credits = Find<CreditsScreen>();
        Assert.True(Child(credits, "PortraitCredits").activeSelf);
        Assert.False(Child(credits, "LandscapeCredits").activeSelf);
        // The links open in the order they were clicked.
        Assert.Contains("OpenURL: https://studio-one.example/\nOpenURL: https://studio-two.example/\nOpenURL: https://profile.example/artist-one/\nOpenURL: http://www.artist-two.example/", Output);
        Run("click Back", "wait 1");
        Assert.False(credits.gameObject.activeSelf);
        Assert.Contains("image Play:", Screen());
    }

    [Fact]
    public void AudioSwitchesMuteTheirGroupSwapTheIconAndApplyAtTheNextStart()
    {
        Start("wait 1", "click Sfx");
        // One click mutes only the Sfx group, and its icon turns to the off sprite at half alpha.
        Assert.Equal(-80f, Volume(Mix.Sfx));
        Assert.Equal(0f, Volume(Mix.Music));
        Assert.Contains("image Sfx: Sfx-off RGBA(1.000, 1.000, 1.000, 0.500)", Screen());
        // A second click unmutes Sfx, and Music is muted instead.
        Run("click Sfx", "click Music");
        Assert.Equal(0f, Volume(Mix.Sfx));
        Assert.Equal(-80f, Volume(Mix.Music));
        Assert.Contains("image Sfx: Sfx-on RGBA(1.000, 1.000, 1.000, 1.000)", Screen());

        // Relaunch keeps only PlayerPrefs, so Music starting muted shows the state was saved and
        // applied at start.
        Relaunch("wait 1");
        Assert.Equal(0f, Volume(Mix.Sfx));
        Assert.Equal(-80f, Volume(Mix.Music));
        Assert.Contains("image Music: Music-off RGBA(1.000, 1.000, 1.000, 0.500)", Screen());

        AudioController.Instance.MuteAudio();
        Assert.Equal(0f, AudioListener.volume);
        AudioController.Instance.UnmuteAudio();
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void MusicCrossFadesFollowsTheMultiplierAndLoopsPastTheSupportedWaves()
    {
        Start("wait 1");
        Assert.Equal("classic-menu", Music()[0].clip.name);
        // With only one wave supported, the music loops back once that wave's length has passed.
        AudioController.Instance.Set("wavesSupported", 1);
        Run("click Play", "wait 1");
        AudioSource[] music = Music();
        Assert.Equal(new[] { "classic-ingame", "classic-menu" }, music.Select(s => s.clip.name));
        // One second after Play the cross-fade is midway: the in-game track leads and the menu
        // track is near half volume.
        Assert.InRange(music[1].volume, 0.4f, 0.6f);
        Find<PlayerFly>().impervious = true;
        Run("wait 1", "key X 6");
        // With time sped up by X, the music pitch follows the multiplier.
        Assert.Equal(MobiusTime.multiplier, Music()[0].pitch);
        Assert.InRange(MobiusTime.time, 15f, 20f);
        Assert.Equal(MobiusTime.time, Music()[0].time, 1);
        Run("wait 1");
        // Past the first wave the track's time wraps: game time minus one wave length, then minus
        // two waves 4.5 s later.
        Assert.Equal(MobiusTime.time - MobiusTime.waveDuration, Music()[0].time, 1);
        Run("wait 4.5");
        Assert.Equal(MobiusTime.time - 2 * MobiusTime.waveDuration, Music()[0].time, 1);
        UntilCrash();
        Run("wait 3");
        Assert.Equal("classic-menu", Music()[0].clip.name);
        // After game over only the menu track plays.
        Assert.Single(Music(), s => s.isPlaying);
    }

    [Fact]
    public void TurningTheDeviceResizesAndRelaysOutInMenusButNotDuringARound()
    {
        Start("wait 1", "click Play", "wait 2", "rotate LandscapeLeft", "wait 1");
        Assert.Equal(1080, UnityEngine.Screen.width);
        // Turning the device mid-round changes neither the width nor the camera size of 8.
        Assert.Equal(8f, Camera.main.orthographicSize, 3);
        UntilCrash();
        Assert.DoesNotContain("Analytics: camera {height: 1080, width: 1920}", Output);
        Run("wait 2.5");
        // The new size is taken 2.5 s after the crash, on the game-over screen. The camera size
        // becomes 4.5 and the canvas matches height 0.75 for the wide 1920 screen.
        Assert.Contains("Analytics: camera {height: 1080, width: 1920}", Output);
        Assert.Equal(4.5f, Camera.main.orthographicSize, 3);
        Assert.Equal(0.75f, Find<CanvasScaler>().matchWidthOrHeight);
        var gameOver = Find<GameOverScreen>();
        Assert.True(Child(gameOver, "LandscapeOptions").activeSelf);
        Assert.False(Child(gameOver, "PortraitOptions").activeSelf);
        // The landscape screen holds 116 asteroids and, after game over, no minerals.
        Assert.Contains("asteroids 116, minerals 0", Screen());
        Run("click Menu", "wait 1", "click Credits", "wait 1");
        Assert.True(Child(Find<CreditsScreen>(), "LandscapeCredits").activeSelf);
        Assert.False(Child(Find<CreditsScreen>(), "PortraitCredits").activeSelf);
    }

    [Fact]
    public void FpsIsReportedEachWaveAndAtGameOverInTheFirstRound()
    {
        Start("wait 1", "click Play", "wait 1");
        Find<PlayerFly>().impervious = true;
        Run("key X 6", "wait 1");
        // At 60 frames per second the reported average is either 59.9 or 60.0.
        Assert.Matches(@"Analytics: fps \{wave: 0, fps: (59\.9|60\.0)", Output);
        UntilCrash();
        // The wave-1 fps report comes right before the gameover report.
        Assert.Matches(@"Analytics: fps \{wave: 1, fps: (59\.9|60\.0)[^\n]*\nAnalytics: gameover \{wave: 1", Output);
    }

    [Fact]
    public void MutingAGroupMissingFromTheConfigsOnlyWarns()
    {
        var go = new GameObject("Audio");
        // The object stays inactive while the private sources and configs are set, then is
        // activated, so the controller starts with them.
        go.SetActive(false);
        var mixer = new AudioMixer();
        mixer.Expose("volume", -5f);
        var audio = go.AddComponent<AudioController>().Set("audioSourceA", go.AddComponent<AudioSource>())
            .Set("audioSourceB", go.AddComponent<AudioSource>())
            .Set("mixerConfigs", new[] { new AudioController.AudioMixerConfig { type = Mix.Sfx, group = new AudioMixerGroup(mixer) } });
        go.SetActive(true);
        audio.MuteAudioGroup(Mix.Music);
        audio.UnmuteAudioGroup(Mix.Music);
        Assert.False(audio.IsAudioGroupMuted(Mix.Music));
        // The missing Music config warns once on mute, once on unmute and once on the check.
        Assert.Equal(3, Output.Split("Warning: [AudioController]::Couldn't find AudioMixerType for group: Music").Length - 1);
        Assert.False(PlayerPrefs.HasKey(AudioController.KEY_MUSIC_ENABLED));
        audio.MuteAudioGroup(Mix.Sfx, false);
        audio.UnmuteAudioGroup(Mix.Sfx, false);
        mixer.GetFloat("volume", out float v);
        // Passing false as the second argument leaves the Sfx mixer at its exposed -5.
        Assert.Equal(-5f, v);
    }

    [Fact]
    public void AFailedLoadShowsTheErrorUntilCancelSignsOut()
    {
        Start("wait 1", "click Leaderboards");
        var menu = Find<MainMenuScreen>();
        // The private callback gets an error result directly, as if the load had failed.
        Call(menu, "OnLeaderboardInfoLoaded", new UM_Result(new UM_Error("timeout")));
        Assert.Contains("Error: [MainMenuScreen]::Failed to load leaderboard info. Error: timeout", Output);
        Run("wait 1.9");
        Assert.Contains("text ErrorLabel: UNABLE TO LOAD LEADERBOARD.", Screen());
        Run("click Cancel");
        Assert.False(Child(menu, "LoadingOverlay").activeSelf);
        // Cancel also leaves the service disconnected.
        Assert.NotEqual(UM_ConnectionState.CONNECTED, UM_GameServiceManager.Instance.ConnectionSate);
    }

    [Fact]
    public void OrientationSizesTheCameraOnlyWhileUnlocked()
    {
        UnityEngine.Screen.width = 1000;
        UnityEngine.Screen.height = 2250;
        Start("wait 0.1");
        // A 1000 × 2250 portrait screen gives a camera size of 9.
        Assert.Equal(9f, Camera.main.orthographicSize, 3);
        var orientation = Find<OrientationManager>();
        // Locking while in portrait fixes the screen at Portrait.
        orientation.LockScreenRotation(true);
        Assert.Equal(ScreenOrientation.Portrait, UnityEngine.Screen.orientation);
        Run("rotate LandscapeRight", "wait 0.5");
        Assert.Equal(9f, Camera.main.orthographicSize, 3);
        // While locked, turning the device changes neither the orientation nor the camera.
        Assert.Equal(Orientation.Portrait, orientation.Orientation);
        orientation.LockScreenRotation(true);
        // Locking again takes the device's current LandscapeRight.
        Assert.Equal(ScreenOrientation.LandscapeRight, UnityEngine.Screen.orientation);
        orientation.LockScreenRotation(false);
        Run("rotate LandscapeLeft", "wait 0.5", "rotate FaceUp", "wait 0.5");
        // Unlocked, the turn to landscape resizes the camera to 4. FaceUp afterwards keeps the
        // landscape layout.
        Assert.Equal(4f, Camera.main.orthographicSize, 3);
        Assert.Equal(Orientation.Landscape, orientation.Orientation);
    }

    [Fact]
    public void ADeviceLyingFlatOnAWideScreenStartsInLandscape()
    {
        UnityEngine.Screen.width = 2250;
        UnityEngine.Screen.height = 1000;
        // The device is set lying flat before Start, so the first orientation must come from the
        // 2250 × 1000 screen.
        Run("rotate FaceUp");
        Start("wait 0.1");
        Assert.Equal(4f, Camera.main.orthographicSize, 3);
        Assert.Equal(Orientation.Landscape, Find<OrientationManager>().Orientation);
        Assert.Contains("Analytics: camera {height: 1000, width: 2250}", Output);
        Assert.NotEmpty(All<AsteroidDrift>());
    }

    [Fact]
    public void TheCanvasMatchesHeightOnlyOnScreensWiderThanTheReference()
    {
        Start();
        var ui = Find<UIManager>();
        // 1081 is the smallest width that switches the match to 0.75; 1080 and narrower widths
        // keep 0.
        foreach ((int w, float match) in new[] { (1081, 0.75f), (1080, 0f), (1000, 0f) })
        {
            UnityEngine.Screen.width = w;
            Call(ui, "UpdateAspect", Orientation.Portrait);
            Assert.Equal(match, Find<CanvasScaler>().matchWidthOrHeight);
        }
    }
}
