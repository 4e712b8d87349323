/*
 * Converts hue, saturation and brightness, each 0..1, plus alpha into a Color. Hue is scaled to
 * degrees and split into six 60-degree sectors. In each sector one channel sits at b, one at b
 * minus b*s, and the third ramps linearly between them.
 */
using UnityEngine;

[System.Serializable]
public struct HSBColor
{
    public static Color ToColor(float h, float s, float b, float a)
    {
        float r = b;
        float g = b;
        float bl = b;


        // Zero saturation skips the sectors and gives a grey with every channel equal to b.
        if (s != 0)
        {
            float max = b;
            float dif = b * s;
            float min = b - dif;

            h *= 360f;

            // Example: h 0.25, s 1, b 1 gives 90 degrees, dif 1, min 0, so r = 30/60 = 0.5, g = 1,
            // bl = 0.
            if (h < 60f)
            {
                r = max;
                g = h * dif / 60f + min;
                bl = min;
            }
            else if (h < 120f)
            {
                r = -(h - 120f) * dif / 60f + min;
                g = max;
                bl = min;
            }
            else if (h < 180f)
            {
                r = min;
                g = max;
                bl = (h - 120f) * dif / 60f + min;
            }
            else if (h < 240f)
            {
                r = min;
                g = -(h - 240f) * dif / 60f + min;
                bl = max;
            }
            else if (h < 300f)
            {
                r = (h - 240f) * dif / 60f + min;
                g = min;
                bl = max;
            }
            else if (h <= 360f)
            {
                r = max;
                g = min;
                bl = -(h - 360f) * dif / 60 + min;
            }
            else
            {
                // A hue above 360 degrees falls through to black.
                r = 0;
                g = 0;
                bl = 0;
            }
        }

        return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(bl), a);
    }
}
