using System;
using System.Linq;

namespace Fentato.Engine {
    /// <summary>
    /// Extend the Math class for things such as PHI that was not included in the class.
    /// </summary>
    public static class MathExtender {
        public const double PHI = 1.61803398874989; // Math.PHI was not found in the Math library...
        public const double ANGLE_PHI = 2.399963;
        public const double SQRT5 = 2.2360679774997898; // other classes may use this but make it available in our math class

        /// <summary>
        /// Equals 1 / ln(0.5), so multiplying by it replaces a division by Math.Log(0.5).
        /// </summary>
        public const double INV_LOG_PT5 = -1.4426950408889634; // incrementally calculating logs costs a lot (single calc using Log(0.5) then calc inv)

        /// <summary>
        /// Compute Fibonacci numbers to the 46th, anymore than this and use
        /// another Fibonacci method such as long or doubles if using BigInt is too slow.
        /// </summary>
        /// <param name="n">The Nth number you want in Fibonacci.</param>
        /// <returns>The Nth Fibonacci number.</returns>
        public static Int32 Fibonacci(Int32 n) {
            // F(47) = 2971215073 exceeds Int32.MaxValue, so 46 is the largest allowed n.
            if (n > 46) {
                throw new OverflowException("Try using long Fibonacci");
            }

            // Rounds PHI^n / SQRT5 to the nearest integer. For n = 10, 122.99 / 2.236 = 55.0,
            // giving 55. For n = 0, 0.447 + 0.5 floors to 0.
            return (Int32)Math.Floor((Math.Pow(PHI, n) / SQRT5) + 0.5);
        }

        /// <summary>
        /// Yes, this is a bad way of overloading (use keywords).
        /// 
        /// Compute Fibonacci numbers to the 92nd, anymore than this and use
        /// another Fibonacci method such as long or doubles if using BigInt is too slow.
        /// </summary>
        /// <param name="n">The Nth number you want in Fibonacci.</param>
        /// <returns>The Nth Fibonacci number.</returns>
        public static Int64 FibonacciL(Int32 n) {
            // F(93) exceeds Int64.MaxValue, so 92 is the largest allowed n.
            if (n > 92) {
                throw new OverflowException("Try making BigInt for higher Fibonacci numbers");
            }

            Int64 a = 0, b = 1;
            for (Int32 i = 1; i < n; i++) {
                Int64 t = a + b;
                a = b;
                b = t;
            }

            return n <= 0 ? 0 : b;
        }

        /// <summary>
        /// Yes, this is a bad way of overloading (use keywords).
        /// 
        /// Compute Fibonacci numbers to the 1475th, using BigInt if this is not enough to fill in.
        /// </summary>
        /// <param name="n">The Nth number you want in Fibonacci.</param>
        /// <returns>The Nth Fibonacci number.</returns>
        public static Double FibonacciD(Int32 n) {
            return Math.Floor((Math.Pow(PHI, n) / SQRT5) + 0.5);
        }

        /// <summary>
        /// Compute the bias polynomial line from minValue to maxValue minus 
        /// minium value times the percentage calculated with x^(log(bias)/ln0.5).
        /// </summary>
        /// <param name="minValue">The minimum value the resulting polynomial line can be.</param>
        /// <param name="maxValue">The maximum value the resulting polynomial line can be.</param>
        /// <param name="x">Ranges from 0 to 1 - shows how much of the polynomial line to show.</param>
        /// <param name="bias">Represents the default line as 0.5 (c = 1 line), lowering this value gives more of initial data, raising it gives more of end data</param>
        /// <returns>The total of minValue and the polynomial line percent between min and max.</returns>
        public static Double Bias(Double minValue, Double maxValue, Double x, Double bias) {
            // The exponent is ln(bias) / ln(0.5). bias 0.5 gives 1, a straight line, and bias 0.25
            // gives 2, so y = x^2. Since 0.5^exponent equals bias, x = 0.5 always returns bias
            // along the line. bias must be above 0, because Math.Log gives NaN for negatives and
            // -infinity for 0.
            Double cinv = Math.Log(bias) * INV_LOG_PT5;
            // x is the percent between the two polynomial lines to take out
            Double y = Math.Pow(x, cinv);

            return minValue + (y * (maxValue - minValue));
        }

        public static Double Bias(Double x, Double bias) {
            Double cinv = Math.Log(bias) * INV_LOG_PT5;
            // x is the percent between the two polynomial lines to take out
            return Math.Pow(x, cinv);
        }

        /// <summary>
        /// Fade function as defined by Ken Perlin.  This eases coordinate values
        /// so that they will "ease" towards integral values.  This ends up smoothing
        /// the final output.
        /// 
        /// 6t^5 - 15t^4 + 10t^3
        /// </summary>
        /// <param name="t">Perlin noise floating point value.</param>
        /// <returns>A floating point value that has faded towards integral values.</returns>
        public static float Fade(float t) {
            // Optimized Cubic Method (6t^5 - 15t^4 + 10t^3)
            return t * t * t * (t * ((t * 6) - 15) + 10);
        }

        /// <summary>
        /// Fade function as defined by Ken Perlin.  This eases coordinate values
        /// so that they will "ease" towards integral values.  This ends up smoothing
        /// the final output.
        /// 
        /// 3t^2 - 2t^3
        /// </summary>
        /// <param name="t">Perlin noise floating point value.</param>
        /// <returns>A floating point value that has faded towards integral values.</returns>
        public static float CheapFade(float t) {
            // Cubic Method (3t^2 - 2t^3)
            return t * t * (3 - (2 * t));
        }
    }
}
