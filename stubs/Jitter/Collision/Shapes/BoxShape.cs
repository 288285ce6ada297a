// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.BoxShape) over Jitter2 2.13.0's BoxShape.

using System.Collections.Generic;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// A box centred on the body's origin.
    /// </summary>
    public class BoxShape : Shape
    {
        private readonly float length, height, width;

        /// <summary>
        /// Creates a box from its full extents.
        /// </summary>
        /// <param name="length">The extent along X.</param>
        /// <param name="height">The extent along Y.</param>
        /// <param name="width">The extent along Z.</param>
        public BoxShape(float length, float height, float width)
        {
            this.length = length;
            this.height = height;
            this.width = width;
        }

        internal override IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes()
        {
            yield return new Jitter2.Collision.Shapes.BoxShape(length, height, width);
        }
    }
}
