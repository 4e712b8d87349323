/*
 * Covers the camera view with a square quad and sets its material's _vBottom to game time plus
 * start time divided by period, so the gradient shifts over time.
 */
using UnityEngine;

public class BackgroundGradient : MonoBehaviour
{
    static string V_BOTTOM = "_vBottom";

    Material _material;

    [Header( "Settings" )]
    public float period = 97f;

    protected void Start()
    {
        _material = GetComponent<MeshRenderer>().material;

        SetScale();
    }

    protected void Update()
    {
        float bottom = ( MobiusTime.startTime + MobiusTime.time ) / period;
        _material.SetFloat( V_BOTTOM, bottom );
    }

    void SetScale()
    {
        // FYI orthographicSize is half the height
        float height = Camera.main.orthographicSize * 2f;
        float width = Camera.main.aspect * height;
        // Scaling by the larger side keeps the square quad covering both dimensions.
        float size = Mathf.Max( width, height );

        // cover full screen
        transform.localScale = new Vector3( size, size, 1f );
    }
}
