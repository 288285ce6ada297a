// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.TriangleMeshShape) over Jitter2 2.13.0:
// every triangle of the octree's mesh becomes a (two-sided) triangle shape of the body.

using System.Collections.Generic;
using Jitter.LinearMath;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// A triangle mesh, for static bodies such as terrain and props.
    /// </summary>
    public class TriangleMeshShape : Shape
    {
        private readonly Octree octree;

        /// <summary>
        /// Creates the shape of a mesh.
        /// </summary>
        /// <param name="octree">The mesh.</param>
        public TriangleMeshShape(Octree octree)
        {
            this.octree = octree;
        }

        internal override IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes()
        {
            JVector[] positions = octree.positions;
            foreach (TriangleVertexIndices triangle in octree.triangles)
            {
                JVector a = positions[triangle.I0], b = positions[triangle.I1], c = positions[triangle.I2];
                if (ExpandedTriangleShape.HasArea(a, b, c))
                    yield return new ExpandedTriangleShape(a, b, c, 0.0f);
            }
        }

        /// <summary>
        /// A mesh has no volume: it gets a mass of one and unit inertia.
        /// </summary>
        internal override void CalculateMassInertia(out JMatrix inertia, out float mass)
        {
            inertia = JMatrix.Identity;
            mass = 1.0f;
        }
    }
}
