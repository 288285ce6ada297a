using System;
using System.Collections.Generic;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Rendering.Deferred;
using SynapseGaming.LightingSystem.Shadows;
using SynapseGaming.LightingSystem.Shadows.Deferred;
// XNA
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
// DPSF
using DPSF;
using DPSF.ParticleSystems;

namespace Fentato.Engine
{
    /// <summary>
    /// Process-wide singleton. One of the Initialize overloads must run before any draw, submit or
    /// clear call, since every field starts out null.
    /// </summary>
    public class RenderManager
    {
        // Singleton instance
        private static readonly RenderManager instance = new RenderManager();

        // Private constructor
        RenderManager() { }

        // Instance property
        public static RenderManager Instance
        {
            get
            {
                return instance;
            }
        }

         ///<summary>
         ///Handles the graphics and how components are represented graphically.
         ///</summary>
         private GraphicsDeviceManager graphics;
          /// <summary>
          /// Optional hook, called after the lit scene renders but inside post-processing, so
          /// custom geometry gets the same post effects.
          /// </summary>
          public DrawNonSunBurnObjects NonSunburnObjectDraw;
          /// <summary>
          /// Optional hook for 2D drawing. It runs before the SunBurn render in Draw2DScene, so
          /// SunBurn sprites draw over it.
          /// </summary>
          public Draw2DNonSunBurnObjects NonSunburnObject2DDraw;

          /// <summary>
          /// Must be created before any SunBurn content loads or any rendering data is defined.
          /// </summary>
          private SunBurnCoreSystem lightingSystemManager;
          private SystemPreferences preferences;
          private SystemPreferences splitScreenPreferences;
          private PostProcessManager postProcessManager;
          private FrameBuffers deferredBuffers;
          private FrameBuffers splitDeferredBuffers;
          private FrameBuffers reflectionBuffers;
          private SpriteManager spriteManager;
          private SceneInterface sceneInterface;
          private SceneState sceneState;
          // Environment data (default)
          private SceneEnvironment environment;

          private SpriteBatch particlesSpriteBatch;
          public ParticleSystemManager ParticleSystemManager;
          private BaseCamera camera;

        public GraphicsDeviceManager Graphics
        {
            get
            {
                return graphics;
            }
        }

        public SpriteManager SpriteManager
        {
            get
            {
                return spriteManager;
            }
        }

        public SpriteBatch ParticlesSpriteBatch
        {
            get
            {
                return particlesSpriteBatch;
            }
        }

        public BaseCamera Camera
        {
            get
            {
                return camera;
            }
            set
            {
                camera = value;
            }
        }

         /// <summary>
         /// Initializes the lighting system, the scene interface, frame buffers and post processing.
         /// </summary>
         public void Initialize(Game game, IServiceProvider services, GraphicsDeviceManager graphics, DetailPreference renderQuality, bool usingAvatars)
          {
              this.graphics = graphics;

              
              // Initialize the lighting system.  This needs to happen before any use of the
              // lighting system's content manager or the defining of any lighting system rendering data.
              lightingSystemManager = new SunBurnCoreSystem(services, game.Content);
              // Asks SunBurn to detect frame buffers larger than needed.
              lightingSystemManager.DetectOverSizedFrameBuffers = true;

              // ****************************************
              // Scene Data Initialization and Management
              // ****************************************

              // For game code, use the scene interface to reference scene-specific
              // data.  The scene interface will be the central location for
              // all scene data in a level, and also create scene managers.
              sceneInterface = new SceneInterface();

              // Initialize the Scene Interface.  This will create all the
              // standard managers using the default settings.  Use the parameters to disable
              // all shadow rendering and deferred rendering.
              sceneInterface.CreateDefaultManagers(true, false);

              // Remove references to items with a SceneState since that data can change per frame
              sceneState = new SceneState();

              // This will always create buffers at the size used for scene rendering, but more
              // complex games may need to explore rendering at smaller or larger sizes for
              // performance reasons and as a result this sceneState is not hooked up to
              // to the sceneInterface.  XNA's rendertargetbinding is also a valid API
              // path for handling different buffer sizes, although users are advised
              // to consult performance notes on their target platform(s) before doing so.

              // Compute the rendering resolution based on the requested image quality.
              int renderWidth = graphics.PreferredBackBufferWidth;
              int renderHeight = graphics.PreferredBackBufferHeight;
              // Any quality below High renders at 80% size. For example, 1280x720 becomes
              // 1024x576.
              if (renderQuality != DetailPreference.High)
              {
                  renderWidth = (int)(renderWidth * 0.8f);
                  renderHeight = (int)(renderHeight * 0.8f);
              }

              // Create frame buffers used for deferred (and compatible) rendering mode.
              // These buffers can be used in multiple calls to BeginFrameRendering()
              // and should only be recreated when the rendering detail or screen size changes.
              deferredBuffers =
                  new FrameBuffers(renderWidth, renderHeight,
                      DetailPreference.Low,
                      DetailPreference.Low);

              // Half width frame buffers used for split screen rendering.
              splitDeferredBuffers =
                  new FrameBuffers(renderWidth / 2, renderHeight,
                      DetailPreference.Low,
                      DetailPreference.Low);

              // Mark BOTH frame buffer objects to be assigned to the scene interface.
              // this ensures that they are tracked by the lighting system,
              // cleaned up when no longer referenced AND handles device reset
              // events.  Users are advised to not dispose FrameBuffer objects
              // manually since they are resource managed.
              sceneInterface.ResourceManager.AssignOwnership(deferredBuffers);
              // Ownership passes to the resource manager, so these buffers are disposed by it and
              // not here.
              sceneInterface.ResourceManager.AssignOwnership(splitDeferredBuffers);

              // Enable various detail-related settings on the various managers.
              if (sceneInterface.RenderManager is DeferredRenderManager)
              {
                  // disable depth fill pass on render managers which
                  // support it and use level-of-detail techniques.
                  (sceneInterface.RenderManager as DeferredRenderManager).DepthFillOptimizationEnabled =
                      false;

                  // disable occlusion query support on render managers which
                  // support it and use occlusion techniques.
                  (sceneInterface.RenderManager as DeferredRenderManager).OcclusionQueryEnabled = false;
              }

              // LOD hints are fractions of the view range and must stay ascending. Here the near
              // band ends at 15%, the middle band at 32%, and the far band covers the rest.
              if (sceneInterface.ShadowMapManager is DeferredShadowMapManager)
              {
                  DeferredShadowMapManager shadowManager =
                      sceneInterface.ShadowMapManager as DeferredShadowMapManager;

                  // adjust LOD hints
                  shadowManager.ShadowLODRangeHints[0] = 0.15f;
                  shadowManager.ShadowLODRangeHints[1] = 0.32f;
                  shadowManager.ShadowLODRangeHints[2] = 1f;
                  // InitForFullScreen restores this value after split screen halves it.
                  shadowManager.PageSize = 1024;
              }

              // ******************************************
              // Post Processing and Effect Initialization
              // ******************************************

              // Create a PostProcessManager and add to sceneInterface.
              postProcessManager = new PostProcessManager(sceneInterface);
              // The resource manager owns the post-process manager's lifetime.
              sceneInterface.ResourceManager.AssignOwnership(postProcessManager);


              // Clear the backbuffer and then let the post processing system do it's job
              if (sceneInterface.RenderManager is BaseRenderManager)
              {
                  (sceneInterface.RenderManager as BaseRenderManager).ClearBackBufferEnabled = false;
              }

              // Reuses the game's shared SpriteBatch service. It must be registered before
              // Initialize, or particle drawing fails on null.
              particlesSpriteBatch = (SpriteBatch) game.Services.GetService(typeof (SpriteBatch));

              ParticleSystemManager = new ParticleSystemManager();

         }

        /// <summary>
        /// Extended setup with reflections and optional HDR. The usingAvatars argument is passed as
        /// true here.
        /// </summary>
        public void Initialize(Game game, IServiceProvider services, GraphicsDeviceManager graphics, DetailPreference renderQuality, bool useHDR, int reflectionTargetSize)
        {
            Initialize(game, services, graphics, renderQuality, true);
            // Create frame buffers used for reflection rendering.
            reflectionBuffers =
                new FrameBuffers(reflectionTargetSize, reflectionTargetSize, DetailPreference.Low, DetailPreference.Low);
            // reflectionBuffers exists only through this overload. DrawReflectionScene depends on
            // it.
            sceneInterface.ResourceManager.AssignOwnership(reflectionBuffers);

            // this needs to be one of the first post processors assigned to the postProcessManager
            // since the post processing system processes list entries in REVERSE order.

            if (useHDR)
                postProcessManager.AddPostProcessor(new HighDynamicRangePostProcessor());
        }


        /// <summary>
        /// Initializes the Rendering Manager for use in 2D games.
        /// Creates a SPriteManager for 2D content. Without it, you cannot use
        /// 2D resources at all. Also calls the Initialize method with default parameters.
        /// </summary>
        public void Initialize2D(Game game, IServiceProvider services, GraphicsDeviceManager graphics, DetailPreference renderQuality, bool usingAvatars)
        {
            // Base setup runs first because the sprite manager needs the scene interface.
            Initialize(game, services, graphics, renderQuality, usingAvatars);

            // setup the sprite manager to use the helper.  Necessary to render
            // sprites and compatible with the light mapping system (auto sort).
            spriteManager = new SpriteManager(sceneInterface);
            sceneInterface.AddManager(spriteManager);
        }

         /// <summary>
        /// Unloads all content. Call when the game is quit or
        /// if the renders are no longer needed.
        /// </summary>
        public void Unload()
        {
            // After Unload the singleton is left unusable until Initialize runs again.
            lightingSystemManager.Unload();
            sceneInterface.Unload();

         }


         /// <summary>
         /// Applies the settings needed for split screen rendering.
         /// </summary>
         public void InitForSplitScreen()
         {
             // Halves the shadow page size so both split views fit within the budget used for full
             // screen.
             if (sceneInterface.ShadowMapManager is DeferredShadowMapManager)
             {
                 DeferredShadowMapManager shadowManager =
                     sceneInterface.ShadowMapManager as DeferredShadowMapManager;

                 // Smaller shadow pages for splitscreen
                 shadowManager.PageSize = 1024 / 2;
             }

             // apply the current preferences
             if (splitScreenPreferences != null)
                 sceneInterface.ApplyPreferences(splitScreenPreferences);
         }

         /// <summary>
         /// Applies the settings needed for full screen rendering.
         /// </summary>
         public void InitForFullScreen()
         {
             if (sceneInterface.ShadowMapManager is DeferredShadowMapManager)
             {
                 DeferredShadowMapManager shadowManager =
                     sceneInterface.ShadowMapManager as DeferredShadowMapManager;

                 shadowManager.PageSize = 1024;
             }

             // apply the current preferences
             sceneInterface.ApplyPreferences(preferences);
         }

        /// <summary>
         /// Updates the Render Manager. Call once per Update.
         /// </summary>
         public void Update(GameTime gameTime)
         {
             sceneInterface.Update(gameTime);
         }

        public void BeginEditorRendering()
        {
        }

        public void EndEditorRendering()
        {
        }

         /// <summary>
         /// The post-process manager owns the frame from here. The scene and particles drawn before
         /// EndPostProcessing all receive post effects.
         /// </summary>
         public void BeginPostProcessing()
         {
             postProcessManager.BeginFrameRendering(sceneState);
         }

         public void EndPostProcessing()
         {
             postProcessManager.EndFrameRendering();
         }

         /// <summary>
         /// The begin and end pairs are strictly nested: sceneState, then post-process, then
         /// sceneInterface, and they close in reverse order. Changing that order breaks the frame.
         /// </summary>
         public void DrawScene(GameTime gameTime, BaseCamera camera, Effect visibleParticleEffect)
         {
             sceneState.BeginFrameRendering(camera.View, camera.Projection, gameTime, environment, deferredBuffers, true);
             BeginEditorRendering();
             BeginPostProcessing();
             // Clears depth only, because post-processing and the renderer own the color. Stale
             // depth would otherwise hide geometry.
             graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0); // necessary for dirty backbuffers
             sceneInterface.BeginFrameRendering(sceneState);
             sceneInterface.RenderManager.Render();
             if (NonSunburnObjectDraw != null)
                 NonSunburnObjectDraw(camera.View, camera.Projection);

             // ParticleSystemsManager Rendering
             // Must set the ViewProjections (camera matrices) for the ParticleSystemsManager
             // World = Identity since it will be taken care of by the ParticleSystemManager
             ParticleSystemManager.SetWorldViewProjectionMatricesForAllParticleSystems(Matrix.Identity,
                                                                                       camera.View,
                                                                                       camera.Projection);

             // Must also set the camera position from the camera so that it can determine distance 
             // from particle systems for things like managed or un-managed particles and other distance calculations.
             ParticleSystemManager.SetCameraPositionForAllParticleSystems(camera.Position);

             // A null effect uses plain DPSF drawing. Otherwise, visible systems are drawn
             // additively with depth read but no depth write, so particles are hidden behind solid
             // geometry without hiding each other.
             if (visibleParticleEffect == null)
             {
                 particlesSpriteBatch.Begin();
                 ParticleSystemManager.DrawAllParticleSystems();
                 particlesSpriteBatch.End();
             }
             else
             {
                 particlesSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.DepthRead,
                                    RasterizerState.CullNone, visibleParticleEffect);
                 foreach (IDPSFParticleSystem particleSystem in ParticleSystemManager.ParticleSystems)
                 {
                     if (particleSystem.Visible)
                         particleSystem.Draw();
                 }
                 particlesSpriteBatch.End();
             }

             sceneInterface.EndFrameRendering();
             EndPostProcessing();
             EndEditorRendering();
             sceneState.EndFrameRendering();
         }

         /// <summary>
         /// Same as DrawScene, but uses the half-width buffers. InitForSplitScreen should be
         /// applied first.
         /// </summary>
         public void DrawSplitScene(GameTime gameTime, BaseCamera camera, Effect visibleParticleEffect)
         {
             sceneState.BeginFrameRendering(camera.View, camera.Projection, gameTime, environment, splitDeferredBuffers, true);
             BeginEditorRendering();
             BeginPostProcessing();
             graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0); // necessary for dirty backbuffers
             sceneInterface.BeginFrameRendering(sceneState);
             sceneInterface.RenderManager.Render();
             if (NonSunburnObjectDraw != null)
                 NonSunburnObjectDraw(camera.View, camera.Projection);

             // ParticleSystemsManager Rendering
             // Must set the ViewProjections (camera matrices) for the ParticleSystemsManager
             // World = Identity since it will be taken care of by the ParticleSystemManager
             ParticleSystemManager.SetWorldViewProjectionMatricesForAllParticleSystems(Matrix.Identity,
                                                                                       camera.View,
                                                                                       camera.Projection);

             // Must also set the camera position from the camera so that it can determine distance 
             // from particle systems for things like managed or un-managed particles and other distance calculations.
             ParticleSystemManager.SetCameraPositionForAllParticleSystems(camera.Position);

             if (visibleParticleEffect == null)
             {
                 particlesSpriteBatch.Begin();
                 ParticleSystemManager.DrawAllParticleSystems();
                 particlesSpriteBatch.End();
             }
             else
             {
                 particlesSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.DepthRead,
                                 RasterizerState.CullNone, visibleParticleEffect);
                 foreach (IDPSFParticleSystem particleSystem in ParticleSystemManager.ParticleSystems)
                 {
                     if (particleSystem.Visible)
                         particleSystem.Draw();
                 }
                 particlesSpriteBatch.End();
             }

             sceneInterface.EndFrameRendering();
             EndPostProcessing();
             EndEditorRendering();
             sceneState.EndFrameRendering();
         }

         /// <summary>
         /// Draws without post-processing into a reflection target using the water plane. Requires
         /// the reflection overload of Initialize.
         /// </summary>
         public void DrawReflectionScene(GameTime gameTime, BaseCamera camera, RenderTargetHelper renderTarget, Plane waterPlane)
         {
             sceneState.BeginFrameRendering(camera.View, camera.Projection, gameTime, environment, reflectionBuffers, false);
             renderTarget.BeginFrameRendering(sceneState, waterPlane);

             graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0); // necessary for dirty backbuffers
            
             // Reflection preferences are swapped in only for this pass. The stored full-screen
             // preferences are restored afterwards, even during split screen.
             sceneInterface.ApplyPreferences(renderTarget.Preferences);
             sceneInterface.BeginFrameRendering(renderTarget.SceneState);
             sceneInterface.RenderManager.Render();
             sceneInterface.EndFrameRendering();
             renderTarget.EndFrameRendering();
             sceneInterface.ApplyPreferences(preferences);
             sceneState.EndFrameRendering();
         }

        /// <summary>
        /// Renders the scene in 2D.
        /// </summary>
        public void Draw2DScene(GameTime gameTime, Camera2D camera)
        {
            // Remap position to 3D camera matrix style representation
            // by negating the position.
            sceneState.BeginFrameRendering(-camera.Position, camera.ViewWidth, camera.AspectRatio, gameTime, environment, deferredBuffers, true);
            // No post-processing pass in 2D.
            BeginEditorRendering();
            sceneInterface.BeginFrameRendering(sceneState);

            // Perform non-sunburn drawing
            if (NonSunburnObject2DDraw != null)
                NonSunburnObject2DDraw(gameTime, camera);

            sceneInterface.RenderManager.Render();
            sceneInterface.EndFrameRendering();
            EndEditorRendering();
            sceneState.EndFrameRendering();
        }

        /// <summary>
        /// Stores and applies the preferences. A null full screen preference
        /// keeps the previously stored one.
        /// </summary>
        public void ApplyPreferences(SystemPreferences preferences, SystemPreferences splitScreenPreferences)
        {
            // store the preferences - will be used for came level switches
            if (preferences != null)
                this.preferences = preferences;

            // Stored even when null, which disables the split-screen preference swap.
            this.splitScreenPreferences = splitScreenPreferences;
            sceneInterface.ApplyPreferences(this.preferences);
        }

        /// <summary>
        /// Submits the environment. Do not attempt to add multiple environments to
        /// the Render Manager.
        /// </summary>
        public void Submit(SceneEnvironment environment)
        {
            // replace the old environment with the new one
            this.environment = environment;
        }

        /// <summary>
        /// Disposes the current environment whatever argument is given. The DrawScene methods then
        /// receive a null environment until another is submitted.
        /// </summary>
        public void Remove(SceneEnvironment environment)
        {
            this.environment.Dispose();
            this.environment = null;
        }

        public void Submit(SceneObject sceneObject)
        {
            sceneInterface.ObjectManager.Submit(sceneObject);
        }

        public void Remove(SceneObject sceneObject)
        {
            sceneInterface.ObjectManager.Remove(sceneObject);
        }

        public void Submit(SynapseGaming.LightingSystem.Rendering.Avatar avatar)
        {
            sceneInterface.AvatarManager.Submit(avatar);
        }

        public void Remove(SynapseGaming.LightingSystem.Rendering.Avatar avatar)
        {
            sceneInterface.AvatarManager.Remove(avatar);
        }

        public void GetAvatars(List<SynapseGaming.LightingSystem.Rendering.Avatar> avatars)
        {
            // Fills the caller's list, so the caller supplies and owns it.
            sceneInterface.AvatarManager.FindFast(avatars);
        }

        public void Submit(SynapseGaming.LightingSystem.Rendering.Scene light)
        {
            sceneInterface.LightManager.Submit(light);
        }

        public void Remove(SynapseGaming.LightingSystem.Rendering.Scene light)
        {
            sceneInterface.LightManager.Remove(light);
        }

        public void RemoveAllParticles()
        {
            // Removes live particles but keeps every system registered.
            for (int i = 0; i < ParticleSystemManager.ParticleSystems.Count; i++)
            {
                IDPSFParticleSystem particleSystem = ParticleSystemManager.ParticleSystems[i];
                particleSystem.RemoveAllParticles();
            }
        }

        public void Submit(SpriteContainer sprites)
        {
            sceneInterface.ObjectManager.Submit(sprites);
        }

        public void Remove(SpriteContainer sprites)
        {
            sceneInterface.ObjectManager.Remove(sprites);
        }

        /// <summary>
        /// Clears the scene interface of any scene data.
        /// </summary>
        public void Clear()
        {
            // Cleanup scene interface data to remove all references
            sceneInterface.RenderManager.Clear();
            sceneInterface.PostProcessManager.Clear();
            sceneInterface.LightMapManager.Clear();
            sceneInterface.LightManager.Clear();
            sceneInterface.AvatarManager.Clear();
            sceneInterface.ObjectManager.Clear();
            // Sub-managers are cleared before the interface itself, then the optimization data, so
            // no stale scene references remain.
            sceneInterface.Clear();

            // Also clear the optimization system
            OptimizationSystem.Clear();
        }
    }
}
