// Stand-in for DPSF (Dynamic Particle System Framework): the render states a particle system
// asks for.

using Microsoft.Xna.Framework.Graphics;

namespace DPSF
{
    /// <summary>
    /// The render states a particle system is drawn with.
    /// </summary>
    public class RenderProperties
    {
        /// <summary>
        /// Gets or sets the rasterizer state.
        /// </summary>
        public RasterizerState RasterizerState { get; set; }

        /// <summary>
        /// Gets or sets the blend state.
        /// </summary>
        public BlendState BlendState { get; set; }

        /// <summary>
        /// Creates render properties with default culling and alpha blending.
        /// </summary>
        public RenderProperties()
        {
            RasterizerState = RasterizerState.CullCounterClockwise;
            BlendState = BlendState.AlphaBlend;
        }
    }
}
