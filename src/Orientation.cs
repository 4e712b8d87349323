/// <summary>
/// The coarse screen orientation that OrientationManager tracks.
/// </summary>
public enum Orientation
{
    Portrait,
    Landscape
}
