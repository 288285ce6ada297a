// Stand-in for DPSF (Dynamic Particle System Framework): the interface the engine's
// ParticleSystemManager and renderer use for every particle system.

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DPSF
{
    /// <summary>
    /// What the particle system manager and the renderer need of a particle system.
    /// </summary>
    public interface IDPSFParticleSystem
    {
        /// <summary>
        /// Gets whether the particle system is drawn.
        /// </summary>
        bool Visible { get; }

        /// <summary>
        /// Gets the effect the particle system is drawn with.
        /// </summary>
        Effect Effect { get; }

        /// <summary>
        /// Sets the world, view and projection matrices used to draw.
        /// </summary>
        void SetWorldViewProjectionMatrices(Matrix world, Matrix view, Matrix projection);

        /// <summary>
        /// Sets the camera's position.
        /// </summary>
        void SetCameraPosition(Vector3 cameraPosition);

        /// <summary>
        /// Draws the particles through the system's SpriteBatch (already begun by the caller).
        /// </summary>
        void Draw();

        /// <summary>
        /// Removes every living particle.
        /// </summary>
        void RemoveAllParticles();
    }
}
