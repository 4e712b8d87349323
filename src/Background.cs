/*
 * Stretches a square quad to cover the camera view and scrolls its texture vertically by game time
 * plus start time, one texture height per period seconds.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
    static string MAIN_TEX = "_MainTex";

    Material _material;

    [Header( "Settings" )]
    public float xOffset = 0.7f;
    public float period = 97f;

    protected void Start()
    {
        _material = GetComponent<MeshRenderer>().material;

        SetScale();
    }

    protected void Update()
    {
        _material.SetTextureOffset( MAIN_TEX, new Vector2( xOffset, ( MobiusTime.startTime + MobiusTime.time ) / period ) );
    }

    void SetScale()
    {
        // FYI orthographicSize is half the height
        float height = Camera.main.orthographicSize * 2f;
        float width = Camera.main.aspect * height;
        // The larger side is used: orthographicSize 5 and aspect 1.6 give height 10, width 16,
        // scale 16.
        float size = Mathf.Max( height, width );

        // cover full screen
        transform.localScale = new Vector3( size, size, 1f );
    }
}
