using UnityEngine;

/// <summary>
/// Scrolls a tiled star texture on a square quad that covers the whole camera view.
/// </summary>
public class Stars : MonoBehaviour {
    [Header("Settings")]
    public Vector2 tileSize;
    public float speed;

    // The material being changed
    private Material _material;

    private static string MAIN_TEX = "_MainTex";

    // Use this for initialization
    protected void Start () {
        // Cache
        this._material = GetComponent<MeshRenderer>().material;

        // Start modifying shader
        SetScale();
    }
	
    // Update is called once per frame
    protected void Update() {
        // Offset grows without limit. The texture wrap mode turns it into a repeating scroll.
        this._material.SetTextureOffset(MAIN_TEX, new Vector2(0.0f, speed * MobiusTime.time));
    }

    // Set the material's scaling
    private void SetScale() {
        float height = Camera.main.orthographicSize * 2.0f;
        float width = Camera.main.aspect * height;
        // Square side equals the longer view edge, so the quad still covers the screen after
        // rotating.
        float size = Mathf.Max(width, height);
        // Set quad scale
        this.transform.localScale = new Vector3(size, size, 1);

        // The tiling count keeps each star tile a fixed world size. A 12-unit quad with a 4-unit
        // tile repeats 3 times.
        float nx = size / this.tileSize.x;
        float ny = size / this.tileSize.y;
        // Set scaling
        Vector2 scale = new Vector2(nx, ny);
        this._material.SetTextureScale(MAIN_TEX, scale);
    }
}
