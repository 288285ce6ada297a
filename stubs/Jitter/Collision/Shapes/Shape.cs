// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.Shape) over Jitter2 2.13.0. A shape here
// is a description; each time its body enters a world it makes the Jitter2 shapes that collide.

using System.Collections.Generic;
using Jitter.DataStructures;
using Jitter.LinearMath;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// The base of every collision shape.
    /// </summary>
    public abstract class Shape
    {
        /// <summary>
        /// Creates new Jitter2 shapes, in body space, for a body entering a world.
        /// </summary>
        internal abstract IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes();

        /// <summary>
        /// Gets the mass (unit density) and the inertia about the body's origin.
        /// </summary>
        internal virtual void CalculateMassInertia(out JMatrix inertia, out float mass)
        {
            Jitter2.LinearMath.JSymmetricMatrix sum = Jitter2.LinearMath.JSymmetricMatrix.Zero;
            mass = 0.0f;
            foreach (Jitter2.Collision.Shapes.RigidBodyShape shape in CreateShapes())
            {
                Jitter2.LinearMath.JSymmetricMatrix shapeInertia;
                Jitter2.LinearMath.JVector centre;
                float shapeMass;
                shape.CalculateMassInertia(out shapeInertia, out centre, out shapeMass);
                sum.M11 += shapeInertia.M11; sum.M12 += shapeInertia.M12; sum.M13 += shapeInertia.M13;
                sum.M22 += shapeInertia.M22; sum.M23 += shapeInertia.M23; sum.M33 += shapeInertia.M33;
                mass += shapeMass;
            }
            inertia = Jitter2Conversion.FromSymmetric(sum);
        }
    }

    /// <summary>
    /// A triangle of a mesh or terrain as a Jitter2 shape, grown by a sphere of a given radius.
    /// It collides and is hit by rays from both sides.
    /// </summary>
    internal sealed class ExpandedTriangleShape : Jitter2.Collision.Shapes.RigidBodyShape
    {
        private readonly Jitter2.LinearMath.JVector a, b, c;
        private readonly float expansion;

        public ExpandedTriangleShape(JVector a, JVector b, JVector c, float expansion)
        {
            this.a = Jitter2Conversion.ToJitter2(a);
            this.b = Jitter2Conversion.ToJitter2(b);
            this.c = Jitter2Conversion.ToJitter2(c);
            this.expansion = expansion;
        }

        /// <summary>
        /// Whether three points make a triangle with an area, which is all this shape can take.
        /// </summary>
        public static bool HasArea(JVector a, JVector b, JVector c)
        {
            return JVector.Cross(b - a, c - a).LengthSquared() > 1e-12f;
        }

        public override void SupportMap(in Jitter2.LinearMath.JVector direction, out Jitter2.LinearMath.JVector result)
        {
            float da = Jitter2.LinearMath.JVector.Dot(a, direction);
            float db = Jitter2.LinearMath.JVector.Dot(b, direction);
            float dc = Jitter2.LinearMath.JVector.Dot(c, direction);
            result = da >= db ? (da >= dc ? a : c) : (db >= dc ? b : c);

            float length = direction.Length();
            if (expansion > 0.0f && length > 1e-12f)
            {
                result += direction * (expansion / length);
            }
        }

        public override void GetCenter(out Jitter2.LinearMath.JVector point)
        {
            point = (a + b + c) * (1.0f / 3.0f);
        }
    }
}
