// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.SphereShape) over Jitter2 2.13.0's SphereShape.

using System.Collections.Generic;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// A sphere centred on the body's origin.
    /// </summary>
    public class SphereShape : Shape
    {
        private readonly float radius;

        /// <summary>
        /// Creates a sphere.
        /// </summary>
        /// <param name="radius">The radius.</param>
        public SphereShape(float radius)
        {
            this.radius = radius;
        }

        internal override IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes()
        {
            yield return new Jitter2.Collision.Shapes.SphereShape(radius);
        }
    }
}
