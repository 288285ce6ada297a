// Stands in for Jitter Physics 1 (Jitter.Collision.Octree, TriangleVertexIndices) over Jitter2 2.13.0.
// The octree holds a triangle mesh for TriangleMeshShape; Jitter2's dynamic tree does the spatial
// search once the mesh's triangles are shapes of a body.

using System.Collections.Generic;
using Jitter.LinearMath;

namespace Jitter.Collision
{
    /// <summary>
    /// The indices of a triangle's three vertices.
    /// </summary>
    public struct TriangleVertexIndices
    {
        /// <summary>The first vertex.</summary>
        public int I0;
        /// <summary>The second vertex.</summary>
        public int I1;
        /// <summary>The third vertex.</summary>
        public int I2;
    }

    /// <summary>
    /// A triangle mesh: vertices and the triangles between them.
    /// </summary>
    public class Octree
    {
        /// <summary>The vertices, in the space of the body the mesh is given to.</summary>
        internal readonly JVector[] positions;
        /// <summary>The triangles.</summary>
        internal readonly TriangleVertexIndices[] triangles;

        /// <summary>
        /// Creates the mesh from copies of the two lists.
        /// </summary>
        /// <param name="positions">The vertices.</param>
        /// <param name="tris">The triangles, as indices into positions.</param>
        public Octree(List<JVector> positions, List<TriangleVertexIndices> tris)
        {
            this.positions = positions.ToArray();
            this.triangles = tris.ToArray();
        }
    }
}
