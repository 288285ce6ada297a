// Stands in for Jitter Physics 1 (Jitter.LinearMath.JVector) over Jitter2 2.13.0: a 3D vector
// with the fields, constants and operators the engine and game use.

using System;

namespace Jitter.LinearMath
{
    /// <summary>
    /// A vector with three mutable components.
    /// </summary>
    public struct JVector
    {
        #region Fields
        /// <summary>The X component.</summary>
        public float X;
        /// <summary>The Y component.</summary>
        public float Y;
        /// <summary>The Z component.</summary>
        public float Z;

        /// <summary>(0, 0, 0).</summary>
        public static readonly JVector Zero = new JVector(0.0f, 0.0f, 0.0f);
        /// <summary>(0, 1, 0).</summary>
        public static readonly JVector Up = new JVector(0.0f, 1.0f, 0.0f);
        /// <summary>(0, -1, 0).</summary>
        public static readonly JVector Down = new JVector(0.0f, -1.0f, 0.0f);
        /// <summary>(0, 0, 1): backwards in a body's frame, as XNA's Vector3.Backward.</summary>
        public static readonly JVector Backward = new JVector(0.0f, 0.0f, 1.0f);
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a vector from its three components.
        /// </summary>
        public JVector(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the squared length of the vector.
        /// </summary>
        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        /// <summary>
        /// Gets the dot product of two vectors.
        /// </summary>
        public static float Dot(JVector vector1, JVector vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        /// <summary>
        /// Gets the cross product of two vectors.
        /// </summary>
        public static JVector Cross(JVector vector1, JVector vector2)
        {
            return new JVector(vector1.Y * vector2.Z - vector1.Z * vector2.Y,
                vector1.Z * vector2.X - vector1.X * vector2.Z,
                vector1.X * vector2.Y - vector1.Y * vector2.X);
        }

        /// <summary>
        /// Gets the vector scaled to unit length. A zero vector gives NaN components.
        /// </summary>
        public static JVector Normalize(JVector value)
        {
            float inverseLength = 1.0f / (float)Math.Sqrt(value.LengthSquared());
            return new JVector(value.X * inverseLength, value.Y * inverseLength, value.Z * inverseLength);
        }
        #endregion

        #region Operators
        /// <summary>Adds two vectors.</summary>
        public static JVector operator +(JVector value1, JVector value2)
        {
            return new JVector(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
        }

        /// <summary>Subtracts the second vector from the first.</summary>
        public static JVector operator -(JVector value1, JVector value2)
        {
            return new JVector(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
        }

        /// <summary>Scales a vector.</summary>
        public static JVector operator *(JVector value, float scaleFactor)
        {
            return new JVector(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
        }
        #endregion
    }
}
