// Stands in for Jitter Physics 1 (Jitter.Collision.Shapes.TerrainShape, in the form that takes a
// one-dimensional height array) over Jitter2 2.13.0, which has no height field: the grid is built
// into two triangles per cell, each grown by SphericalExpansion.

using System.Collections.Generic;
using Jitter.LinearMath;

namespace Jitter.Collision.Shapes
{
    /// <summary>
    /// A height field over the body's XZ plane, starting at the body's origin.
    /// </summary>
    public class TerrainShape : Shape
    {
        private readonly float[] heights;
        private readonly int xLength, zLength;
        private readonly float xScale, zScale;

        /// <summary>
        /// Gets or sets the radius by which the surface is grown outwards.
        /// </summary>
        public float SphericalExpansion { get; set; }

        /// <summary>
        /// Creates the shape from a copy of the heights.
        /// </summary>
        /// <param name="heights">The heights, row by row: the height of point (x, z) is heights[z * xLength + x].</param>
        /// <param name="xLength">The number of points along X.</param>
        /// <param name="zLength">The number of points along Z.</param>
        /// <param name="xScale">The distance between points along X.</param>
        /// <param name="zScale">The distance between points along Z.</param>
        public TerrainShape(float[] heights, int xLength, int zLength, float xScale, float zScale)
        {
            this.heights = (float[])heights.Clone();
            this.xLength = xLength;
            this.zLength = zLength;
            this.xScale = xScale;
            this.zScale = zScale;
        }

        /// <summary>
        /// Gets grid point (x, z) in body space.
        /// </summary>
        private JVector GetPoint(int x, int z)
        {
            return new JVector(x * xScale, heights[z * xLength + x], z * zScale);
        }

        internal override IEnumerable<Jitter2.Collision.Shapes.RigidBodyShape> CreateShapes()
        {
            for (int z = 0; z < zLength - 1; ++z)
            {
                for (int x = 0; x < xLength - 1; ++x)
                {
                    JVector p00 = GetPoint(x, z), p10 = GetPoint(x + 1, z);
                    JVector p01 = GetPoint(x, z + 1), p11 = GetPoint(x + 1, z + 1);
                    yield return new ExpandedTriangleShape(p00, p01, p10, SphericalExpansion);
                    yield return new ExpandedTriangleShape(p10, p01, p11, SphericalExpansion);
                }
            }
        }

        /// <summary>
        /// A terrain has no volume: it gets a mass of one and unit inertia.
        /// </summary>
        internal override void CalculateMassInertia(out JMatrix inertia, out float mass)
        {
            inertia = JMatrix.Identity;
            mass = 1.0f;
        }
    }
}
