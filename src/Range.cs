/// <summary>
/// A closed interval of floats, used for the screen bounds and the horizontal wrap.
/// </summary>
public struct Range
{
    public float min;
    public float max;

    public Range( float min, float max )
    {
        this.min = min;
        this.max = max;
    }

    public bool Contains( float v )
    {
        return v >= min && v <= max;
    }

    /// <summary>
    /// Folds v into [min, max) by the range's width, e.g. 0..10 wraps 12 to 2 and -1 to 9.
    /// </summary>
    public float Wrap( float v )
    {
        float width = max - min;
        return min + ( ( v - min ) % width + width ) % width;
    }
}
