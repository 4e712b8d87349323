/*
 * Each frame, tints each graphic from the current skin's ship palette. The palette is sampled at a
 * position that cycles with game time over colourPeriod, shifted by that graphic's offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColorEvolve : MonoBehaviour
{
    public Graphic[] graphics;
    public float[] offsets;

    void Update()
    {
        float tick = (MobiusTime.startTime + MobiusTime.time) % MobiusTime.colourPeriod;
        // E.g. total time 15 with period 10 gives 5, then 0.5.
        tick /= MobiusTime.colourPeriod;

        for (int i = 0; i < graphics.Length; i++)
        {
            graphics[i].color = SkinManager.Instance.CurrentSkin.shipPalette.GetPixelBilinear(tick + offsets[i], 0);
        }
    }
}
