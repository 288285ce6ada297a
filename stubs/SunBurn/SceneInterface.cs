// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Core): the scene interface, the
// central place for a level's scene data, and the managers it holds. The managers really keep
// what is submitted to them (objects, avatars, light rigs, owned resources), so the code can find
// and remove it again; the stand-in draws no 3D scene.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Rendering.Deferred;
using SynapseGaming.LightingSystem.Shadows;
using SynapseGaming.LightingSystem.Shadows.Deferred;

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// A manager the scene interface clears and unloads along with its own.
    /// </summary>
    public interface IManager
    {
        void Clear();
        void Unload();
    }

    /// <summary>
    /// Holds the scene data of a level and the managers that work on it.
    /// </summary>
    public class SceneInterface
    {
        #region Fields
        private List<IManager> managers = new List<IManager>();
        private ResourceManager resourceManager = new ResourceManager();
        private ObjectManager objectManager;
        private AvatarManager avatarManager;
        private LightManager lightManager;
        private LightMapManager lightMapManager;
        private PostProcessManager postProcessManager;
        private BaseRenderManager renderManager;
        private BaseShadowMapManager shadowMapManager;
        #endregion

        #region Properties
        public ResourceManager ResourceManager { get { return resourceManager; } }
        public ObjectManager ObjectManager { get { return objectManager; } }
        public AvatarManager AvatarManager { get { return avatarManager; } }
        public LightManager LightManager { get { return lightManager; } }
        public LightMapManager LightMapManager { get { return lightMapManager; } }
        public PostProcessManager PostProcessManager { get { return postProcessManager; } }
        public BaseRenderManager RenderManager { get { return renderManager; } }
        public BaseShadowMapManager ShadowMapManager { get { return shadowMapManager; } }
        #endregion

        #region Initialization
        /// <summary>
        /// Creates the standard managers. Deferred rendering brings the deferred render and shadow
        /// managers; the stand-in has no editor, so that choice changes nothing.
        /// </summary>
        public void CreateDefaultManagers(bool useDeferredRendering, bool useEditor)
        {
            objectManager = new ObjectManager();
            avatarManager = new AvatarManager();
            lightManager = new LightManager();
            lightMapManager = new LightMapManager();
            postProcessManager = new PostProcessManager(this);
            if (useDeferredRendering)
            {
                renderManager = new DeferredRenderManager();
                shadowMapManager = new DeferredShadowMapManager();
            }
            else
            {
                renderManager = new BaseRenderManager();
                shadowMapManager = new BaseShadowMapManager();
            }

            AddManager(objectManager);
            AddManager(avatarManager);
            AddManager(lightManager);
            AddManager(lightMapManager);
            AddManager(postProcessManager);
            AddManager(renderManager);
            AddManager(shadowMapManager);
        }

        /// <summary>
        /// Adds a manager that is cleared and unloaded with the scene.
        /// </summary>
        public void AddManager(IManager manager)
        {
            if (!managers.Contains(manager))
                managers.Add(manager);
        }

        /// <summary>
        /// Sets the detail the scene renders with. The stand-in renders no 3D scene, so the
        /// preferences change nothing.
        /// </summary>
        public void ApplyPreferences(SystemPreferences preferences)
        {
        }
        #endregion

        #region Update and Draw
        public void Update(GameTime gameTime)
        {
        }

        public void BeginFrameRendering(SceneState sceneState)
        {
        }

        public void EndFrameRendering()
        {
        }
        #endregion

        #region Clean up
        /// <summary>
        /// Removes all scene data from every manager.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < managers.Count; i++)
                managers[i].Clear();
        }

        /// <summary>
        /// Clears and unloads every manager and disposes the owned resources.
        /// </summary>
        public void Unload()
        {
            for (int i = 0; i < managers.Count; i++)
                managers[i].Unload();
            managers.Clear();
            resourceManager.Unload();
        }
        #endregion
    }

    /// <summary>
    /// Owns resources handed to it and disposes them when the scene unloads.
    /// </summary>
    public class ResourceManager
    {
        private List<object> resources = new List<object>();

        public void AssignOwnership(object resource)
        {
            if (!resources.Contains(resource))
                resources.Add(resource);
        }

        public void Unload()
        {
            foreach (object resource in resources)
            {
                IDisposable disposable = resource as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            resources.Clear();
        }
    }

    /// <summary>
    /// The scene objects and sprite containers submitted to the scene.
    /// </summary>
    public class ObjectManager : IManager
    {
        private List<object> objects = new List<object>();

        public void Submit(SceneObject sceneObject) { Add(sceneObject); }
        public void Remove(SceneObject sceneObject) { objects.Remove(sceneObject); }
        public void Submit(SpriteContainer sprites) { Add(sprites); }
        public void Remove(SpriteContainer sprites) { objects.Remove(sprites); }

        private void Add(object item)
        {
            if (!objects.Contains(item))
                objects.Add(item);
        }

        public void Clear() { objects.Clear(); }
        public void Unload() { Clear(); }
    }

    /// <summary>
    /// The avatars submitted to the scene.
    /// </summary>
    public class AvatarManager : IManager
    {
        private List<Avatar> avatars = new List<Avatar>();

        public void Submit(Avatar avatar)
        {
            if (!avatars.Contains(avatar))
                avatars.Add(avatar);
        }

        public void Remove(Avatar avatar) { avatars.Remove(avatar); }

        /// <summary>
        /// Adds every submitted avatar to the caller's list.
        /// </summary>
        public void FindFast(List<Avatar> found)
        {
            found.AddRange(avatars);
        }

        public void Clear() { avatars.Clear(); }
        public void Unload() { Clear(); }
    }

    /// <summary>
    /// The light rigs submitted to the scene.
    /// </summary>
    public class LightManager : IManager
    {
        private List<Scene> lightRigs = new List<Scene>();

        public void Submit(Scene lightRig)
        {
            if (!lightRigs.Contains(lightRig))
                lightRigs.Add(lightRig);
        }

        public void Remove(Scene lightRig) { lightRigs.Remove(lightRig); }
        public void Clear() { lightRigs.Clear(); }
        public void Unload() { Clear(); }
    }

    /// <summary>
    /// Light maps baked for the scene. The stand-in bakes none.
    /// </summary>
    public class LightMapManager : IManager
    {
        public void Clear() { }
        public void Unload() { }
    }
}
