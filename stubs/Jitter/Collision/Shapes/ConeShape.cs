// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.ConeShape) over Jitter2 2.13.0's ConeShape.

using System.Collections.Generic;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// A cone along Y with its tip up. The body's origin is the cone's centre of mass, a quarter of
    /// the height above the base.
    /// </summary>
    public class ConeShape : Shape
    {
        private readonly float height, radius;

        /// <summary>
        /// Creates a cone.
        /// </summary>
        /// <param name="height">The height, along Y.</param>
        /// <param name="radius">The radius of the base.</param>
        public ConeShape(float height, float radius)
        {
            this.height = height;
            this.radius = radius;
        }

        internal override IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes()
        {
            yield return new Jitter2.Collision.Shapes.ConeShape(radius, height);
        }
    }
}
