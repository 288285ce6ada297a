// Stand-in for DPSF (Dynamic Particle System Framework): the manager the engine's RenderManager
// keeps, through which every registered particle system gets its camera and is drawn.

using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DPSF
{
    /// <summary>
    /// Holds the registered particle systems and passes camera settings and draw calls to them.
    /// </summary>
    public class ParticleSystemManager
    {
        #region Fields

        private List<IDPSFParticleSystem> particleSystems = new List<IDPSFParticleSystem>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the registered particle systems.
        /// </summary>
        public List<IDPSFParticleSystem> ParticleSystems
        {
            get { return particleSystems; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers a particle system.
        /// </summary>
        public void AddParticleSystem(IDPSFParticleSystem particleSystem)
        {
            particleSystems.Add(particleSystem);
        }

        /// <summary>
        /// Unregisters a particle system.
        /// </summary>
        public void RemoveParticleSystem(IDPSFParticleSystem particleSystem)
        {
            particleSystems.Remove(particleSystem);
        }

        /// <summary>
        /// Sets the world, view and projection matrices of every registered particle system.
        /// </summary>
        public void SetWorldViewProjectionMatricesForAllParticleSystems(Matrix world, Matrix view, Matrix projection)
        {
            for (int i = 0; i < particleSystems.Count; i++)
            {
                particleSystems[i].SetWorldViewProjectionMatrices(world, view, projection);
            }
        }

        /// <summary>
        /// Sets the camera position of every registered particle system.
        /// </summary>
        public void SetCameraPositionForAllParticleSystems(Vector3 cameraPosition)
        {
            for (int i = 0; i < particleSystems.Count; i++)
            {
                particleSystems[i].SetCameraPosition(cameraPosition);
            }
        }

        /// <summary>
        /// Draws every visible registered particle system. The caller begins and ends the
        /// SpriteBatch.
        /// </summary>
        public void DrawAllParticleSystems()
        {
            for (int i = 0; i < particleSystems.Count; i++)
            {
                if (particleSystems[i].Visible)
                {
                    particleSystems[i].Draw();
                }
            }
        }

        #endregion
    }
}
