/*
 * Styles a Text with the font, colour and size the current skin defines for its TextType. It
 * subscribes in Awake and unsubscribes in OnDestroy, so it follows skin changes even while
 * inactive. OnEnable reapplies the current skin once the game and a skin exist.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SkinnedTextElement : MonoBehaviour
{
    Text textElement;

    [SerializeField] private TextType type;

    // ##############################
    // MONOBEHAVIORS
    // ##############################

    protected void Awake()
    {
        SkinManager.OnSkinChanged += OnSkinChanged;
        textElement = gameObject.GetComponent<Text>();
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
        if (newSkin.fontDict != null)
        {
            // A skin without a font dictionary leaves the text unchanged; a skin missing this type
            // logs an error.
            if (newSkin.fontDict.ContainsKey(type))
            {
                this.textElement.font = newSkin.fontDict[type].font;
                this.textElement.color = newSkin.fontDict[type].colour;
                this.textElement.fontSize = newSkin.fontDict[type].fontSize;
            }
            else
            {
                Debug.LogError(string.Format("The {0} skin is missing a font/font colour for: {1}", newSkin.name, type.ToString()));
            }
        }
    }
}
