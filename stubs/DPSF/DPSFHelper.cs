// Stand-in for DPSF (Dynamic Particle System Framework): the helper functions the game's particle
// systems call.

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DPSF
{
    /// <summary>
    /// Helper functions for particle systems.
    /// </summary>
    public static class DPSFHelper
    {
        #region Constants

        /// <summary>
        /// Two times Pi: a full turn in radians.
        /// </summary>
        public const float TWO_PI = (float)(Math.PI * 2.0);

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new RasterizerState with the same settings as the given one, so a particle
        /// system can change its own copy.
        /// </summary>
        /// <param name="rasterizerState">The state to copy.</param>
        public static RasterizerState CloneRasterizerState(RasterizerState rasterizerState)
        {
            RasterizerState clone = new RasterizerState();
            clone.CullMode = rasterizerState.CullMode;
            clone.DepthBias = rasterizerState.DepthBias;
            clone.FillMode = rasterizerState.FillMode;
            clone.MultiSampleAntiAlias = rasterizerState.MultiSampleAntiAlias;
            clone.ScissorTestEnable = rasterizerState.ScissorTestEnable;
            clone.SlopeScaleDepthBias = rasterizerState.SlopeScaleDepthBias;
            return clone;
        }

        /// <summary>
        /// Returns the point on a sphere around the origin. Azimuth turns about the Y axis starting
        /// at +X; elevation lifts the point towards +Y, so an elevation of 0 gives a point on the
        /// horizontal (XZ) circle of the given radius.
        /// </summary>
        /// <param name="azimuth">The angle about the Y axis, in radians.</param>
        /// <param name="elevation">The angle above the XZ plane, in radians.</param>
        /// <param name="radius">The radius of the sphere.</param>
        public static Vector3 PointOnSphere(float azimuth, float elevation, float radius)
        {
            float horizontalRadius = radius * (float)Math.Cos(elevation);
            return new Vector3(horizontalRadius * (float)Math.Cos(azimuth),
                               radius * (float)Math.Sin(elevation),
                               horizontalRadius * (float)Math.Sin(azimuth));
        }

        #endregion
    }
}
