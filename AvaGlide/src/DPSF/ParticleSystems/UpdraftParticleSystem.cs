using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DPSF;
using DPSF.ParticleSystems;
using Fentato.Engine;

namespace DPSF.ParticleSystems
{
    /// <summary>
    /// A Particle System where the particles are textured and always face the camera.  (uses Sprites)
    /// </summary>
    class UpdraftParticleSystem : DPSF<UpdraftParticle, DefaultSpriteParticleVertex>
    {
        /// <summary>
        /// Radius and height of the column. Both feed the emission rate computed in AutoInitialize,
        /// so changing them later leaves the rate as it was until AutoInitialize runs again.
        /// </summary>
        public float thermalRadius = 150;
        public float thermalHeight = 500;
        /// <summary>
        /// Global alpha factor multiplied into every particle's transparency on each update. 0
        /// hides all puffs and 1 gives the full fade curve.
        /// </summary>
        public float FadeAlpha = 1;

        /// <summary>
        /// Spawn size range. AutoInitialize resets it and uses bigger puffs in split screen.
        /// </summary>
        float sizeMin = 6, sizeMax = 8;

        #region Constants

        const float UPDRAFTPARTICLE_ENDALPHA = 0.95686275f;

        #endregion

        #region Constructor

        public UpdraftParticleSystem(Game cGame)
            : base(null)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the camera's position.
        /// </summary>
        public Vector3 CameraPosition
        {
            get;
            set;
        }

        /// <summary>
        /// INTERNAL FUNCTION: Auto set by the system. Do not call!!
        /// </summary>
        /// <param name="cameraPosition"></param>
        public override void SetCameraPosition(Vector3 cameraPosition)
        {
            this.CameraPosition = cameraPosition;
        }

        #endregion

        #region Initialization Methods

        protected override void InitializeRenderProperties()
        {
            base.InitializeRenderProperties();

            // Create the default effect
            this.Effect = new AlphaTestEffect(this.GraphicsDevice);

            // Initialize the Render States to use the defaults for this particle system
            this.RenderProperties.RasterizerState = DPSFHelper.CloneRasterizerState(RasterizerState.CullNone);
            
            AlphaTestEffect ate = this.Effect as AlphaTestEffect;
            ate.VertexColorEnabled = true;
            this.RenderProperties.BlendState = BlendState.Additive;
        }
        
        /// <summary>
        /// Initializes the particle system.
        /// </summary>
        /// <param name="cGraphicsDevice">The graphics device used by the game.</param>
        /// <param name="cContentManager">The game's loaded content manager.</param>
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch spriteBatch)
        {
            int emitterMaxSprites = 225;
            float emitRadiusBaseK = 1.2f;

            sizeMin = 6;
            sizeMax = 8;

            // Split screen halves the particle budget and lowers the density constant, but uses
            // larger puffs, e.g. 225 becomes 112 particles.
            if (GamerManager.Instance != null && GamerManager.Instance.SplitScreen)
            {
                emitterMaxSprites = emitterMaxSprites / 2;
                emitRadiusBaseK = 0.5f;

                sizeMin = 8;
                sizeMax = 10;
            }
            // Call the particle system with the proper parameters so that it can initialize itself.
            this.InitializeSpriteParticleSystem(cGraphicsDevice, cContentManager, emitterMaxSprites, emitterMaxSprites, ParticleTextures.SmokeTexture, spriteBatch);

            // Set the memory management to automatic after we have finished initializing
            this.AutoMemoryManagerSettings.MemoryManagementMode = AutoMemoryManagerModes.Automatic;

            this.LoadEvents();
            
            this.UpdatesPerSecond = 30;

            // To make all parts of the emitter equally dense, scale particles per second with the emitter's size:
            // k * PI * emit_radius * emit_Height * 0.75 * 0.00011f
            this.Emitter.ParticlesPerSecond = emitRadiusBaseK * (float)Math.PI * thermalRadius * thermalHeight * (0.75f) * 0.00011f;

        }

        
        public void LoadEvents()
        {
            // RemoveAllEvents runs first, so calling LoadEvents again does not register the
            // updates twice.
            this.ParticleInitializationFunction = InitializeUpdraftParticle;

            this.ParticleEvents.RemoveAllEvents();
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticlePositionUsingVelocity);
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticleRotationUsingRotationalVelocity);
            this.ParticleEvents.AddEveryTimeEvent(UpdateColorBasedOnLifetime);
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticleSizeUsingLerp);
        }
        
        /// <summary>
        /// An example particle Initializer that you can modify or completely replace
        /// </summary>
        /// <param name="cParticle">The particle to initialize.</param>
        public void InitializeUpdraftParticle(UpdraftParticle cParticle)
        {
            // Orientation is forced to identity so the transform on the disc offset leaves it
            // horizontal and the column stays upright whatever the emitter's orientation. The
            // saved value is restored at the end, so the restore must stay.
            Quaternion q = Emitter.OrientationData.Orientation;
            Emitter.OrientationData.Orientation = Quaternion.Identity;
            cParticle.Lifetime = RandomNumber.Between(2, 3);

            // Random point on a flat circle, with the distance from the centre between 1 and
            // thermalRadius - 1.
            cParticle.Position = DPSFHelper.PointOnSphere(RandomNumber.Between(0, MathHelper.TwoPi), 0, RandomNumber.Between(1, thermalRadius - 1));
            cParticle.Position = Vector3.Transform(cParticle.Position, Emitter.OrientationData.Orientation);

            // Start height is 0 to thermalHeight - 100. At 25-35 units/s over 2-3 s a puff climbs
            // 50-105 units, so it ends near the column top.
            cParticle.Position.Y += RandomNumber.Between(0, thermalHeight - 100);
            cParticle.Position += this.Emitter.PositionData.Position;

            cParticle.Velocity = new Vector3(0, RandomNumber.Between(25, 35), 0);

            cParticle.StartSize = RandomNumber.Between(sizeMin, sizeMax);
            cParticle.EndSize = RandomNumber.Between(sizeMin, sizeMax);
            cParticle.Size = cParticle.StartSize;

            cParticle.Rotation = RandomNumber.Between(0, MathHelper.TwoPi);
            cParticle.RotationalVelocity = RandomNumber.Between(-MathHelper.PiOver4, MathHelper.PiOver4);

            // Starts invisible. UpdateColorBasedOnLifetime fades it in.
            cParticle.Transparency = 0;
            this.Emitter.OrientationData.Orientation = q;
        }
        #endregion

        #region Rendering Methods

        /// <summary>
        /// The most basic rendering method that is extremely easy to use.  The particles will all face the camera.
        /// Note: 
        ///    - you don't call this method
        ///    - only use for objects that are always facing the camera.
        /// 
        /// To use: 
        ///     - Override this method to do your own custom drawing using the SpriteBatch that we provide.
        /// </summary>
        /// <param name="Particle"></param>
        /// <param name="cSpriteBatch"></param>
        protected override void DrawSprite(DPSFParticle Particle, SpriteBatch cSpriteBatch)
        {
            UpdraftParticle cParticle = (UpdraftParticle)Particle;

            // Transform the given 3D particle position into the 2D viewport space used by the SpriteBatch.
            Vector3 cTransformedPosition = Vector3.Transform(cParticle.Position, this.View);
            Vector2 cPosition = new Vector2(cTransformedPosition.X, cTransformedPosition.Y);

            // Define how to draw the texture using all the parameters the SpriteBatch provides us.
            Rectangle cSourceRectangle = new Rectangle(0, 0, this.Texture.Width, this.Texture.Height);
            Vector2 cScale = new Vector2(cParticle.Size / (float)cSourceRectangle.Width, -cParticle.Size / (float)cSourceRectangle.Height); // Y is negated to flip the sprite vertically
            Vector2 cOrigin = new Vector2(cSourceRectangle.Width / 2, cSourceRectangle.Height / 2);

            // Draw the particle
            cSpriteBatch.Draw(
                this.Texture, 
                cPosition,
                cSourceRectangle,
                Color.White * cParticle.Transparency,
                cParticle.Rotation,
                cOrigin,
                cScale,
                SpriteEffects.None,
                cTransformedPosition.Z);
        }
        

        /// <summary>
        /// INTERNAL FUNCTION: Set's the current Effect's parameters so that we can start drawing.
        /// </summary>
        protected override void SetEffectParameters()
        {
            AlphaTestEffect ate = this.Effect as AlphaTestEffect;
            if (ate != null)
            {
                ate.VertexColorEnabled = true;
                // Pass in the transformation matrices
                ate.World = this.World;
                // View is identity here because DrawSprite already applies this.View to each
                // position.
                ate.View = Matrix.Identity;
                ate.Projection = this.Projection;
            }
        }

        #endregion

        #region Update Methods

        protected void UpdateParticlePositionUsingVelocity(UpdraftParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Use the velocity to update the new position
            cParticle.Position += cParticle.Velocity * fElapsedTimeInSeconds;
        }

        public void UpdateParticleRotationUsingRotationalVelocity(UpdraftParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Use the rotational velocity to update the new rotation
            cParticle.Rotation += cParticle.RotationalVelocity * fElapsedTimeInSeconds;
        }

        public void UpdateColorBasedOnLifetime(UpdraftParticle cParticle, float fElapsedTimeInSeconds)
        {
            float t = FadeAlpha;
            float n = cParticle.NormalizedElapsedTime;
            // Trapezoid fade: the puff fades in over the first quarter of its life, stays full for
            // the middle half and fades out over the last quarter. E.g. n = 0.1 or n = 0.9 gives t
            // = 0.4 * FadeAlpha.
            if (n < 0.25f)
                t *= n * 4;
            else if (n > 0.75f)
                t *= (1 - n) * 4;
            // Fade out in a linear function and adapt global alpha factor
            cParticle.Transparency = UPDRAFTPARTICLE_ENDALPHA * t;
        }

        protected void UpdateParticleSizeUsingLerp(UpdraftParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Interpolate the new size using the start and end sizes
            cParticle.Size = cParticle.StartSize + (cParticle.EndSize - cParticle.StartSize) * cParticle.NormalizedElapsedTime;
        }
        #endregion
    }
}
