using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace DPSF.ParticleSystems
{
    /// <summary>
    /// Both textures stay null until LoadTextures runs. Call it before any particle system reads
    /// CloudTexture or SmokeTexture.
    /// </summary>
    class ParticleTextures
    {
        // Static Variables
        private static Texture2D cloudTexture;
        private static Texture2D smokeTexture;

        // Properties
        public static Texture2D CloudTexture
        {
            get { return cloudTexture; }
        }
        public static Texture2D SmokeTexture
        {
            get { return smokeTexture; }
        }

        /// <summary>
        /// Loads the default textures that DPSF uses.
        /// </summary>
        /// <param name="content">The ContentManager to use.</param>
        public static void LoadTextures(ContentManager content)
        {
            // Load the textures.
            cloudTexture = content.Load<Texture2D>("Textures/Particles/Cloud");
            // Calling this again with the same ContentManager returns its cached textures.
            smokeTexture = content.Load<Texture2D>("Textures/Particles/Smoke");
        }
    }
}
