/*
 * Runs one row of the skin store for the skin at index skinID. Init stores the parent store and
 * fills the row from the skin's data. The button equips an owned skin, buys and equips one the
 * player can afford, or asks the parent to flash the token count. While enabled, the row redraws
 * whenever the skin manager reports a skin change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class SkinStoreItem : MonoBehaviour
{
    [Header("Config")]
    [SerializeField] int skinID;

    [Header("Elements")]
    [SerializeField] Image icon;
    [SerializeField] Text skinName;

    [SerializeField] GameObject costElement;
    [SerializeField] Text costValue;

    [Space(10.0f)]

    [SerializeField] Button buyButton;
    [SerializeField] CanvasGroup buyButtonCanvas;
    [SerializeField] Text buttonText;

    /// <summary>
    /// Null until Init runs, so Init must come before any click or skin-change redraw.
    /// </summary>
    Skin skin;
    SkinStoreScreen parent;

    [Header("Settings")]
    [SerializeField] float equipButtonAlpha = 1.0f;
    [SerializeField] float equippedButtonAlpha = 0.5f;

	// ##############################
	// MONOBEHAVIORS
	// ##############################

    void OnEnable()
    {
        SkinManager.OnSkinChanged += SkinManager_OnSkinChanged;
    }

    void OnDisable()
    {
        SkinManager.OnSkinChanged -= SkinManager_OnSkinChanged;
    }

    void SkinManager_OnSkinChanged(Skin newSkin)
    {
        UpdateDisplayState();
    }

	// ##############################
	// PUBLIC METHODS
	// ##############################

    public void Init(SkinStoreScreen parent)
    {
        this.parent = parent;

        // Display data
        skin = Game.instance.skin.skins[skinID];
        // The icon is the sprite of the skin's first asteroid; GetSprite returns null when it has
        // no SpriteRenderer.
        icon.sprite = GetSprite(skin.asteroids.First());
        skinName.text = skin.name;
        costValue.text = skin.tokenCost.ToString();

        UpdateDisplayState();
    }

    public void EquipSkin()
    {
        // Only an owned skin that is not already current gets selected.
        if (Game.instance.skin.DoesOwnSkin(skin) && Game.instance.skin.CurrentSkin != skin)
        {
            Game.instance.skin.SelectSkin(skin);
        }
    }

	// ##############################
	// BUTTON
	// ##############################

    public void BuyClicked()
    {
        if (Game.instance.skin.DoesOwnSkin(skin))
        {
            this.EquipSkin();
        }
        else if (Game.instance.scorekeeper.Tokens >= skin.tokenCost)
        {
            // The token balance is checked first, so the balance never drops below zero here.
            Game.instance.skin.PurchaseSkin(skin);
            // The spent tokens are saved and the parent's token text refreshed before the new skin
            // is equipped.
            Game.instance.scorekeeper.Tokens -= skin.tokenCost;
            Game.instance.scorekeeper.SaveValues();
            parent.UpdateTokenText();
            this.EquipSkin();
        }
        else
        {
            parent.FlashTokenValue();
        }
    }

    // ##############################
	// PRIVATE METHODS
	// ##############################

    Sprite GetSprite(Transform asteroid)
    {
        GameObject asteroidObject = asteroid.gameObject;
        if (asteroidObject != null)
        {
            var spriteRenderer = asteroidObject.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                return spriteRenderer.sprite;
            }
        }

        return null;
    }

    void UpdateDisplayState()
    {
        // Owned rows hide the cost and centre the name vertically; the current skin reads ACTIVE
        // at the equipped alpha, and the others read USE at equipButtonAlpha.
        if (Game.instance.skin.DoesOwnSkin(skin))
        {
            costElement.SetActive(false);
            skinName.alignment = TextAnchor.MiddleLeft;

            if (Game.instance.skin.CurrentSkin == skin)
            {
                buttonText.text = "ACTIVE";
                buyButtonCanvas.alpha = equippedButtonAlpha;
            }
            else
            {
                buttonText.text = "USE";
                buyButtonCanvas.alpha = equipButtonAlpha;
            }
        }
        else
        {
            // This branch leaves the button alpha at whatever it was before.
            costElement.SetActive(true);
            skinName.alignment = TextAnchor.LowerLeft;
            buttonText.text = "BUY";
        }
    }
}
