// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.CompoundShape) over Jitter2 2.13.0: the
// parts become Jitter2 TransformedShapes on one body, placed about the body's origin.

using System.Collections.Generic;
using Jitter.DataStructures;
using Jitter.LinearMath;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// A shape made of other shapes, each placed in body space.
    /// </summary>
    public class CompoundShape : Shape
    {
        /// <summary>
        /// A part of a compound: a shape with its orientation and position in body space.
        /// </summary>
        public class TransformedShape
        {
            internal readonly Shape shape;
            internal readonly JMatrix orientation;
            internal readonly JVector position;

            /// <summary>
            /// Creates a part.
            /// </summary>
            /// <param name="shape">The shape.</param>
            /// <param name="orientation">Its orientation in body space.</param>
            /// <param name="position">Its offset from the body's origin.</param>
            public TransformedShape(Shape shape, JMatrix orientation, JVector position)
            {
                this.shape = shape;
                this.orientation = orientation;
                this.position = position;
            }
        }

        private readonly TransformedShape[] shapes;

        /// <summary>
        /// Creates the compound.
        /// </summary>
        /// <param name="shapes">The parts.</param>
        public CompoundShape(TransformedShape[] shapes)
        {
            this.shapes = (TransformedShape[])shapes.Clone();
        }

        internal override IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes()
        {
            foreach (TransformedShape part in shapes)
            {
                Jitter2.LinearMath.JVector translation = Jitter2Conversion.ToJitter2(part.position);
                Jitter2.LinearMath.JMatrix transform = Jitter2Conversion.ToJitter2(part.orientation);
                foreach (Jitter2.Collision.Shapes.RigidBodyShape shape in part.shape.CreateShapes())
                    yield return new Jitter2.Collision.Shapes.TransformedShape(shape, translation, transform);
            }
        }
    }
}
