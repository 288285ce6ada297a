/*
 * Wraps one shared System.Random in static helpers that return integers, uniform reals and two
 * shaped distributions. Every real-valued range helper computes minValue + factor * (maxValue -
 * minValue) and differs only in how the factor is drawn.
 */
using System;

namespace Fentato.Engine
{
    public class PseudoRandom
    {
        private static Random random = new Random();

        public static double NextDouble()
        {
            return random.NextDouble();
        }

        public static int Next(int maxValue)
        {
            return random.Next(maxValue);
        }

        public static int Next(int minValue, int maxValue)
        {
            return random.Next(minValue, maxValue);
        }

        public static float NextFloat()
        {
            return (float)random.NextDouble();
        }

        public static float Next(float minValue, float maxValue)
        {
            // Example: a draw of 0.25 with range 2 to 3 gives 2.25.
            return minValue + (NextFloat() * (maxValue - minValue));
        }

        public static double Next(double minValue, double maxValue)
        {
            return minValue + (NextDouble() * (maxValue - minValue));
        }

        public static double NextGaussian(double minValue, double maxValue)
        {
            // A draw of 0 gives a factor of 1 and the ends near ±3.1 give about 0.008, so results
            // cluster near maxValue.
            double value = PseudoRandom.Next(-3.1, 3.1);
            double factor = Math.Pow(Math.E, -0.5 * value * value);

            return minValue + (factor * (maxValue - minValue));
        }

        public static float NextGaussian(float minValue, float maxValue)
        {
            float value = PseudoRandom.Next(-3.1f, 3.1f);
            float factor = (float) (Math.Pow(Math.E, -0.5f * value * value));

            return minValue + (factor * (maxValue - minValue));
        }

        public static double NextBias(double minValue, double maxValue, double bias)
        {
            // The constant is 1/ln 2, so power is -log2(bias) and a draw of 0.5 yields factor
            // bias; for example bias 0.25 gives power 2, pulling results toward minValue, and bias
            // 0.5 gives an even spread.
            double power = Math.Log(bias) * -1.44269504088896;
            double value = PseudoRandom.NextDouble();
            double factor = Math.Pow(value, power);

            return minValue + (factor * (maxValue - minValue));
        }

        public static float NextBias(float minValue, float maxValue, float bias)
        {
            float power = (float) Math.Log(bias) * -1.442695f;
            float value = PseudoRandom.NextFloat();
            float factor = (float) Math.Pow(value, power);

            return minValue + (factor * (maxValue - minValue));
        }
    }
}
