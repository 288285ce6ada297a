using System;

namespace Fentato.Engine
{
    /// <summary>
    /// A colour as hue [0, 360), saturation [0, 1], value [0, 1] and alpha [0, 1].
    /// </summary>
    public struct HSVType
    {
        /// <summary>
        /// Hue of a grey, which has none. Any hue gives the same grey at saturation 0, so this is a
        /// plain number that HSV_to_RGB can still convert.
        /// </summary>
        public const float UNDEFINED_HUE = -1.0f;

        public float H;
        public float S;
        public float V;
        public float A;

        public HSVType(float h, float s, float v, float a)
        {
            H = h;
            S = s;
            V = v;
            A = a;
        }

        /// <summary>
        /// Blends toward another colour. Hue takes the shorter way round the circle, and a grey
        /// takes the other colour's hue.
        /// </summary>
        public HSVType Lerp(HSVType to, float t)
        {
            float h;
            if (H == UNDEFINED_HUE)
            {
                h = to.H;
            }
            else if (to.H == UNDEFINED_HUE)
            {
                h = H;
            }
            else
            {
                float delta = to.H - H;
                if (delta > 180.0f)
                    delta -= 360.0f;
                else if (delta < -180.0f)
                    delta += 360.0f;

                h = H + delta * t;
                if (h < 0.0f)
                    h += 360.0f;
                else if (h >= 360.0f)
                    h -= 360.0f;
            }

            return new HSVType(h, S + (to.S - S) * t, V + (to.V - V) * t, A + (to.A - A) * t);
        }
    }
}
