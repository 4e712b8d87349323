/*
 * Turns the object's 2D collider on only while its sprite is visible to some camera, checking
 * every frame.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class DisableColliderOffscreen : MonoBehaviour
{
    private Collider2D _collider2D;
    private SpriteRenderer _spriteRenderer;

    private void OnSpawned()
    {
        // Components are cached here on spawn, and Update relies on them.
        _collider2D = GetComponent<Collider2D>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        _collider2D.enabled = _spriteRenderer.isVisible;
    }
}
