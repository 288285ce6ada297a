// Stand-in for DPSF (Dynamic Particle System Framework): the sprite particle vertex type. The
// game only names it as the vertex type argument of its sprite particle systems, which draw
// through a SpriteBatch, so it holds no data.

namespace DPSF.ParticleSystems
{
    /// <summary>
    /// Vertex type of sprite particle systems. Sprites are drawn through a SpriteBatch, so no
    /// vertex data is kept.
    /// </summary>
    public struct DefaultSpriteParticleVertex
    {
    }
}
