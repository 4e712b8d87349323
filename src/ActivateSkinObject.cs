/*
 * Shows its game object only while the current skin's type matches the serialized skinType,
 * checking once in Start and again on every skin change.
 */
using UnityEngine;

public class ActivateSkinObject : MonoBehaviour
{
    [SerializeField]
    private SkinType skinType;

    protected void Start()
    {
        SkinManager.OnSkinChanged += OnSkinChanged;
        OnSkinChanged( Singleton<SkinManager>.Instance.CurrentSkin );
    }

    protected void OnDestroy()
    {
        SkinManager.OnSkinChanged -= OnSkinChanged;
    }

    void OnSkinChanged( Skin newSkin )
    {
        gameObject.SetActive( newSkin.type == skinType );
    }
}
