/*
 * Describes one visual theme: palettes, background, prefabs, token cost and serialised lists of
 * sounds, UI sprites and fonts. Init turns those lists into lookup dictionaries keyed by type and
 * then drops the lists; the small classes and enums supply the list entries and keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Skin {
    public SkinType type;
    public string name;

    public Texture2D asteroidPalette;
    public Texture2D shipPalette;
    public Texture2D launchpadPalette;

    /// <summary>
    /// Used as a flat colour for minerals and for the score labels, while mineralPalette supplies
    /// sampled colours instead.
    /// </summary>
    public Color mineralColour;
    public Texture2D mineralPalette;

    public Texture2D background;

    public Transform[] asteroids;
    public Transform ship;
    public Transform clone;
    public Transform mineral;
    public Transform launchpad;
    public Transform explosion;

    public int tokenCost;

    [SerializeField]
    private List<AudioElement> soundScape;
    public Dictionary<SoundType, AudioClip> audioDict;

    [SerializeField]
    private List<UIElement> UIElements;
    public Dictionary<UIType, Sprite> UIDict;

    [SerializeField]
    private List<FontElement> FontElements;
    public Dictionary<TextType, FontElement> fontDict;

    public void Init() {
        // Init can run once per skin: afterwards the lists are null and a second call would fail
        // on the foreach. Dictionary.Add throws if two entries share a type.
        this.audioDict = new Dictionary<SoundType, AudioClip>();
        foreach (AudioElement ae in this.soundScape) {
            this.audioDict.Add(ae.type, ae.clip);
        }
        this.soundScape.Clear();
        this.soundScape = null;

        this.UIDict = new Dictionary<UIType, Sprite>();
        foreach (UIElement uie in this.UIElements) {
            this.UIDict.Add(uie.type, uie.sprite);
        }
        this.UIElements.Clear();
        this.UIElements = null;

        this.fontDict = new Dictionary<TextType, FontElement>();
        foreach(FontElement fe in this.FontElements) {
            this.fontDict.Add(fe.type, fe);
        }
        this.FontElements.Clear();
        this.FontElements = null;
    }
}

[Serializable]
public class AudioElement {
    public SoundType type;
    public AudioClip clip;
}

[Serializable]
public class UIElement {
    public UIType type;
    public Sprite sprite;
}

[Serializable]
public class FontElement {
    public TextType type;
    public Font font;
    public Color colour;
    public int fontSize;
}

public enum SoundType {
    MenuMusic,
    InGameMusic
}

public enum SkinType {
    Classic,
    Neon
}

public enum UIType {
    Logo
}

public enum TextType {
    Title
}
