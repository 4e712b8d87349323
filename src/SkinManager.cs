/*
 * Holds the list of skins, which ones the player owns and which one is active, saving ownership
 * and the active index in PlayerPrefs. Awake builds every skin's lookups, and Start loads the
 * saved state and selects the active skin, which raises OnSkinChanged and saves. The spawn methods
 * take pooled prefabs of the current skin and attach them under game objects, mostly as three
 * copies one screen width apart. They cache the renderers by parent so later colour calls can
 * recolour all copies, and matching despawn methods return them to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SkinManager : Singleton<SkinManager> {
    public delegate void SkinChangedDelegate(Skin newSkin);
    /// <summary>
    /// Starts with an empty handler so SelectSkin can raise it with no subscribers and without a
    /// null check.
    /// </summary>
    public static event SkinChangedDelegate OnSkinChanged = skin => { };

    [Header("Info")]
    // Stored skins
    public List<Skin> skins;
    // Skins user has purchased
    private List<Skin> ownedSkins;

    // Prefs
    private const string saveKey = "skins";
    private const string activeKey = "as";

    [SerializeField]
    private int defaultUnlockedSkinIndex;

    // Current info
    public int current;
    private int old;
    public Skin CurrentSkin { get { return this.skins[this.current]; } }
    public Skin OldSkin { get { return this.skins[this.old]; } }

    #region Caches
    /// <summary>
    /// Keyed by the parent transform passed to the spawn methods; the colour methods throw
    /// KeyNotFoundException for a parent with no entry.
    /// </summary>
    private Dictionary<Transform, SpriteRenderer[]> asteroidSprites = new Dictionary<Transform, SpriteRenderer[]>();
    private Dictionary<Transform, SpriteRenderer[]> shipSprites = new Dictionary<Transform, SpriteRenderer[]>();
    private Dictionary<Transform, SpriteRenderer> launchpadSprites = new Dictionary<Transform, SpriteRenderer>();
    private Dictionary<Transform, SpriteRenderer[]> mineralSprites = new Dictionary<Transform, SpriteRenderer[]>();
    #endregion

    protected void Awake() {
        // Init skins
        this.skins.ForEach(s => s.Init());
    }

    // Use this for initialization
    protected void Start () {
        LoadSkins();
	}

    private void LoadSkins() {
        // Load saved skins
        if (PlayerPrefs.HasKey(activeKey)) {
            this.current = PlayerPrefs.GetInt(activeKey);
        } else {
            this.current = defaultUnlockedSkinIndex;
        }

        if (PlayerPrefs.HasKey(saveKey)) {
            // Owned skins are stored as their names joined by "::", so ownership is matched by
            // name and a name containing "::" would not round-trip.
            string[] ownedNames = PlayerPrefs.GetString(saveKey).Split(new string[] { "::" }, StringSplitOptions.None);
            this.ownedSkins = this.skins.Where(s => ownedNames.Contains(s.name)).ToList();
        } else {
            // On first run only the default skin is owned, and that is saved at once.
            this.ownedSkins = new List<Skin>();
            this.ownedSkins.Add(this.skins[defaultUnlockedSkinIndex]);
            SaveSkins();
        }
        
        // Reselecting the loaded skin raises OnSkinChanged so listeners apply it at startup.
        SelectSkin(this.CurrentSkin);
    }

    private void SaveSkins() {
        string save = string.Join("::", this.ownedSkins.Select(s => s.name).ToArray());
        PlayerPrefs.SetString(saveKey, save);
        PlayerPrefs.SetInt(activeKey, this.current);
        PlayerPrefs.Save();
    }

    public bool DoesOwnSkin(Skin skin) {
        return this.ownedSkins.Contains(skin);
    }

    public void PurchaseSkin(Skin skin) {
        if (!this.ownedSkins.Contains(skin)) {
            this.ownedSkins.Add(skin);
        }
        SaveSkins();
    }

    public void SelectSkin(Skin skin) {
        // A skin not in the list is ignored: current is unchanged and nothing is raised or saved.
        if (this.skins.Contains(skin)) {
            this.current = this.skins.IndexOf(skin);
            OnSkinChanged(skin);
            SaveSkins();
        }
    }

    private SpriteRenderer[] SpawnSprites(Transform parent, Transform spritePrefab) {
        string[] names = new string[] { "left", "middle", "right" };
        SpriteRenderer[] sprites = new SpriteRenderer[3];
        // One viewport width in world units. Copies sit at -1, 0 and +1 times it, so a
        // 10-unit-wide view puts them at x -10, 0 and 10 relative to the parent, letting objects
        // wrap across the screen edges.
        Vector3 size = Camera.main.ViewportToWorldPoint(Vector3.right) - Camera.main.ViewportToWorldPoint(Vector3.zero);
        for (int i = -1; i <= 1; i++) {
            Transform t = Pool.Instance.Spawn(spritePrefab);
            t.gameObject.name = names[i + 1];
            t.SetParent(parent);
            t.localPosition = i * size;
            // Copies take the parent's layer so they render and collide along with it.
            t.gameObject.SetLayerRecursively(parent.gameObject.layer);
            sprites[i + 1] = t.GetComponent<SpriteRenderer>();
        }
        return sprites;
    }

    public SpriteRenderer[] SpawnAsteroidSprites(Transform asteroid, int kind, float angle, bool flipped) {
        SpriteRenderer[] sprites = SpawnSprites(asteroid, CurrentSkin.asteroids[kind]);
        // Orient sprites
        Quaternion rot = Quaternion.Euler(0, flipped ? 180 : 0, angle);
        for (int i = 0; i < sprites.Length; i++) {
            sprites[i].transform.rotation = rot;
        }
        this.asteroidSprites[asteroid] = sprites;
        // Only the middle copy's collider is on, so one object cannot register three hits. The pool
        // may hand an edge copy out again as a middle one, so colliders are switched, not destroyed.
        for (int i = 0; i < sprites.Length; i++) {
            sprites[i].GetComponent<Collider2D>().enabled = (i == 1);
            sprites[i].GetComponent<DisableColliderOffscreen>().enabled = (i == 1);
        }
        return sprites;
    }

    public void DespawnAsteroidSprites(Transform asteroid) {
        // Runs from the last child so the indices of children not yet visited stay valid if
        // despawning takes a child out of the parent.
        for (int i = asteroid.childCount - 1; i >= 0; i--) {
            Pool.Instance.Despawn(asteroid.GetChild(i));
        }
        this.asteroidSprites.Remove(asteroid);
    }

    public void SetAsteroidColor(Transform asteroid, Vector2 uv) {
        SpriteRenderer[] sprites = this.asteroidSprites[asteroid];
        for (int i = 0; i < sprites.Length; i++) {
            sprites[i].color = CurrentSkin.asteroidPalette.GetPixelBilinear(uv.x, uv.y);
        }
    }

    public Animator[] SpawnMineralSprites(Transform mineral, MineralDrift.Magic magic) {
        SpriteRenderer[] sprites = new SpriteRenderer[3];
        Animator[] animators = new Animator[3];
        string[] names = new string[] { "left", "middle", "right" };
        Vector3 size = Camera.main.ViewportToWorldPoint(Vector3.right) - Camera.main.ViewportToWorldPoint(Vector3.zero);
        for (int i = -1; i <= 1; i++) {
            Transform t = Pool.Instance.Spawn(CurrentSkin.mineral);
            t.gameObject.name = names[i + 1];
            t.SetParent(mineral);
            t.localPosition = i * size;
            t.gameObject.SetLayerRecursively(mineral.gameObject.layer);
            sprites[i + 1] = t.GetComponent<SpriteRenderer>();
            // Each copy starts with no sprite, and the three Animators rather than the renderers
            // go back to the caller.
            sprites[i + 1].sprite = null;
            animators[i + 1] = t.GetComponent<Animator>();
        }

        this.mineralSprites[mineral] = sprites;
        // The edge copies have their first child turned off, so only the middle copy shows it. The
        // pool may hand an edge copy out again as a middle one, so the middle's is turned on.
        animators[0].transform.GetChild(0).gameObject.SetActive(false);
        animators[1].transform.GetChild(0).gameObject.SetActive(true);
        animators[2].transform.GetChild(0).gameObject.SetActive(false);
        return animators;
    }

    public void DespawnMineralSprites(Transform mineral) {
        for (int i = mineral.childCount - 1; i >= 0; i--) {
            Pool.Instance.Despawn(mineral.GetChild(i));
        }
        this.mineralSprites.Remove(mineral);
    }

    /// <summary>
    /// Applies the skin's flat colour, unlike the overload below, which samples mineralPalette at
    /// uv.
    /// </summary>
    public void SetMineralColor(Transform mineral) {
        SpriteRenderer[] sprites = this.mineralSprites[mineral];
        for (int i = 0; i < sprites.Length; i++) {
            sprites[i].color = CurrentSkin.mineralColour;
        }
    }

    public void SetMineralColor(Transform mineral, Vector2 uv) {
        SpriteRenderer[] sprites = this.mineralSprites[mineral];
        for (int i = 0; i < sprites.Length; i++) {
            sprites[i].color = CurrentSkin.mineralPalette.GetPixelBilinear(uv.x, uv.y);
        }
    }

    public SpriteRenderer[] SpawnShipSprites(Transform ship, bool isPlayer, bool keepTrail = false) {
        SpriteRenderer[] sprites = SpawnSprites(ship, isPlayer ? CurrentSkin.ship : CurrentSkin.clone);
        for (int i = 0; i < sprites.Length; i++) {
            JetTrail trail = sprites[i].GetComponent<JetTrail>();
            trail.Show(keepTrail);
        }
        this.shipSprites[ship] = sprites;
        return sprites;
    }

    public void DespawnShipSprites(Transform ship) {
        // Despawns the three cached copies; the entry itself is kept and is replaced on the next
        // spawn for this ship.
        SpriteRenderer[] sprites = this.shipSprites[ship];
        for (int i = 0; i < sprites.Length; i++) {
            Pool.Instance.Despawn(sprites[i]);
        }
    }

    public void SetShipColor(Transform ship, Vector2 uv) {
        SpriteRenderer[] sprites = this.shipSprites[ship];
        for (int i = 0; i < sprites.Length; i++) {
            // GetPixelBilinear takes uv in 0–1 texture space, so one uv gives the same palette
            // colour for every copy.
            sprites[i].color = CurrentSkin.shipPalette.GetPixelBilinear(uv.x, uv.y);
        }
    }

    public SpriteRenderer SpawnLaunchpadSprite(Transform launchpad) {
        Transform t = Pool.Instance.Spawn(CurrentSkin.launchpad);
        t.gameObject.name = "sprite";
        t.SetParent(launchpad);
        t.localPosition = Vector3.zero;
        t.gameObject.SetLayerRecursively(launchpad.gameObject.layer);
        SpriteRenderer sprite = t.GetComponent<SpriteRenderer>();
        this.launchpadSprites[launchpad] = sprite;
        return sprite;
    }

    public void DespawnLaunchpadSprite(Transform launchpad) {
        SpriteRenderer sprite = this.launchpadSprites[launchpad];
        Pool.Instance.Despawn(sprite);
    }

    public void SetLaunchpadColor(Transform launchpad, Vector2 uv) {
        Color colour = CurrentSkin.launchpadPalette.GetPixelBilinear(uv.x, uv.y);
        SpriteRenderer sprite = this.launchpadSprites[launchpad];
        sprite.color = colour;
        // Needs a child named Canvas holding one named Text on the launchpad prefab; the label
        // gets the same colour as the pad.
        Transform canvas = sprite.transform.Find("Canvas");
        Text text = canvas.Find("Text").GetComponent<Text>();
        text.color = colour;
    }

    /// <summary>
    /// Not cached, so no other method here can find these copies; the returned Animators are the
    /// only handle to them.
    /// </summary>
    public Animator[] SpawnExplosion(Transform parent) {
        string[] names = new string[] { "left", "middle", "right" };
        Animator[] animators = new Animator[3];
        Vector3 size = Camera.main.ViewportToWorldPoint(Vector3.right) - Camera.main.ViewportToWorldPoint(Vector3.zero);
        for (int i = -1; i <= 1; i++) {
            Transform t = Pool.Instance.Spawn(CurrentSkin.explosion);
            t.gameObject.name = names[i + 1];
            t.SetParent(parent);
            t.localPosition = i * size;
            t.gameObject.SetLayerRecursively(parent.gameObject.layer);
            animators[i + 1] = t.GetComponent<Animator>();
        }
        return animators;
    }
}
