// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.CylinderShape) over Jitter2 2.13.0's CylinderShape.

using System.Collections.Generic;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// A cylinder along Y, centred on the body's origin.
    /// </summary>
    public class CylinderShape : Shape
    {
        private readonly float height, radius;

        /// <summary>
        /// Creates a cylinder.
        /// </summary>
        /// <param name="height">The full height, along Y.</param>
        /// <param name="radius">The radius.</param>
        public CylinderShape(float height, float radius)
        {
            this.height = height;
            this.radius = radius;
        }

        internal override IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes()
        {
            yield return new Jitter2.Collision.Shapes.CylinderShape(height, radius);
        }
    }
}
