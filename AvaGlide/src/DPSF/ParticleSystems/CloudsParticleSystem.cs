using System;
using DPSF;
using DPSF.ParticleSystems;
using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DPSF.ParticleSystems
{
    // Represents the custom CloudParticle type
    internal class CloudParticle : DPSFParticle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public float StartSize;
        public float EndSize;
        public float Size;
        public float Rotation;
        public float RotationalVelocity;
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
            RotationalVelocity = 0;
            Transparency = 0;
            EndTransparency = 0;
        }

        public override void CopyFrom(DPSFParticle ParticleToCopy)
        {
            CloudParticle otherParticle = (CloudParticle)ParticleToCopy;

            base.CopyFrom(otherParticle);
            this.Position = otherParticle.Position;
            this.Velocity = otherParticle.Velocity;
            this.Size = otherParticle.Size;
            this.StartSize = otherParticle.StartSize;
            this.EndSize = otherParticle.EndSize;
            this.Rotation = otherParticle.Rotation;
            this.RotationalVelocity = otherParticle.RotationalVelocity;
            this.Transparency = otherParticle.Transparency;
            this.EndTransparency = otherParticle.EndTransparency;
        }
    }

    /// <summary>
    /// Represents a DPSF cloud particle system.
    /// </summary>
    internal class CloudsParticleSystem : DPSF<CloudParticle, DefaultSpriteParticleVertex>
    {
        #region Constants

        // cloud properties
        private readonly Color cloudColor = new Color(255, 255, 250);

        /// <summary>
        /// Every cloud starts at this faint alpha; the colour update tweens away from it and back.
        /// </summary>
        private const float CLOUDPARTICLE_START_TRANSPARENCY = (24f / 255f);

        #endregion

        #region Fields

        private int xzVolume = 200;  // initial volume width
        private int yVolume = 150;   // initial volume height

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the CloudsParticleSystem Class.
        /// </summary>
        public CloudsParticleSystem(Game cGame)
            : base(null)
        {
        }

        #endregion

        #region Properties

        public Vector3 CameraPosition { get; set; }

        #endregion

        #region Abstract Methods

        public override void SetCameraPosition(Vector3 cameraPosition)
        {
            this.CameraPosition = cameraPosition;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the render properties: alpha test effect, no culling and additive blending.
        /// </summary>
        protected override void InitializeRenderProperties()
        {
            base.InitializeRenderProperties();

            this.Effect = new AlphaTestEffect(this.GraphicsDevice);
            this.RenderProperties.RasterizerState = DPSFHelper.CloneRasterizerState(RasterizerState.CullNone);

            AlphaTestEffect alphaTestEffect = this.Effect as AlphaTestEffect;
            alphaTestEffect.VertexColorEnabled = true;

            this.RenderProperties.BlendState = BlendState.Additive;
        }

        /// <summary>
        /// Initializes the particle system.
        /// </summary>
        /// <param name="cGraphicsDevice">The current GraphicsDevice object.</param>
        /// <param name="cContentManager">A ContentManager object to load the particle effect renderer content.</param>
        /// <param name="spriteBatch">The sprite batch used to draw the particles.</param>
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch spriteBatch)
        {
            // default settings
            int totalParticles = 75;
            int pps = 25;
            xzVolume = 200;
            yVolume = 150;

            // Split screen halves the particle count, the emission rate and the spawn volume.
            if (GamerManager.Instance != null && GamerManager.Instance.SplitScreen)
            {
                // scale back
                totalParticles = 38;
                pps = 13;
                xzVolume = 100;
                yVolume = 75;
            }

            this.InitializeSpriteParticleSystem(cGraphicsDevice, cContentManager, totalParticles, totalParticles, ParticleTextures.SmokeTexture, spriteBatch);

            // Auto Memory Management Settings
            this.AutoMemoryManagerSettings.MemoryManagementMode = AutoMemoryManagerModes.Disabled;

            // Load effect
            LoadEvents();

            this.UpdatesPerSecond = 30;
            this.Emitter.ParticlesPerSecond = pps;
        }

        /// <summary>
        /// An InitializeParticleDelegate that randomly initializes the particle's properties.
        /// </summary>
        /// <param name="cParticle">The particle.</param>
        public void InitializeParticleProperties(CloudParticle cParticle)
        {
            cParticle.Lifetime = this.RandomNumber.Between(2.0f, 4.0f);

            Vector3 particlePosition = this.Emitter.PositionData.Position;
            // Spawn offsets are whole units within plus or minus the volume around the emitter.
            particlePosition.X += this.RandomNumber.Next(-xzVolume, xzVolume);
            particlePosition.Y += this.RandomNumber.Next(-yVolume, yVolume);
            particlePosition.Z += this.RandomNumber.Next(-xzVolume, xzVolume);
            cParticle.Position = particlePosition;

            // The Z range is biased upward (-2 to 4), so clouds drift slowly on average along +Z.
            cParticle.Velocity = new Vector3(
                this.RandomNumber.Next(-3, 3),
                this.RandomNumber.Next(-3, 3),
                this.RandomNumber.Next(-2, 4));

            cParticle.StartSize = this.RandomNumber.Between(100f, 125f);
            cParticle.EndSize = this.RandomNumber.Between(125f, 187.5f);

            cParticle.Rotation = this.RandomNumber.Between(0, MathHelper.TwoPi);
            cParticle.RotationalVelocity = this.RandomNumber.Between(-MathHelper.PiOver4 * 0.5f, MathHelper.PiOver4 * 0.5f);

            cParticle.Transparency = CLOUDPARTICLE_START_TRANSPARENCY;
            cParticle.EndTransparency = this.RandomNumber.Between(CLOUDPARTICLE_START_TRANSPARENCY, (78f / 255f));

            // Clouds spawned below Y 100 peak at zero alpha and stay at the start transparency
            // their whole life.
            if (cParticle.Position.Y < 100)
            {
                cParticle.EndTransparency = 0;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the effect event pool.
        /// </summary>
        public void LoadEvents()
        {
            // Set some default particle initialization/update functions
            this.ParticleInitializationFunction = this.InitializeParticleProperties;

            // Add the events to the effect event pool.
            this.ParticleEvents.RemoveAllEvents();

            this.ParticleEvents.AddEveryTimeEvent(UpdateSizeBasedOnLifetime);
            this.ParticleEvents.AddEveryTimeEvent(UpdateColorBasedOnLifetime);
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticleRotationUsingRotationalVelocity);
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticlePositionUsingVelocity);
        }

        protected override void DrawSprite(DPSFParticle Particle, SpriteBatch cSpriteBatch)
        {
            CloudParticle p = (CloudParticle)Particle;
            // The position is taken into view space; X and Y become the sprite position and Z
            // becomes the layer depth.
            Vector3 projParticlePosition = Vector3.Transform(p.Position, View);
            Vector2 position = new Vector2(projParticlePosition.X, projParticlePosition.Y);
            Rectangle sourceRectangle = new Rectangle(0, 0, this.Texture.Width, this.Texture.Height);
            // Negative Y scale flips the sprite vertically, which offsets the Y flip between view
            // space and sprite coordinates.
            Vector2 scale = new Vector2(p.Size / sourceRectangle.Width, -p.Size / sourceRectangle.Height);
            Vector2 origin = new Vector2(sourceRectangle.Width / 2, sourceRectangle.Height / 2);

            cSpriteBatch.Draw(this.Texture, position, sourceRectangle,
                cloudColor * p.Transparency, p.Rotation, origin, scale,
                SpriteEffects.None, projParticlePosition.Z);
        }

        protected override void SetEffectParameters()
        {
            AlphaTestEffect alphaTestEffect = this.Effect as AlphaTestEffect;

            if (alphaTestEffect != null)
            {
                alphaTestEffect.VertexColorEnabled = true;
                alphaTestEffect.World = this.World;
                // The view is identity because DrawSprite has already applied View to each
                // position.
                alphaTestEffect.View = Matrix.Identity;
                alphaTestEffect.Projection = this.Projection;
            }
        }

        /// <summary>
        /// An UpdateParticleDelegate that moves the particle position based on its velocity.
        /// </summary>
        /// <param name="cParticle">The particle.</param>
        /// <param name="fElapsedTimeInSeconds">
        /// The elapsed time in seconds since the last call.
        /// </param>
        protected void UpdateParticlePositionUsingVelocity(CloudParticle cParticle, float fElapsedTimeInSeconds)
        {
            cParticle.Position += cParticle.Velocity * fElapsedTimeInSeconds;
        }

        /// <summary>
        /// An UpdateParticleDelegate that updates the particle's size based on the
        /// particle's Normalized Elapsed Time.
        /// </summary>
        /// <param name="cParticle">The particle.</param>
        /// <param name="fElapsedTimeInSeconds">
        /// The elapsed time in seconds since the last call.
        /// </param>
        public void UpdateSizeBasedOnLifetime(CloudParticle cParticle, float fElapsedTimeInSeconds)
        {
            cParticle.Size = cParticle.StartSize + (cParticle.EndSize - cParticle.StartSize) * cParticle.NormalizedElapsedTime;
        }

        /// <summary>
        /// An UpdateParticleDelegate that the updates particle's color based on the
        /// particle's Normalized Elapsed Time.
        /// </summary>
        /// <param name="cParticle">The particle.</param>
        /// <param name="fElapsedTimeInSeconds">
        /// The elapsed time in seconds since the last call.
        /// </param>
        public void UpdateColorBasedOnLifetime(CloudParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Tween color white -> normal -> white
            float t = 1f;
            float x = cParticle.NormalizedElapsedTime;

            // Alpha ramps from start to end over the first quarter, holds for the middle half, and
            // ramps back over the last quarter, e.g. x=0.1 gives t=0.4 and x=0.9 gives t=0.4.
            if (x < 0.25f)
            {
                t = x * 4f; // 0 -> 1
            }
            else if (x > 0.75f)
            {
                t = (1f - x) * 4f; // 1 -> 0
            }

            cParticle.Transparency = CLOUDPARTICLE_START_TRANSPARENCY + ((cParticle.EndTransparency - CLOUDPARTICLE_START_TRANSPARENCY) * t);
        }

        /// <summary>
        /// An UpdateParticleDelegate that updates the particle's rotation based
        /// on its Rotational Velocity.
        /// </summary>
        /// <param name="cParticle">The particle.</param>
        /// <param name="fElapsedTimeInSeconds">
        /// The elapsed time in seconds since the last call.
        /// </param>
        public void UpdateParticleRotationUsingRotationalVelocity(CloudParticle cParticle, float fElapsedTimeInSeconds)
        {
            cParticle.Rotation += cParticle.RotationalVelocity * fElapsedTimeInSeconds;
        }

        #endregion
    }
}
