/*
 * Converts XNA Color values between RGB and HSV, and blends two colors by interpolating their HSV
 * forms, so a blend moves through hue, saturation and value rather than straight across the RGB
 * channels. LerpUsingHSV chains RGB_to_HSV, HSVType.Lerp and HSV_to_RGB, and alpha is carried
 * through each step.
 */
using System;

using Microsoft.Xna.Framework;

namespace Fentato.Engine
{
    public static class ColorHelper
    {
        public static Color LerpUsingHSV (Color rgbFrom, Color rgbTo, float t)
        {
            HSVType hsvFrom = RGB_to_HSV(rgbFrom);
            HSVType hsvTo = RGB_to_HSV(rgbTo);

            HSVType final = hsvFrom.Lerp(hsvTo, t);

            return HSV_to_RGB(final);
        }

        public static HSVType RGB_to_HSV (Color RGB)
        {
            // Given: RGB are each in [0, 255]
            // Desired: HSV are in [0, 360), [0, 1], and [0, 1] respectively

            float R = RGB.R / 255.0f;
            float G = RGB.G / 255.0f;
            float B = RGB.B / 255.0f;
            float alpha = RGB.A / 255.0f;

            float H;
            float max;
            float min;
            float H_out = 0;

            min = Math.Min(Math.Min(R, G), B);
            max = Math.Max(Math.Max(R, G), B);

            // Grays (all channels equal) have no hue, so they get HSVType.UNDEFINED_HUE with zero
            // saturation. This also keeps a zero max - min out of the divisor below.
            if (max == min)
            {
                return new HSVType(HSVType.UNDEFINED_HUE, 0, max, alpha);
            }

            if (max == 0)
            {
                return new HSVType(HSVType.UNDEFINED_HUE, 0, max, alpha);
            }

            // Hue depends on which channel is largest. For (255, 0, 128), R is max and H = G - B ≈
            // -0.5; since G < B the 360 offset applies, giving about 330 degrees instead of a
            // negative angle.
            H = R == max ? G - B : G == max ? B - R : R - G;
            H_out = (R == max) && (G >= B) ? 0
                  : (R == max) ? 360
                  : (G == max) ? 120
                  : 240;
            return new HSVType(((H / (max - min)) * 60) + H_out, (max - min) / max, max, alpha);
        }

        public static Color HSV_to_RGB (HSVType HSV)
        {
            // Given: HSV.H in [0, 360), HSV.S and HSV.V in [0, 1]
            // Desired: R,G, B all in [0, 255]

            // Convert to base 6
            int i = Convert.ToInt32(Math.Floor(HSV.H / 60)) % 6;
            float f = (HSV.H / 60) - (float)Math.Floor(HSV.H / 60);
            float S = HSV.S;
            float V = HSV.V;

            // Compute intermediate values
            float p = V * (1 - S);
            float q = V * (1 - (f * S));
            float t = V * (1 - ((1 - f) * S));

            if (i == 0)
            {
                return new Color(V, t, p, HSV.A);
            }
            if (i == 1)
            {
                return new Color(q, V, p, HSV.A);
            }
            if (i == 2)
            {
                return new Color(p, V, t, HSV.A);
            }
            if (i == 3)
            {
                return new Color(p, q, V, HSV.A);
            }
            if (i == 4)
            {
                return new Color(t, p, V, HSV.A);
            }
            // Sector 5 ends here, as does any i not matched by the tests above.
            return new Color(V, p, q, HSV.A);
        }
    }
}
