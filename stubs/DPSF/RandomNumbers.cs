// Stand-in for DPSF (Dynamic Particle System Framework): the random number generator particle
// systems use to initialize their particles.

using System;

namespace DPSF
{
    /// <summary>
    /// Random number generator with the float helpers particle initialization uses.
    /// </summary>
    public class RandomNumbers : Random
    {
        /// <summary>
        /// Returns a random float from 0 up to (not including) 1.
        /// </summary>
        public float NextFloat()
        {
            return (float)NextDouble();
        }

        /// <summary>
        /// Returns a random float between the two values.
        /// </summary>
        /// <param name="value1">One end of the range.</param>
        /// <param name="value2">The other end of the range.</param>
        public float Between(float value1, float value2)
        {
            return value1 + (value2 - value1) * NextFloat();
        }
    }
}
