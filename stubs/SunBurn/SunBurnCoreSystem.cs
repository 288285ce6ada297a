// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Core): the core system the engine
// creates before any SunBurn content loads. It registers the content reader that gives models
// loaded from content SunBurn material effects, and keeps the graphics device for render targets.
// The stand-in draws no 3D scene.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Effects.Deferred;

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// The lighting system's core. Must be created before any SunBurn content loads.
    /// </summary>
    public class SunBurnCoreSystem
    {
        #region Fields
        private static SunBurnCoreSystem instance;
        private IGraphicsDeviceService graphicsDeviceService;
        private bool detectOverSizedFrameBuffers;
        #endregion

        #region Properties
        /// <summary>
        /// The most recently created core system.
        /// </summary>
        public static SunBurnCoreSystem Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The device render targets are made on.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceService.GraphicsDevice; }
        }

        /// <summary>
        /// Asks the system to report frame buffers larger than needed.
        /// </summary>
        public bool DetectOverSizedFrameBuffers
        {
            get { return detectOverSizedFrameBuffers; }
            set { detectOverSizedFrameBuffers = value; }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Content written with MonoGame's BasicEffect reader comes out as DeferredObjectEffect, the
        /// material effect SunBurn gives every model it loads.
        /// </summary>
        static SunBurnCoreSystem()
        {
            DeferredObjectEffectReader.Register();
        }

        /// <summary>
        /// SunBurn loads its own shaders through the content manager; the stand-in has none to load.
        /// </summary>
        public SunBurnCoreSystem(IServiceProvider services, ContentManager content)
        {
            graphicsDeviceService = (IGraphicsDeviceService)services.GetService(typeof(IGraphicsDeviceService));
            instance = this;
        }

        /// <summary>
        /// Releases the system.
        /// </summary>
        public void Unload()
        {
            if (instance == this)
                instance = null;
        }
        #endregion
    }
}
