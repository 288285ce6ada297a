// Stand-in for HeightMapShared (the content type a terrain's height map was built into): a grid
// of heights arriving as a model's Tag or in a prop's collision list. Only the fields the engine's
// CollisionManager reads; public fields so MonoGame's reflective reader can fill it from content.

namespace HeightMapShared
{
    /// <summary>
    /// A regular grid of heights over the XZ plane.
    /// </summary>
    public class HeightMap
    {
        /// <summary>
        /// The heights, row by row: the height at (x, z) is heights[z * xLength + x].
        /// </summary>
        public float[] heights;

        /// <summary>
        /// The number of grid points along X.
        /// </summary>
        public int xLength;

        /// <summary>
        /// The number of grid points along Z.
        /// </summary>
        public int zLength;

        /// <summary>
        /// The X position of the first grid point.
        /// </summary>
        public float xOffset;

        /// <summary>
        /// The Z position of the first grid point.
        /// </summary>
        public float zOffset;

        /// <summary>
        /// The distance between grid points along X.
        /// </summary>
        public float xScale;

        /// <summary>
        /// The distance between grid points along Z.
        /// </summary>
        public float zScale;

        /// <summary>
        /// The lowest of the heights.
        /// </summary>
        public float lowestHeight;
    }
}
