/*
 * Builds the game's two scenes in code and registers their builders with Engine under the scene
 * names. The loading scene holds the main camera and a LoadScene aimed at the game scene. The game
 * scene first sets which layers collide. It then makes templates under one inactive "Prefabs"
 * object and adds the managers, skins, audio, spawners, backdrops and the UI canvas, wiring each
 * component to objects built earlier. Set takes the place of inspector values: it writes fields by
 * reflection and returns the target, so calls chain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

// The game's two scenes, built in code the way the engine would load them, with blank placeholder
// art and silent clips.
public static class Scenes
{
    /// <summary>
    /// These names are the keys Register stores the builders under and the names Start and
    /// LoadScene load by.
    /// </summary>
    public const string Loading = "00 - Loading", Game = "01 - Game";
    /// <summary>
    /// Layer numbers given to the templates; Collides decides which of them touch.
    /// </summary>
    public const int AsteroidLayer = 8, MineralLayer = 9, CloneLayer = 10, PlayerLayer = 11;

    public static void Register()
    {
        Engine.RegisterScene(Loading, BuildLoading);
        Engine.RegisterScene(Game, BuildGame);
    }

    // Fills a field (or an engine property) by name, public or private, as the scene loader does.
    public static T Set<T>(this T target, string field, object value)
    {
        // Walks from the object's own type up through its bases with DeclaredOnly, so a private
        // field declared on a base class is still found. Within one type, a field wins over a
        // property of the same name. The first type that has either is written and the search
        // stops; if none does, an ArgumentException names the type.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            FieldInfo f = t.GetField(field, flags);
            PropertyInfo p = t.GetProperty(field, flags);
            if (f != null) f.SetValue(target, value);
            else if (p != null) p.SetValue(target, value);
            else continue;
            return target;
        }
        throw new ArgumentException(target.GetType().Name + " has no field " + field);
    }

    static GameObject Node(string name, Transform parent = null, int layer = 0, bool active = true, float x = 0, float y = 0)
    {
        // The position is set after parenting, so x and y are relative to the parent.
        var go = new GameObject(name) { layer = layer };
        if (parent != null) go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, 0);
        // Active state is set last. A node made under an inactive parent is left active itself but
        // is inactive in the hierarchy.
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component => Node(name, parent).AddComponent<T>();

    static Sprite Blank(string name)
    {
        // A 64 by 64 texture at 64 pixels per unit makes a sprite one world unit square, pivoted
        // at its centre. The name is what PrintScreen shows for an image.
        var sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64f);
        sprite.name = name;
        return sprite;
    }

    static Texture2D Palette(params Color[] colours)
    {
        // One pixel per colour, in a single row in the order given: three colours make a 3 by 1
        // texture.
        var texture = new Texture2D(colours.Length, 1);
        for (int i = 0; i < colours.Length; i++) texture.SetPixel(i, 0, colours[i]);
        return texture;
    }

    /// <summary>
    /// Mono at 44100 samples a second, so 1.5 s gives 66150 samples; only the length is set, and no
    /// sample data is written.
    /// </summary>
    static AudioClip Silence(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    static Text Label(string name, Transform parent, string text = "")
    {
        var label = Add<Text>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>
    /// With a null action no listener is added, so the caller can add its own once it exists, as
    /// the audio toggles do.
    /// </summary>
    static Button Press(string name, Transform parent, UnityEngine.Events.UnityAction action)
    {
        GameObject go = Node(name, parent);
        go.AddComponent<Image>().sprite = Blank("button");
        var button = go.AddComponent<Button>();
        if (action != null) button.onClick.AddListener(action);
        return button;
    }

    static void BuildLoading()
    {
        GameObject camera = Node("Main Camera");
        // The MainCamera tag is what Camera.main finds, and PrintScreen reads the view height from
        // it.
        camera.tag = "MainCamera";
        // Ten units back from z = 0, where every other node is placed.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<DoNotDestroy>();
        Add<LoadScene>("Loader").scene = Game;
    }

    static void BuildGame()
    {
        // Each unordered pair of the 32 layers is visited once, since b starts at a. A pair is
        // ignored unless Collides holds in either order. Player (11) and asteroid (8): Collides(8,
        // 11) is false but Collides(11, 8) is true, so they collide. Asteroid with asteroid, clone
        // with asteroid, and layer 0 with anything are ignored.
        for (int a = 0; a < 32; a++)
            for (int b = a; b < 32; b++)
                Physics2D.IgnoreLayerCollision(a, b, !Collides(a, b) && !Collides(b, a));

        // The parent is inactive, so every template under it is inactive in the hierarchy while
        // keeping its settings.
        Transform prefabs = Node("Prefabs", active: false).transform;
        Explosion explosion = Prefab<Explosion>("Explosion", prefabs);
        explosion.gameObject.AddComponent<AudioSource>().clip = Silence("explosion", 1.5f);
        PlayerFly player = Prefab<PlayerFly>("Player", prefabs, PlayerLayer);
        player.explosionPrefab = explosion;
        // Two points half a unit above and below the ship, on the player layer.
        Node("Top", player.transform, PlayerLayer, y: 0.5f);
        Node("Bottom", player.transform, PlayerLayer, y: -0.5f);
        CloneFly clone = Prefab<CloneFly>("Clone", prefabs, CloneLayer);
        clone.explosionPrefab = explosion;
        Launch launcher = Prefab<Launch>("Launcher", prefabs);
        launcher.gameObject.AddComponent<AudioSource>().clip = Silence("launch", 2f);
        launcher.startPosView = new Vector3(0.25f, -0.1f, 0);
        launcher.dropPosView = new Vector3(0.25f, 0.15f, 0);
        launcher.duration = 3f;
        launcher.launchText = new[] { "3", "2", "1", "GO" };
        AsteroidDrift asteroid = Prefab<AsteroidDrift>("Asteroid", prefabs, AsteroidLayer);
        MineralDrift mineral = Prefab<MineralDrift>("Mineral", prefabs, MineralLayer);
        mineral.gameObject.AddComponent<AudioSource>().clip = Silence("collect", 0.5f);

        Add<Game>("Game");
        Add<Pool>("Pool");
        GameObject time = Node("MobiusTime");
        time.AddComponent<Animator>();
        time.AddComponent<MobiusTime>();
        // Set reaches the field whether or not it is public.
        Add<OrientationManager>("OrientationManager").Set("baseSize", 6f);
        // List order is the skin index. 0 is Classic, the default unlocked skin, at cost 0. 1 is
        // Neon, at 5 tokens, with slow-time minerals.
        Add<SkinManager>("SkinManager").Set("defaultUnlockedSkinIndex", 0).skins = new List<Skin>
        {
            MakeSkin(SkinType.Classic, "Classic", 0, prefabs, new Color(0.2f, 0.6f, 1f), Color.white, new Color(1f, 0.5f, 0f), false),
            MakeSkin(SkinType.Neon, "Neon", 5, prefabs, new Color(1f, 0f, 1f), new Color(0f, 1f, 0.5f), new Color(1f, 1f, 0f), true),
        };
        GameObject audio = Node("AudioController");
        // Two sources on one object, linear fades from 0 to 1 and from 1 to 0 over one unit of
        // time, and one mixer config each for Sfx and Music.
        audio.AddComponent<AudioController>()
            .Set("audioSourceA", audio.AddComponent<AudioSource>())
            .Set("audioSourceB", audio.AddComponent<AudioSource>())
            .Set("fadeInCurve", AnimationCurve.Linear(0, 0, 1, 1))
            .Set("fadeOutCurve", AnimationCurve.Linear(0, 1, 1, 0))
            .Set("mixerConfigs", new[] { Mixer(AudioController.MixerType.Sfx), Mixer(AudioController.MixerType.Music) });
        var ships = Add<CreateShips>("CreateShips");
        ships.playerPrefab = player;
        ships.launcherPrefab = launcher;
        ships.clonePrefab = clone;
        Add<CreateAsteroids>("CreateAsteroids").asteroidPrefab = asteroid;
        Add<CreateMinerals>("CreateMinerals").mineralPrefab = mineral;
        // Each backdrop gets a MeshRenderer on its object before its own component is added.
        Backdrop<Background>("Background");
        Stars stars = Backdrop<Stars>("Stars");
        stars.tileSize = new Vector2(4, 4);
        stars.speed = 0.01f;
        Backdrop<BackgroundGradient>("BackgroundGradient");

        BuildCanvas();
    }

    /// <summary>
    /// The player touches asteroids and minerals, while clones touch only minerals. The test is
    /// one-directional, which is why BuildGame checks both orders.
    /// </summary>
    static bool Collides(int a, int b) =>
        a == PlayerLayer && (b == AsteroidLayer || b == MineralLayer) || a == CloneLayer && b == MineralLayer;

    static T Prefab<T>(string name, Transform prefabs, int layer = 0) where T : Component =>
        Node(name, prefabs, layer).AddComponent<T>();

    static T Backdrop<T>(string name) where T : Component
    {
        GameObject go = Node(name);
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<T>();
    }

    static AudioController.AudioMixerConfig Mixer(AudioController.MixerType type)
    {
        // Each mixer is named after its type, such as "SfxMixer", and exposes a "volume" parameter
        // starting at 0.
        var mixer = new AudioMixer { name = type + "Mixer" };
        mixer.Expose("volume", 0f);
        return new AudioController.AudioMixerConfig { type = type, group = new AudioMixerGroup(mixer) { name = type.ToString() } };
    }

    /// <summary>
    /// The three colours rotate through the palettes: asteroids a b c, ship b c a, launchpad c a b.
    /// Minerals use c, and the background is a alone. Asset names are prefixed with the lower-cased
    /// skin name, so Neon gives "neon-ship". The title font size is the cost plus 60, which is 60
    /// for Classic and 65 for Neon.
    /// </summary>
    static Skin MakeSkin(SkinType type, string name, int cost, Transform prefabs, Color a, Color b, Color c, bool shimmer)
    {
        string n = name.ToLowerInvariant();
        var skin = new Skin
        {
            type = type,
            name = name,
            tokenCost = cost,
            asteroidPalette = Palette(a, b, c),
            shipPalette = Palette(b, c, a),
            launchpadPalette = Palette(c, a, b),
            mineralColour = c,
            mineralPalette = Palette(c, b),
            background = Palette(a),
            asteroids = new[] { AsteroidSprite(n + "-asteroid-0", prefabs), AsteroidSprite(n + "-asteroid-1", prefabs) },
            ship = ShipSprite(n + "-ship", prefabs),
            clone = ShipSprite(n + "-clone", prefabs),
            launchpad = LaunchpadSprite(n + "-launchpad", prefabs),
        };
        GameObject mineral = SpriteNode(n + "-mineral", prefabs);
        mineral.AddComponent<Animator>();
        // Only a shimmering skin gives its minerals the slow-time magic.
        mineral.AddComponent<MineralColourEvolve>().magic = shimmer ? MineralDrift.Magic.SlowTime : MineralDrift.Magic.None;
        // The mineral's collider sits on a child named Gem, with radius 0.3.
        Node("Gem", mineral.transform).AddComponent<CircleCollider2D>().radius = 0.3f;
        skin.mineral = mineral.transform;
        GameObject explosion = Node(n + "-explosion", prefabs);
        explosion.AddComponent<Animator>();
        skin.explosion = explosion.transform;
        // Set fills the sound, UI and font lists; the menu music is 60 s long and the in-game
        // music 240 s.
        skin.Set("soundScape", new List<AudioElement>
        {
            new AudioElement { type = SoundType.MenuMusic, clip = Silence(n + "-menu", 60f) },
            new AudioElement { type = SoundType.InGameMusic, clip = Silence(n + "-ingame", 240f) },
        });
        skin.Set("UIElements", new List<UIElement> { new UIElement { type = UIType.Logo, sprite = Blank(n + "-logo") } });
        skin.Set("FontElements", new List<FontElement>
        {
            new FontElement { type = TextType.Title, font = new Font { name = n + "-font" }, colour = b, fontSize = cost + 60 },
        });
        return skin;
    }

    static GameObject SpriteNode(string name, Transform prefabs)
    {
        GameObject go = Node(name, prefabs);
        go.AddComponent<SpriteRenderer>().sprite = Blank(name);
        return go;
    }

    static Transform AsteroidSprite(string name, Transform prefabs)
    {
        GameObject go = SpriteNode(name, prefabs);
        // Asteroids get a circle collider of radius 0.4, with DisableColliderOffscreen beside it.
        go.AddComponent<CircleCollider2D>().radius = 0.4f;
        go.AddComponent<DisableColliderOffscreen>();
        return go.transform;
    }

    static Transform ShipSprite(string name, Transform prefabs)
    {
        GameObject go = SpriteNode(name, prefabs);
        // The trail sits half a unit below the ship and is handed to JetTrail; the hull collider
        // is on its own child.
        GameObject trail = Node("Trail", go.transform, y: -0.5f);
        trail.AddComponent<SpriteRenderer>().sprite = Blank(name + "-trail");
        go.AddComponent<JetTrail>().trail = trail.transform;
        Node("Hull", go.transform).AddComponent<CircleCollider2D>().radius = 0.3f;
        return go.transform;
    }

    static Transform LaunchpadSprite(string name, Transform prefabs)
    {
        GameObject go = SpriteNode(name, prefabs);
        // A Canvas child holds an empty Text named Text.
        Label("Text", Node("Canvas", go.transform).transform);
        return go.transform;
    }

    static void BuildCanvas()
    {
        GameObject canvas = Node("Canvas");
        // The reference resolution is portrait, 1080 wide by 1920 high.
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
        var ui = canvas.AddComponent<UIManager>();
        // Screen transitions take 0.5 s on a linear curve.
        canvas.AddComponent<UITransitions>()
            .Set("animateCurve", AnimationCurve.Linear(0, 0, 1, 1))
            .Set("transitionTime", 0.5f);
        var start = canvas.AddComponent<UIStartScreen>();
        Transform root = canvas.transform;

        var scorekeeper = Add<Scorekeeper>("Scorekeeper", root);
        // Two achievements, with nShips of 1 and 5.
        scorekeeper.achievements = new[]
        {
            new Scorekeeper.Achievement { name = "First launch", nShips = 1 },
            new Scorekeeper.Achievement { name = "Five ships", nShips = 5 },
        };
        // The score display starts inactive under the Scorekeeper and carries the FPSLogger.
        GameObject scoreUI = Node("ScoreUI", scorekeeper.transform, active: false);
        scoreUI.AddComponent<FPSLogger>();
        scorekeeper.scoreText = Label("Score", scoreUI.transform);
        scorekeeper.highScoreText = Label("HighScore", scoreUI.transform);
        scorekeeper.scoreLabel = Label("ScoreLabel", scoreUI.transform, "SCORE");
        scorekeeper.highScoreLabel = Label("HighScoreLabel", scoreUI.transform, "BEST");

        GameObject joystickUI = Node("JoystickUI", root, active: false);
        var joystick = Add<JoystickBounds>("Joystick", joystickUI.transform);
        // The bounds span -1 to 1 on both axes.
        joystick.bounds = new Rect(-1, -1, 2, 2);
        joystick.showJoystick = true;
        joystick.centreSprite = Add<Image>("JoystickCentre", joystick.transform).Set("sprite", Blank("joystick-centre")).transform;
        joystick.joystickSprite = Add<Image>("JoystickStick", joystick.transform).Set("sprite", Blank("joystick-stick")).transform;

        MainMenuScreen menu = MainMenu(root, joystickUI);
        SkinStoreScreen store = Store(root);
        CreditsScreen credits = Credits(root);
        GameOverScreen gameOver = GameOver(root);
        // The screens are all built first so UIManager can be given them in one chain; the start
        // screen is given all four.
        ui.Set("scoreUI", scoreUI).Set("joystickUI", joystickUI).Set("mainMenuScreen", menu).Set("skinStoreScreen", store)
            .Set("creditsScreen", credits).Set("gameOverScreen", gameOver).Set("scorekeeper", scorekeeper);
        start.mainMenu = menu;
        start.allscreens = new List<GameObject> { menu.gameObject, store.gameObject, credits.gameObject, gameOver.gameObject };
    }

    /// <summary>
    /// Every screen gets a CanvasGroup, which Host's Click checks before tapping any button under
    /// it.
    /// </summary>
    static T Screen<T>(string name, Transform root) where T : Component
    {
        GameObject go = Node(name, root);
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    static MainMenuScreen MainMenu(Transform root, GameObject joystickUI)
    {
        var menu = Screen<MainMenuScreen>("MainMenu", root);
        Transform t = menu.transform;
        GameObject options = Node("Options", t);
        Press("Play", options.transform, menu.PlayButton);
        Press("Store", options.transform, menu.SkinStoreButton);
        Press("Credits", options.transform, menu.CreditsButton);
        Press("Leaderboards", options.transform, menu.LeaderboardsButton);
        Press("Achievements", options.transform, menu.AchievementsButton);
        // Press adds no listener to the Sfx and Music buttons. ToggleMute is added once the helper
        // is set up, using the button's own Image as its icon.
        foreach (AudioController.MixerType type in new[] { AudioController.MixerType.Sfx, AudioController.MixerType.Music })
        {
            Button button = Press(type.ToString(), options.transform, null);
            var toggle = button.gameObject.AddComponent<AudioToggleHelper>()
                .Set("targetMixer", type).Set("targetIcon", button.GetComponent<Image>())
                .Set("enabledIcon", Blank(type + "-on")).Set("disabledIcon", Blank(type + "-off"));
            button.onClick.AddListener(toggle.ToggleMute);
        }
        Text title = Label("Title", t, "TITLE");
        // The title's skinned type is Title, the type of each skin's single FontElement.
        title.gameObject.AddComponent<SkinnedTextElement>().Set("type", TextType.Title);
        var evolve = title.gameObject.AddComponent<UIColorEvolve>();
        evolve.graphics = new Graphic[] { title };
        evolve.offsets = new[] { 0f };
        Add<Image>("Logo", t).gameObject.AddComponent<SkinnedUIElement>().Set("type", UIType.Logo);
        // One decor image per skin type, tied to that skin by ActivateSkinObject.
        Add<Image>("ClassicDecor", t).Set("sprite", Blank("classic-decor")).gameObject.AddComponent<ActivateSkinObject>().Set("skinType", SkinType.Classic);
        Add<Image>("NeonDecor", t).Set("sprite", Blank("neon-decor")).gameObject.AddComponent<ActivateSkinObject>().Set("skinType", SkinType.Neon);
        GameObject overlay = Node("LoadingOverlay", t);
        Text loading = Label("LoadingLabel", overlay.transform);
        loading.gameObject.AddComponent<LoadingText>().Set("textElement", loading);
        Text error = Label("ErrorLabel", overlay.transform);
        Press("Cancel", overlay.transform, menu.CancelGameServiceConnection);
        // optionCanvas is a CanvasGroup on Options, so Click refuses the menu's buttons whenever
        // that group is not interactable.
        menu.Set("joystickUI", joystickUI).Set("optionCanvas", options.AddComponent<CanvasGroup>())
            .Set("loadingOverlay", overlay).Set("loadingLabel", loading.gameObject).Set("errorLabel", error);
        return menu;
    }

    static SkinStoreScreen Store(Transform root)
    {
        var store = Screen<SkinStoreScreen>("SkinStore", root);
        Transform t = store.transform;
        GameObject layout = Node("Layout", t);
        var items = new List<SkinStoreItem>();
        // Two items with skinID 0 and 1, the same indices as the two skins.
        for (int i = 0; i < 2; i++)
        {
            var item = Add<SkinStoreItem>("Item" + i, layout.transform);
            Transform it = item.transform;
            GameObject cost = Node("Cost", it);
            // Buy buttons get numbered names so a click command can reach each one. Names such as
            // Back and Store repeat across screens, and Click takes the first active match.
            Button buy = Press("Buy" + i, it, item.BuyClicked);
            item.Set("skinID", i).Set("icon", Add<Image>("Icon", it)).Set("skinName", Label("Name", it))
                .Set("costElement", cost).Set("costValue", Label("CostValue", cost.transform))
                .Set("buyButton", buy).Set("buyButtonCanvas", buy.gameObject.AddComponent<CanvasGroup>())
                .Set("buttonText", Label("BuyText", buy.transform));
            items.Add(item);
        }
        Press("Back", t, store.BackToMain);
        store.Set("storeItems", items).Set("layoutContainer", layout).Set("tokenValue", Label("Tokens", t));
        return store;
    }

    static CreditsScreen Credits(Transform root)
    {
        var credits = Screen<CreditsScreen>("Credits", root);
        Transform t = credits.transform;
        // Both layouts get the same four buttons, so a click by name reaches whichever active
        // match is found first.
        GameObject portrait = Node("PortraitCredits", t), landscape = Node("LandscapeCredits", t);
        foreach (GameObject group in new[] { portrait, landscape })
        {
            Press("IxroFen", group.transform, credits.LinkToIxroFen);
            Press("SydeRix", group.transform, credits.LinkToSydeRix);
            Press("Dalladex", group.transform, credits.LinkToDalladex);
            Press("Caldavel", group.transform, credits.LinkToCaldavel);
        }
        Press("Back", t, credits.BackToMain);
        credits.Set("portraitOptions", portrait).Set("landscapeOptions", landscape);
        return credits;
    }

    static GameOverScreen GameOver(Transform root)
    {
        var screen = Screen<GameOverScreen>("GameOver", root);
        Transform t = screen.transform;
        GameObject high = Node("HighScoreBox", t), score = Node("ScoreBox", t), tokens = Node("TokensBox", t);
        GameObject loading = Node("GameOverLoading", t);
        // Here the Text goes directly on the loading object rather than on a child label.
        Text loadingText = loading.AddComponent<Text>();
        loading.AddComponent<LoadingText>().Set("textElement", loadingText);
        Press("CancelLogin", loading.transform, screen.CancelGameServiceConnection);
        screen.Set("orientationText", Label("Orientation", t))
            .Set("highScoreContainer", high).Set("highScoreValue", Label("HighScoreValue", high.transform))
            .Set("newHighScore", Add<Image>("New", high.transform).Set("sprite", Blank("new")).gameObject)
            .Set("scoreContainer", score).Set("scoreValue", Label("ScoreValue", score.transform))
            .Set("tokensContainer", tokens).Set("tokenValue", Label("TokenValue", tokens.transform))
            .Set("newTokens", Label("NewTokens", tokens.transform)).Set("loadingElement", loading)
            .Set("tokenGrowScale", new Vector3(0.1f, 0.1f, 0.1f)).Set("tokenShrinkScale", new Vector3(1f, 1f, 1f));
        // Each layout group is stored in the field named after its layout.
        foreach (string layout in new[] { "PortraitOptions", "LandscapeOptions" })
        {
            GameObject group = Node(layout, t);
            Press("Restart", group.transform, screen.Restart);
            Press("Store", group.transform, screen.SkinStore);
            Press("Menu", group.transform, screen.Menu);
            screen.Set(layout == "PortraitOptions" ? "portraitOptions" : "landscapeOptions", group);
        }
        return screen;
    }
}
