/*
 * Sets an Image's sprite from the current skin's entry for its UIType. It stays subscribed from
 * Awake to OnDestroy, so inactive elements still update. OnEnable refreshes it when a game and a
 * current skin exist.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SkinnedUIElement : MonoBehaviour
{
    Image UIElement;

    [SerializeField] private UIType type;

    // ##############################
    // MONOBEHAVIORS
    // ##############################

    protected void Awake()
    {
        SkinManager.OnSkinChanged += OnSkinChanged;
        this.UIElement = gameObject.GetComponent<Image>();
    }

    protected void OnEnable()
    {
        if (Game.instance != null && Game.instance.skin.CurrentSkin != null)
        {
            OnSkinChanged(Game.instance.skin.CurrentSkin);
        }
    }

    protected void OnDestroy()
    {
        SkinManager.OnSkinChanged -= OnSkinChanged;
    }

    // ##############################
    // LISTENERS
    // ##############################

    void OnSkinChanged(Skin newSkin)
    {
        if (newSkin.UIDict != null)
        {
            // A skin without a sprite dictionary leaves the image untouched; a missing entry logs
            // an error and keeps the old sprite.
            if (newSkin.UIDict.ContainsKey(type))
            {
                this.UIElement.sprite = newSkin.UIDict[type];
            }
            else
            {
                Debug.LogError(string.Format("The {0} skin is missing a UI element colour for: {1}", newSkin.name, type.ToString()));
            }
        }
    }
}
