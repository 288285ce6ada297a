// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Rendering, .Shadows and their
// Deferred namespaces): the render, shadow map, post-processing and sprite managers with the
// settings the engine sets on them. The stand-in draws no 3D scene: rendering, shadows and post
// processing keep their settings and do nothing.
using System.Collections.Generic;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Rendering
{
    /// <summary>
    /// Renders the scene's objects.
    /// </summary>
    public class BaseRenderManager : IManager
    {
        private bool clearBackBufferEnabled = true;

        /// <summary>
        /// Whether the back buffer is cleared before the scene renders.
        /// </summary>
        public bool ClearBackBufferEnabled
        {
            get { return clearBackBufferEnabled; }
            set { clearBackBufferEnabled = value; }
        }

        /// <summary>
        /// Renders the frame opened on the scene interface.
        /// </summary>
        public void Render()
        {
        }

        public void Clear() { }
        public void Unload() { }
    }

    /// <summary>
    /// Something the post-process manager runs over the rendered frame.
    /// </summary>
    public interface IPostProcessor
    {
    }

    /// <summary>
    /// Runs its post processors over each frame rendered between Begin and EndFrameRendering.
    /// </summary>
    public class PostProcessManager : IManager
    {
        private List<IPostProcessor> postProcessors = new List<IPostProcessor>();

        public PostProcessManager(SceneInterface sceneInterface)
        {
        }

        public void AddPostProcessor(IPostProcessor postProcessor)
        {
            postProcessors.Add(postProcessor);
        }

        public void BeginFrameRendering(SceneState sceneState)
        {
        }

        public void EndFrameRendering()
        {
        }

        /// <summary>
        /// The post processors hold no scene data, so they stay.
        /// </summary>
        public void Clear() { }
        public void Unload() { postProcessors.Clear(); }
    }

    /// <summary>
    /// High dynamic range tone mapping and bloom.
    /// </summary>
    public class HighDynamicRangePostProcessor : IPostProcessor
    {
    }

    /// <summary>
    /// Draws the scene's sprite containers.
    /// </summary>
    public class SpriteManager : IManager
    {
        public SpriteManager(SceneInterface sceneInterface)
        {
        }

        public void Clear() { }
        public void Unload() { }
    }

    /// <summary>
    /// A batch of sprites submitted to the scene like an object.
    /// </summary>
    public class SpriteContainer
    {
    }
}

namespace SynapseGaming.LightingSystem.Rendering.Deferred
{
    /// <summary>
    /// The deferred render manager and its level-of-detail settings.
    /// </summary>
    public class DeferredRenderManager : BaseRenderManager
    {
        private bool depthFillOptimizationEnabled = true;
        private bool occlusionQueryEnabled = true;

        public bool DepthFillOptimizationEnabled
        {
            get { return depthFillOptimizationEnabled; }
            set { depthFillOptimizationEnabled = value; }
        }

        public bool OcclusionQueryEnabled
        {
            get { return occlusionQueryEnabled; }
            set { occlusionQueryEnabled = value; }
        }
    }
}

namespace SynapseGaming.LightingSystem.Shadows
{
    /// <summary>
    /// Renders the shadow maps of shadow-casting lights.
    /// </summary>
    public class BaseShadowMapManager : IManager
    {
        public void Clear() { }
        public void Unload() { }
    }
}

namespace SynapseGaming.LightingSystem.Shadows.Deferred
{
    /// <summary>
    /// The deferred shadow map manager: page size and the view-range fractions where shadow
    /// level of detail changes.
    /// </summary>
    public class DeferredShadowMapManager : SynapseGaming.LightingSystem.Shadows.BaseShadowMapManager
    {
        private float[] shadowLODRangeHints = new float[] { 0.15f, 0.4f, 1.0f };
        private int pageSize = 1024;

        public float[] ShadowLODRangeHints
        {
            get { return shadowLODRangeHints; }
        }

        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }
    }
}
