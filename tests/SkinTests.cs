/*
 * Drives the game through scripted clicks and waits to check the skin store and what a skin change
 * does. Purchases spend the saved token count and persist across relaunches; a change recolours
 * and re-sprites objects already in play and swaps the menu music, font, logo and decor. The
 * title, ship, backdrop and asteroid colours are checked against samples of the active skin's
 * palette textures, and the saved skin list and index are read back through the manager.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SkinTests : GameTest
{
    /// <summary>
    /// Samples the palette across its width at the elapsed time wrapped to a 97 second cycle, so
    /// startTime + time = 100 samples at 3/97.
    /// </summary>
    static Color Palette(Texture2D palette) => palette.GetPixelBilinear((MobiusTime.startTime + MobiusTime.time) % 97 / 97, 0);

    [Fact]
    public void StoreBuysWithEnoughTokensFlashesWhenShortAndKeepsSkins()
    {
        // With no tokens, the Neon skin at cost 5 cannot be bought, so the click only flashes the
        // token text: it is scaled above 1.3 and tinted after 0.2 seconds and back to normal 0.5
        // seconds later.
        Start("wait 1", "click Store", "wait 1");
        Assert.Contains("text Name: Classic\ntext BuyText: ACTIVE\ntext Name: Neon\ntext CostValue: 5\ntext BuyText: BUY\ntext Tokens: 0", Screen());
        Text tokens = GameObject.Find("Tokens").GetComponent<Text>();
        Run("click Buy1", "wait 0.2");
        Assert.True(tokens.transform.localScale.x > 1.3f);
        Assert.NotEqual(Color.white, tokens.color);
        Run("wait 0.5");
        Assert.Equal(Vector3.one, tokens.transform.localScale);
        Assert.Equal(Color.white, tokens.color);
        Assert.Contains("BuyText: BUY", Screen());

        // Key t holds the token count; ten tokens cover the cost and leave 5, and the second
        // relaunch shows the purchase and choice were saved.
        PlayerPrefs.SetInt("t", 10);
        PlayerPrefs.Save();
        Relaunch("wait 1", "click Store", "wait 1", "click Buy1", "wait 1");
        const string bought = "text Name: Classic\ntext BuyText: USE\ntext Name: Neon\ntext BuyText: ACTIVE\n";
        Assert.Contains(bought + "text Tokens: 5", Screen());
        Relaunch("wait 1", "click Store", "wait 1");
        Assert.Contains(bought + "text Tokens: 5", Screen());
        Assert.Equal("Neon", Game.instance.skin.CurrentSkin.name);
    }

    /// <summary>
    /// Collects the sprite renderer on each child of every launcher, clone, asteroid and mineral
    /// now in the scene.
    /// </summary>
    static SpriteRenderer[] Copies() => new[] { typeof(Launch), typeof(CloneFly), typeof(AsteroidDrift), typeof(MineralDrift) }
        .SelectMany(UnityEngine.Object.FindObjectsOfType).Cast<Component>()
        .SelectMany(c => Enumerable.Range(0, c.transform.childCount).Select(i => c.transform.GetChild(i).GetComponent<SpriteRenderer>())).ToArray();

    [Fact]
    public void SkinChangeReskinsWhatIsInPlayTheMusicAndTheMenu()
    {
        PlayerPrefs.SetInt("t", 10);
        Start("wait 1", "click Play", "wait 22", "click Store", "wait 1");
        Assert.Contains("clones 1", Screen());
        // Keyed by parent and child name because child names repeat across objects.
        var before = Copies().ToDictionary(s => (s.transform.parent, s.name), s => s.color);
        Run("click Buy1");
        SpriteRenderer[] after = Copies();
        Assert.Equal(before.Count, after.Length);
        // Every copy must change colour; a renderer without a sprite is accepted only on a mineral
        // with SlowTime magic, and the rest need Neon sprites.
        foreach (SpriteRenderer s in after)
        {
            Assert.NotEqual(before[(s.transform.parent, s.name)], s.color);
            if (s.sprite == null) Assert.Equal(MineralDrift.Magic.SlowTime, s.GetComponent<MineralColourEvolve>().magic);
            else Assert.StartsWith("neon-", s.sprite.name);
        }
        // Back in the menu the Neon track plays at full volume and the Classic track is stopped.
        Run("wait 1.5", "click Back", "wait 1");
        Assert.Contains(All<AudioSource>(), a => a.isPlaying && a.volume == 1 && a.clip.name == "neon-menu");
        Assert.DoesNotContain(All<AudioSource>(), a => a.isPlaying && a.clip.name == "classic-menu");
        Text title = GameObject.Find("Title").GetComponent<Text>();
        Assert.Equal(("neon-font", 65), (title.font.name, title.fontSize));
        string screen = Screen();
        Assert.Contains("image Logo: neon-logo", screen);
        Assert.Contains("image NeonDecor", screen);
        Assert.DoesNotContain("ClassicDecor", screen);

        // A turn in the menus despawns the launchers; the next change despawns their pads again.
        Run("rotate LandscapeLeft", "wait 1", "click Store", "wait 1", "click Buy0", "wait 1");
        Assert.Contains("Warning: SpawnPool: sprite is not spawned", Output);
        Assert.Contains("text Name: Classic\ntext BuyText: ACTIVE", Screen());
        // Buy0 on the owned Classic skin switches back, so asteroid sprites return to Classic
        // ones.
        Assert.All(All<AsteroidDrift>(), a => Assert.StartsWith("classic-", a.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite.name));
    }

    [Fact]
    public void BackdropCoversTheViewScrollsAndColoursFollowThePalettes()
    {
        // Index 1 in the list Classic::Neon makes Neon active at launch.
        PlayerPrefs.SetInt("as", 1);
        PlayerPrefs.SetString("skins", "Classic::Neon");
        Start("wait 1");
        Skin skin = Game.instance.skin.CurrentSkin;
        Text title = GameObject.Find("Title").GetComponent<Text>();
        Color first = title.color;
        Assert.Equal(Palette(skin.shipPalette), first);
        Material background = Find<Background>().GetComponent<MeshRenderer>().material, stars = Find<Stars>().GetComponent<MeshRenderer>().material,
            gradient = Find<BackgroundGradient>().GetComponent<MeshRenderer>().material;
        float b = background.GetTextureOffset("_MainTex").y, s = stars.GetTextureOffset("_MainTex").y, g = gradient.GetFloat("_vBottom");
        Run("wait 2");
        Assert.Equal(Palette(skin.shipPalette), title.color);
        Assert.NotEqual(first, title.color);
        Assert.Equal(new Vector3(16, 16, 1), Find<Background>().transform.localScale);
        Assert.Equal(new Vector3(16, 16, 1), Find<Stars>().transform.localScale);
        Assert.Equal(new Vector3(16, 16, 1), Find<BackgroundGradient>().transform.localScale);
        Assert.Equal(new Vector2(4, 4), stars.GetTextureScale("_MainTex"));
        Assert.Equal(0.7f, background.GetTextureOffset("_MainTex").x);
        // The backdrop and gradient move 1/97 per second, matching the palette cycle, so two
        // seconds give 2/97; the stars move 0.01 per second, giving 0.02.
        Assert.Equal(2f / 97, background.GetTextureOffset("_MainTex").y - b, 3);
        Assert.Equal(2f / 97, gradient.GetFloat("_vBottom") - g, 3);
        Assert.Equal(0.02f, stars.GetTextureOffset("_MainTex").y - s, 3);

        Run("click Play", "wait 4");
        SpriteRenderer ship = Find<PlayerFly>().transform.GetChild(2).GetComponent<SpriteRenderer>();
        Color shipColour = ship.color;
        Assert.Equal(Palette(skin.shipPalette), shipColour);
        foreach (AsteroidDrift a in All<AsteroidDrift>())
            Assert.Equal(skin.asteroidPalette.GetPixelBilinear(0.1f + (MobiusTime.startTime + a.enterTime) % 97 / 97, 0), a.transform.GetChild(0).GetComponent<SpriteRenderer>().color);
        SpriteRenderer mineral = All<MineralColourEvolve>()[0].GetComponent<SpriteRenderer>();
        // The mineral hue is the time wrapped to one second at full saturation and brightness, so
        // it cycles once per second.
        Assert.Equal(HSBColor.ToColor(MobiusTime.time % 1, 1, 1, 1), mineral.color);
        Run("wait 0.5");
        Assert.NotEqual(shipColour, ship.color);
        Assert.Equal(HSBColor.ToColor(MobiusTime.time % 1, 1, 1, 1), mineral.color);
    }

    [Fact]
    public void LoadSkinsReadsTheSavedSkinsAndSelectSkinIgnoresAnUnknownSkin()
    {
        Start();
        SkinManager m = Game.instance.skin;
        Assert.Equal(("Classic", 0), (PlayerPrefs.GetString("skins"), PlayerPrefs.GetInt("as")));
        Assert.True(m.DoesOwnSkin(m.skins[0]) && !m.DoesOwnSkin(m.skins[1]));

        PlayerPrefs.SetInt("as", 1);
        PlayerPrefs.SetString("skins", "Neon::Gone");
        // LoadSkins is private, so it is called by reflection; it drops the unknown name Gone,
        // saves the list as Neon alone and makes index 1 current.
        typeof(SkinManager).GetMethod("LoadSkins", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m, null);
        Assert.Equal(1, m.current);
        Assert.True(!m.DoesOwnSkin(m.skins[0]) && m.DoesOwnSkin(m.skins[1]));
        Assert.Equal("Neon", PlayerPrefs.GetString("skins"));

        PlayerPrefs.SetInt("as", 7);
        // A newly built Skin, even of the Classic type, is not one of the manager's skins, so
        // neither the current index nor the saved 7 changes and no Classic decor appears.
        m.SelectSkin(new Skin { type = SkinType.Classic });
        Assert.Equal((1, 7), (m.current, PlayerPrefs.GetInt("as")));
        Assert.Null(GameObject.Find("ClassicDecor"));
    }
}
