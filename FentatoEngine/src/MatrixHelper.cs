using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Fentato.Engine
{
    public class MatrixHelper
    {
        public static void ToYawPitchRoll(Matrix src, out float yaw, out float pitch, out float roll)
        {
            Vector3 forward, left;
            Vector3 up = Vector3.Zero;
            forward = -src.Forward;
            left = -src.Left;
            up = src.Up;
            // Length of forward projected onto the XZ plane; near zero means looking almost
            // straight up or down, where yaw from forward alone is unstable.
            float xzLength = (float)Math.Sqrt(forward.Z * forward.Z + forward.X * forward.X);
            if (xzLength > 0.001f)
            {
                yaw = (float)Math.Atan2(forward.X, forward.Z);
                pitch = (float)Math.Atan2(-forward.Y, xzLength);
                roll = (float)Math.Atan2(left.Y, up.Y);
            }
            else
            {
                // In the near-vertical case yaw comes from the left axis and roll is fixed at
                // zero, since yaw and roll cannot be separated there.
                yaw = (float)Math.Atan2(-left.Z, left.X);
                pitch = (float)Math.Atan2(-forward.Y, xzLength);
                roll = 0.0f;
            }
        }

        #region Slerp (Spherical Linear Interpolation)

        public static Vector3 VectorSlerp(Vector3 v0, Vector3 v1, float t)
        {
            float dot = Vector3.Dot(v0, v1);

            // Near-parallel inputs make theta tiny and v2 a near-zero vector whose normalization
            // is unreliable, so a normalized lerp is used instead.
            if (dot > 0.9995f)
            {
                // If the inputs are too close for comfort, linearly interpolate
                // and normalize the result.
                Vector3 result = v0 + t * (v1 - v0);
                result.Normalize();
                return result;
            }

            // Clamp the dot product to the domain [-1, 1]
            dot = MathHelper.Clamp(dot, -1.0f, 1.0f);

            // Calculate the angle between the two vectors, theta.
            float theta = (float)System.Math.Acos(dot);

            // Interpolate between the two vectors using the angle theta
            float interp = theta * t;

            // Component of v1 perpendicular to v0, giving an orthonormal basis with v0 when both
            // inputs are unit length; e.g. v0=(1,0,0), v1=(0,1,0), t=0.5 gives theta=π/2 and
            // result (0.707,0.707,0).
            Vector3 v2 = v1 - v0 * dot;
            if (dot < -0.9995f)
            {
                // Nearly opposite inputs leave no usable perpendicular component, so any
                // direction perpendicular to v0 is taken instead.
                Vector3 a = Vector3.Cross(v0, Vector3.UnitX);
                Vector3 b = Vector3.Cross(v0, Vector3.UnitY);
                v2 = a.LengthSquared() > b.LengthSquared() ? a : b;
            }
            v2.Normalize();

            Vector3 InterpolatedVector = v0 * (float)System.Math.Cos(interp) + v2 * (float)System.Math.Sin(interp);

            return InterpolatedVector;
        }


        #endregion
    }
}
