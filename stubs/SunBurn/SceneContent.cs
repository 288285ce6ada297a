// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Core and .Rendering): the scene
// environment and the light rig scene, loaded from content. The stand-in draws no 3D scene, so a
// light rig holds no lights and the environment only the view distance the code reads.
//
// Content layout (the object that follows the .xnb header and its reader list):
//   SceneEnvironment, reader "SynapseGaming.LightingSystem.Core.SceneEnvironmentReader, Stubs":
//     float VisibleDistance (little-endian single)
//   Scene, reader "SynapseGaming.LightingSystem.Rendering.SceneReader, Stubs":
//     nothing
// Both also load from XmlImporter content through MonoGame's reflective reader.
using System;
using Microsoft.Xna.Framework.Content;

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// Settings of the surroundings a scene renders in.
    /// </summary>
    public class SceneEnvironment : IDisposable
    {
        private float visibleDistance = 1000.0f;

        /// <summary>
        /// How far the camera sees: the far plane.
        /// </summary>
        public float VisibleDistance
        {
            get { return visibleDistance; }
            set { visibleDistance = value; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads a SceneEnvironment from content.
    /// </summary>
    public class SceneEnvironmentReader : ContentTypeReader<SceneEnvironment>
    {
        protected override SceneEnvironment Read(ContentReader input, SceneEnvironment existingInstance)
        {
            SceneEnvironment environment = existingInstance ?? new SceneEnvironment();
            environment.VisibleDistance = input.ReadSingle();
            return environment;
        }
    }
}

namespace SynapseGaming.LightingSystem.Rendering
{
    /// <summary>
    /// A light rig: the lights of a level, submitted to the scene as one.
    /// </summary>
    public class Scene : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads a light rig Scene from content.
    /// </summary>
    public class SceneReader : ContentTypeReader<Scene>
    {
        protected override Scene Read(ContentReader input, Scene existingInstance)
        {
            return existingInstance ?? new Scene();
        }
    }
}
