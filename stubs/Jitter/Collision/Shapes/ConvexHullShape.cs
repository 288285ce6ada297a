// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.ConvexHullShape) over Jitter2 2.13.0's
// PointCloudShape (the convex hull of a set of points).

using System.Collections.Generic;
using Jitter.DataStructures;
using Jitter.LinearMath;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// The convex hull of a set of points given in body space.
    /// </summary>
    public class ConvexHullShape : Shape
    {
        private readonly Jitter2.LinearMath.JVector[] vertices;

        /// <summary>
        /// Creates the hull of the points, which stay where they are in body space.
        /// </summary>
        /// <param name="vertices">The points.</param>
        /// <param name="flag">Taken in the callers' form; the hull is the same either way.</param>
        public ConvexHullShape(List<JVector> vertices, bool flag)
        {
            this.vertices = new Jitter2.LinearMath.JVector[vertices.Count];
            for (int i = 0; i < vertices.Count; ++i)
                this.vertices[i] = Jitter2Conversion.ToJitter2(vertices[i]);
        }

        internal override IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes()
        {
            yield return new Jitter2.Collision.Shapes.PointCloudShape(vertices);
        }
    }
}
