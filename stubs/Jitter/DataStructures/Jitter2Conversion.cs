// Stands in for Jitter Physics 1 (namespace Jitter.DataStructures, which ChaseCamera imports) over
// Jitter2 2.13.0. The namespace holds the stand-in's own conversions between Jitter 1's math types
// and Jitter2's: a Jitter 1 JMatrix keeps a body's axes in its rows, a Jitter2 JMatrix in its columns,
// and Jitter2 keeps orientations as quaternions.

using System;
using Jitter.LinearMath;

namespace Jitter.DataStructures
{
    /// <summary>
    /// Converts vectors and matrices to and from Jitter2.
    /// </summary>
    internal static class Jitter2Conversion
    {
        /// <summary>Converts a vector to Jitter2.</summary>
        public static Jitter2.LinearMath.JVector ToJitter2(JVector vector)
        {
            return new Jitter2.LinearMath.JVector(vector.X, vector.Y, vector.Z);
        }

        /// <summary>Converts a vector from Jitter2.</summary>
        public static JVector FromJitter2(Jitter2.LinearMath.JVector vector)
        {
            return new JVector(vector.X, vector.Y, vector.Z);
        }

        /// <summary>Converts a matrix to Jitter2's convention (the transpose).</summary>
        public static Jitter2.LinearMath.JMatrix ToJitter2(JMatrix matrix)
        {
            return new Jitter2.LinearMath.JMatrix(matrix.M11, matrix.M21, matrix.M31,
                matrix.M12, matrix.M22, matrix.M32,
                matrix.M13, matrix.M23, matrix.M33);
        }

        /// <summary>
        /// Converts an orientation to a Jitter2 quaternion. Each axis is normalised first, so a
        /// world transform that still carries a scale gives its rotation.
        /// </summary>
        public static Jitter2.LinearMath.JQuaternion ToQuaternion(JMatrix orientation)
        {
            JVector x = JVector.Normalize(new JVector(orientation.M11, orientation.M12, orientation.M13));
            JVector y = JVector.Normalize(new JVector(orientation.M21, orientation.M22, orientation.M23));
            JVector z = JVector.Normalize(new JVector(orientation.M31, orientation.M32, orientation.M33));
            Jitter2.LinearMath.JMatrix columns = new Jitter2.LinearMath.JMatrix(x.X, y.X, z.X, x.Y, y.Y, z.Y, x.Z, y.Z, z.Z);
            Jitter2.LinearMath.JQuaternion quaternion = Jitter2.LinearMath.JQuaternion.CreateFromMatrix(columns);
            return Jitter2.LinearMath.JQuaternion.Normalize(quaternion);
        }

        /// <summary>Converts a Jitter2 quaternion to an orientation.</summary>
        public static JMatrix FromQuaternion(Jitter2.LinearMath.JQuaternion quaternion)
        {
            return FromJitter2(Jitter2.LinearMath.JMatrix.CreateFromQuaternion(quaternion));
        }

        /// <summary>Converts a (symmetric) inertia tensor to Jitter2.</summary>
        public static Jitter2.LinearMath.JSymmetricMatrix ToSymmetric(JMatrix inertia)
        {
            return new Jitter2.LinearMath.JSymmetricMatrix(inertia.M11, inertia.M12, inertia.M13,
                inertia.M22, inertia.M23, inertia.M33);
        }

        /// <summary>Converts a Jitter2 symmetric matrix.</summary>
        public static JMatrix FromSymmetric(Jitter2.LinearMath.JSymmetricMatrix inertia)
        {
            JMatrix result;
            result.M11 = inertia.M11; result.M12 = inertia.M12; result.M13 = inertia.M13;
            result.M21 = inertia.M12; result.M22 = inertia.M22; result.M23 = inertia.M23;
            result.M31 = inertia.M13; result.M32 = inertia.M23; result.M33 = inertia.M33;
            return result;
        }

        /// <summary>Transforms a body-space vector by an orientation (rows are the body's axes).</summary>
        public static JVector Transform(JVector vector, JMatrix orientation)
        {
            return new JVector(vector.X * orientation.M11 + vector.Y * orientation.M21 + vector.Z * orientation.M31,
                vector.X * orientation.M12 + vector.Y * orientation.M22 + vector.Z * orientation.M32,
                vector.X * orientation.M13 + vector.Y * orientation.M23 + vector.Z * orientation.M33);
        }

        /// <summary>Transforms a world-space vector into the frame of an orientation.</summary>
        public static JVector TransposedTransform(JVector vector, JMatrix orientation)
        {
            return new JVector(vector.X * orientation.M11 + vector.Y * orientation.M12 + vector.Z * orientation.M13,
                vector.X * orientation.M21 + vector.Y * orientation.M22 + vector.Z * orientation.M23,
                vector.X * orientation.M31 + vector.Y * orientation.M32 + vector.Z * orientation.M33);
        }

        /// <summary>Multiplies every element of a matrix by a factor.</summary>
        public static JMatrix Multiply(JMatrix matrix, float factor)
        {
            matrix.M11 *= factor; matrix.M12 *= factor; matrix.M13 *= factor;
            matrix.M21 *= factor; matrix.M22 *= factor; matrix.M23 *= factor;
            matrix.M31 *= factor; matrix.M32 *= factor; matrix.M33 *= factor;
            return matrix;
        }

        /// <summary>Inverts a matrix.</summary>
        public static JMatrix Inverse(JMatrix matrix)
        {
            Jitter2.LinearMath.JMatrix inverse;
            Jitter2.LinearMath.JMatrix.Inverse(ToJitter2(matrix), out inverse);
            return FromJitter2(inverse);
        }

        /// <summary>Converts a matrix from Jitter2's convention (the transpose).</summary>
        public static JMatrix FromJitter2(Jitter2.LinearMath.JMatrix m)
        {
            JMatrix result;
            result.M11 = m.M11; result.M12 = m.M21; result.M13 = m.M31;
            result.M21 = m.M12; result.M22 = m.M22; result.M23 = m.M32;
            result.M31 = m.M13; result.M32 = m.M23; result.M33 = m.M33;
            return result;
        }
    }
}
