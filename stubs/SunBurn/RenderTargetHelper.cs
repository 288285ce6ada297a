// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Core): a helper that renders the
// scene into its own render target, here the water reflection. The target is a real RenderTarget2D
// the code can hand on as a texture; the stand-in draws no 3D scene into it.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// Renders the scene into a render target with its own preferences and scene state.
    /// </summary>
    public class RenderTargetHelper
    {
        /// <summary>
        /// What the target holds.
        /// </summary>
        public enum TargetType
        {
            ReflectionCube,
        }

        #region Fields
        private RenderTarget2D renderTarget;
        private SystemPreferences preferences = new SystemPreferences();
        private SceneState sceneState = new SceneState();
        #endregion

        #region Properties
        /// <summary>
        /// The preferences the target's scene renders with.
        /// </summary>
        public SystemPreferences Preferences
        {
            get { return preferences; }
        }

        /// <summary>
        /// The scene state of the target's frame.
        /// </summary>
        public SceneState SceneState
        {
            get { return sceneState; }
        }
        #endregion

        /// <summary>
        /// Creates the render target on the core system's device.
        /// </summary>
        public RenderTargetHelper(TargetType targetType, int width, int height, bool mipMap,
            SurfaceFormat format, int preferredMultiSampleCount, RenderTargetUsage usage)
        {
            renderTarget = new RenderTarget2D(SunBurnCoreSystem.Instance.GraphicsDevice, width, height, mipMap,
                format, DepthFormat.Depth24, preferredMultiSampleCount, usage);
        }

        public void ApplyPreferences(SystemPreferences preferences)
        {
            this.preferences = preferences;
        }

        /// <summary>
        /// Opens the target's frame, seen from the main frame's camera mirrored in the plane.
        /// </summary>
        public void BeginFrameRendering(SceneState sceneState, Plane plane)
        {
        }

        public void EndFrameRendering()
        {
        }

        /// <summary>
        /// The rendered target.
        /// </summary>
        public Texture2D GetTexture()
        {
            return renderTarget;
        }

        public void Unload()
        {
            renderTarget.Dispose();
        }
    }
}
