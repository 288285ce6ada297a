// Since it makes sense for particle systems to use this space
using AvaGlide;
using Fentato.Engine;
using SynapseGaming.LightingSystem.Shadows;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DPSF.ParticleSystems
{
    /// <summary>
    /// Holds the state of one sky mote. Reset zeroes every field, and CopyFrom copies every field,
    /// so the particle pool can recycle instances without stale values.
    /// </summary>
    class SkyMoteParticle : DPSFParticle
    {
        public Vector3 Position;
        public Vector3 Velocity;

        public float StartSize;
        public float EndSize;
        /// <summary>
        /// Current drawn size, recomputed each update by UpdateSizeBasedOnLifetime between
        /// StartSize and EndSize.
        /// </summary>
        public float Size;		

        public float Rotation;
        /// <summary>
        /// Current alpha multiplier that DrawSprite uses. EndTransparency is the peak it reaches
        /// mid-life, not the final value: UpdateColorBasedOnLifetime scales it back down to 0 at
        /// the end.
        /// </summary>
        public float Transparency;
        public float EndTransparency;

        public override void Reset()
        {
            base.Reset();

            Position = Vector3.Zero;
            Velocity = Vector3.Zero;

            StartSize = 0;
            EndSize = 0;
            Size = 0;

            Rotation = 0;
            Transparency = 0;
            EndTransparency = 0;
        }

        public override void CopyFrom(DPSFParticle ParticleToCopy)
        {
            // The cast throws if a particle of another type is passed, so this only works between
            // SkyMoteParticle instances.
            SkyMoteParticle cDPSFParticle = (SkyMoteParticle)ParticleToCopy;
            base.CopyFrom(cDPSFParticle);

            Position = cDPSFParticle.Position;
            Velocity = cDPSFParticle.Velocity;

            Size = cDPSFParticle.Size;
            StartSize = cDPSFParticle.StartSize;
            EndSize = cDPSFParticle.EndSize;

            Rotation = cDPSFParticle.Rotation;
            Transparency = cDPSFParticle.Transparency;
            EndTransparency = cDPSFParticle.EndTransparency;
        }
    }

    /// <summary>
    /// Emits large, slow, faint sprites at random points in a box around the emitter. They fade in
    /// and out over a 3 to 5 second life. They are drawn with SpriteBatch in view space, not as 3D
    /// quads.
    /// </summary>
    class SkyMotesParticleSystem : DPSF<SkyMoteParticle, DefaultSpriteParticleVertex>
    {
        /// <summary>
        /// Half-extents of the spawn box around the emitter, in world units. AutoInitialize resets
        /// them to 150 and 100 and then halves them in split screen, so repeated calls do not keep
        /// shrinking them.
        /// </summary>
        private int xzVolume = 150;
        private int yVolume = 100;

        /// <summary>
        /// The cGame argument is not used, and the base receives null.
        /// </summary>
        public SkyMotesParticleSystem(Game cGame)
            : base(null)
        {

        }

        public Vector3 CameraPosition
        {
            get;
            set;
        }

        #region Overridden Methods

        public override void SetCameraPosition(Vector3 cameraPosition)
        {
            CameraPosition = cameraPosition;
        }

        protected override void InitializeRenderProperties()
        {
            base.InitializeRenderProperties();

            // AlphaTestEffect with vertex colors enabled, drawn with additive blending, so
            // overlapping motes brighten rather than occlude each other.
            Effect = new AlphaTestEffect(GraphicsDevice);

            // Set RasterizerState so that no vertices are culled
            RenderProperties.RasterizerState = DPSFHelper.CloneRasterizerState(RasterizerState.CullNone);

            // Set the effect properties
            AlphaTestEffect cEffect = Effect as AlphaTestEffect;
            cEffect.VertexColorEnabled = true;

            // Set the blend state
            RenderProperties.BlendState = BlendState.Additive;
        }

        /// <summary>
        /// The order matters: the pool must be created before LoadEvents hooks the initializer and
        /// events, and the emitter rate is set last on the created emitter. In split screen this
        /// gives 75 particles, 15 per second, and a 75 by 50 half-extent box.
        /// </summary>
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch spriteBatch)
        {
            // Used as both the initial and the maximum particle count.
            int numParticles = 150;
            int ppsParticles = 40;
            xzVolume = 150;
            yVolume = 100;

            if (GamerManager.Instance != null && GamerManager.Instance.SplitScreen)
            {
                numParticles = 150/2;
                ppsParticles = 15;
                xzVolume /= 2;
                yVolume /=2;                
            }

            // Initialize with the number of particles to use 
            InitializeSpriteParticleSystem(cGraphicsDevice, cContentManager, numParticles, numParticles, ParticleTextures.SmokeTexture, spriteBatch);

            // Turns off DPSF's automatic memory management, so the pool stays at the size
            // allocated above.
            AutoMemoryManagerSettings.MemoryManagementMode = AutoMemoryManagerModes.Disabled;

            // Load the Events and the Settings
            LoadEvents();

            // Limit update rate for full sized sky

            UpdatesPerSecond = 30;
            Emitter.ParticlesPerSecond = ppsParticles;            
        }
        #endregion

        #region Custom Methods

        public void InitializeParticleProperties(SkyMoteParticle cParticle)
        {
            // Give the particle a Lifetime between 3 and 5 seconds
            cParticle.Lifetime = RandomNumber.Between(3, 5);

            Vector3 pos = Emitter.PositionData.Position;

            // Random integer offsets from the emitter position within about plus or minus the box
            // half-extents, so motes fill a box around it.
            pos.X += RandomNumber.Next(-xzVolume, xzVolume);
            pos.Y += RandomNumber.Next(-yVolume, yVolume);
            pos.Z += RandomNumber.Next(-xzVolume, xzVolume);

            cParticle.Position = pos;

            Vector3 vel = Vector3.Zero;

            vel.X += RandomNumber.Next(-3, 3);
            vel.Y += RandomNumber.Next(-3, 3);
            // The Z range is shifted toward positive values, so on average motes drift along +Z
            // while wandering on X and Y.
            vel.Z += RandomNumber.Next(-2, 4);

            cParticle.Velocity = vel;

            cParticle.StartSize = RandomNumber.Between(1f, 1.5f);
            cParticle.EndSize = RandomNumber.Between(1f, 1.5f);

            cParticle.Size = cParticle.StartSize;

            // Fade the particle in and out by starting and ending with a Transparency of 0
            cParticle.Transparency = 0;
            // Peak alpha between about 0.38 and 0.50, reached only after the fade-in.
            cParticle.EndTransparency = RandomNumber.Between(96f/255f,128f/255f);

            // Give it a random rotation
            cParticle.Rotation = RandomNumber.Between(0f, DPSFHelper.TWO_PI);
        }

        /// <summary>
        /// The event list is cleared before the four every-time events are added, so a second call
        /// does not register duplicates.
        /// </summary>
        public void LoadEvents()
        {
           // Set the function to be called to initialize each particle
            ParticleInitializationFunction = InitializeParticleProperties;

            // Clear out all the events in case this function was called previously
            ParticleEvents.RemoveAllEvents();

            ParticleEvents.AddEveryTimeEvent(KillBelowGround);
            ParticleEvents.AddEveryTimeEvent(UpdateSizeBasedOnLifetime);
            ParticleEvents.AddEveryTimeEvent(UpdateColorBasedOnLifetime);
            ParticleEvents.AddEveryTimeEvent(UpdateParticlePositionUsingVelocity);
        }

        /// <summary>
        /// The position is transformed by View only. Its X and Y become the SpriteBatch target, and
        /// its Z becomes the layer depth. SetEffectParameters then gives the effect an identity
        /// View and the real Projection, so the projection is applied once.
        /// </summary>
        protected override void DrawSprite(DPSFParticle Particle, SpriteBatch cSpriteBatch)
        {
            SkyMoteParticle cParticle = (SkyMoteParticle)Particle;

            // Find the particle position in screen space
            Vector3 screenPosition = Vector3.Transform(cParticle.Position, View);
            var target = new Vector2(screenPosition.X, screenPosition.Y);

            // Calculate the scale of the sprite
            var spriteBounds = new Rectangle(0, 0, Texture.Width, Texture.Height);
            // Dividing by the texture size makes the sprite exactly Size units wide; for example,
            // Size 1.25 on a 64-pixel texture gives a scale of about 0.0195. The negative Y flips
            // the sprite, because view-space Y points up.
            var scale = new Vector2((cParticle.Size / spriteBounds.Width), -(cParticle.Size / spriteBounds.Height));

            // Centre origin, so rotation and scaling happen about the sprite's middle. Integer
            // division drops half a pixel on odd sizes.
            var sourceOrigin = new Vector2(spriteBounds.Width / 2, spriteBounds.Height / 2);

            cSpriteBatch.Draw(
                Texture, 
                target, 
                spriteBounds, 
                Color.White * cParticle.Transparency, 
                cParticle.Rotation, 
                sourceOrigin, 
                scale, 
                SpriteEffects.None, 
                screenPosition.Z
            );
        }

        protected override void SetEffectParameters()
        {
            // Set the effect parameters
            AlphaTestEffect cEffect = Effect as AlphaTestEffect;
            if (cEffect != null)
            {
                cEffect.VertexColorEnabled = true;
                cEffect.World = World;

                // NOTE: Identity because A) SpriteBatch will actually handle sprite positioning, and B) it will mess up UpdateScreenDimensions() otherwise
                cEffect.View = Matrix.Identity;
                cEffect.Projection = Projection;
            }
        }
        #endregion

        #region Particle Update Functions

        protected void UpdateParticlePositionUsingVelocity(SkyMoteParticle cParticle, float fElapsedTimeInSeconds)
        {
            cParticle.Position += cParticle.Velocity * fElapsedTimeInSeconds;
        }

        /// <summary>
        /// Linear blend by normalized age. For example, StartSize 1.2, EndSize 1.4 and half-way
        /// through life give 1.3.
        /// </summary>
        public void UpdateSizeBasedOnLifetime(SkyMoteParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Calculate the Size of the Particle based on it's elapsed time
            cParticle.Size = cParticle.StartSize + ((cParticle.EndSize - cParticle.StartSize) * cParticle.NormalizedElapsedTime);
        }

        public void UpdateColorBasedOnLifetime(SkyMoteParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Calculate a ScaleFactor that is between 0 and 1
            float fScaleFactor = 1.0f;
            float fNormalizedElapsedTime = cParticle.NormalizedElapsedTime;
            // The factor ramps 0 to 1 over the first 10% of life and 1 to 0 over the last 10%. For
            // example, at 0.05 it is 0.5, so with EndTransparency 0.4 the mote is drawn at 0.2.
            if (fNormalizedElapsedTime < 0.1f) fScaleFactor = fNormalizedElapsedTime * 10.0f;
            else if (fNormalizedElapsedTime > 0.9f) fScaleFactor = (1.0f - fNormalizedElapsedTime) * 10.0f;

            cParticle.Transparency = cParticle.EndTransparency * fScaleFactor;
        }

        public void KillBelowGround(SkyMoteParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Kill the particle if it's below ground level
            if (cParticle.Position.Y < 0)
            {
                // The particle is not removed here. Shrinking its Lifetime to a tiny value makes
                // its life run out almost at once.
                cParticle.Lifetime = 0.01f;
            }
        }
        #endregion
    }
}
