// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Core): the per-frame view state,
// the frame buffers a frame renders into, and the optimisation caches. The stand-in draws no 3D
// scene, so a frame only opens and closes.
using Microsoft.Xna.Framework;

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// The camera and environment of the frame being rendered.
    /// </summary>
    public class SceneState
    {
        /// <summary>
        /// Opens a 3D frame seen through the given view and projection.
        /// </summary>
        public void BeginFrameRendering(Matrix view, Matrix projection, GameTime gameTime,
            SceneEnvironment environment, FrameBuffers frameBuffers, bool renderingToScreen)
        {
        }

        /// <summary>
        /// Opens a 2D frame centred on the given position.
        /// </summary>
        public void BeginFrameRendering(Vector2 viewPosition, float viewWidth, float aspectRatio, GameTime gameTime,
            SceneEnvironment environment, FrameBuffers frameBuffers, bool renderingToScreen)
        {
        }

        public void EndFrameRendering()
        {
        }
    }

    /// <summary>
    /// The buffers deferred rendering draws into, at a fixed size and detail.
    /// </summary>
    public class FrameBuffers
    {
        public FrameBuffers(int width, int height, DetailPreference precisionMode, DetailPreference dataMode)
        {
        }
    }

    /// <summary>
    /// The renderer's scene optimisation caches. The stand-in keeps none.
    /// </summary>
    public static class OptimizationSystem
    {
        /// <summary>
        /// Drops the cached optimisation data.
        /// </summary>
        public static void Clear()
        {
        }
    }
}
