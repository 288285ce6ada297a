using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DPSF.ParticleSystems;
using Fentato.Engine;

namespace DPSF.ParticleSystems
{
    /// <summary>
    /// Every field added here must also be cleared in Reset and copied in CopyFrom, or reused
    /// particles carry stale values.
    /// </summary>
    class GliderThermalParticle : DPSFParticle
    {

        #region Particle DATA
        /// <summary>
        /// This is the position of the particle.  We use it to help manually transform our sprite when drawing.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The velocity of the particle
        /// </summary>
        public Vector3 Velocity;

        /// <summary>
        /// The starting size of the particle.
        /// </summary>
        public float StartSize;

        /// <summary>
        /// The ending size of the particle.
        /// </summary>
        public float EndSize;

        /// <summary>
        /// The current size of the particle (in the XZ axis)
        /// </summary>
        public float Size;

        /// <summary>
        /// The current rotation of the particle
        /// </summary>
        public float Rotation;

        /// <summary>
        /// The alpha of this particle
        /// </summary>
        public float Transparency;

        #endregion

        #region METHODS

        /// <summary>
        /// INTERNAL FUNCTION - Do not call.
        /// 
        /// Makes this particle "fresh" so it can be reused.  MUST inherit and overload if adding local type data.
        /// All particle types get their own class with variable names as defined in the inherited class.
        /// 
        /// This function is called automatically before a particle is initialized.  All data is reset
        /// back to default values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.Position = Vector3.Zero;
            this.Velocity = Vector3.Zero;
            this.StartSize = 0;
            this.EndSize = 0;
            this.Size = 0;
            this.Rotation = 0;
            this.Transparency = 0;
        }

        /// <summary>
        /// INTERNAL FUNCTION - Do not call.
        /// 
        /// Copies the given particle to this particle.  MUST inherit and overload if adding local type data.
        /// All particle types get their own class with variable names as defined in the inherited class.
        /// 
        /// This function is called automatically after a particle is reset (and if the memory manager is set to NONE).
        /// </summary>
        /// <param name="ParticleToCopy">this must be casted to your DPSFParticle type.</param>
        public override void CopyFrom(DPSFParticle ParticleToCopy)
        {
            GliderThermalParticle Source = (GliderThermalParticle)ParticleToCopy;

            base.CopyFrom(Source);
            this.Position = Source.Position;
            this.Velocity = Source.Velocity;
            this.Size = Source.Size;
            this.StartSize = Source.StartSize;
            this.EndSize = Source.EndSize;
            this.Rotation = Source.Rotation;
            this.Transparency = Source.Transparency;
        }
        #endregion

    }
    class GliderThermalParticleSystem : DPSF<GliderThermalParticle, DefaultSpriteParticleVertex>
    {
        bool inThermal = false;
        /// <summary>
        /// Half-width of the spawn box in X and Z. yVolume is how far below the emitter puffs
        /// spawn.
        /// </summary>
        int xzVolume = 50;
        int yVolume = 100;
        /// <summary>
        /// Rate restored when the glider enters a thermal. Outside one the emitter runs at 0.
        /// </summary>
        int defaultParticlesPerSecond;

        #region Constructor

        public GliderThermalParticleSystem(Game cGame)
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

        public bool InThermal
        {
            get
            {
                return inThermal;
            }
            set
            {
                // Only a change of state touches the rate: leaving sets it to 0 and entering
                // restores the default. Assigning the current value again leaves the rate
                // unchanged.
                if (inThermal && !value)
                    Emitter.ParticlesPerSecond = 0;
                else if (!inThermal)
                {
                    if (value)
                        Emitter.ParticlesPerSecond = defaultParticlesPerSecond;
                }
                inThermal = value;
            }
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
            // Split screen halves the sprite capacity, the emission rate and the spawn box.
            int emitterMaxSprites = 150;
            int emitterParticlesPER_SEC = 40;

            xzVolume = 50;
            yVolume = 100;

            if (GamerManager.Instance != null && GamerManager.Instance.SplitScreen)
            {
                emitterMaxSprites = 75;
                emitterParticlesPER_SEC = 15;

                xzVolume = 25;
                yVolume = 50;
            }
            // Call the particle system with the proper parameters so that it can initialize itself.
            this.InitializeSpriteParticleSystem(cGraphicsDevice, cContentManager, emitterMaxSprites, emitterMaxSprites, ParticleTextures.SmokeTexture, spriteBatch);

            // Set the memory management to automatic after we have finished initializing
            this.AutoMemoryManagerSettings.MemoryManagementMode = AutoMemoryManagerModes.Automatic;

            this.LoadEvents();
            
            this.UpdatesPerSecond = 30;
            defaultParticlesPerSecond = emitterParticlesPER_SEC;

            // Emission starts off. Only setting InThermal to true turns it on.
            this.Emitter.ParticlesPerSecond = 0;
        }

        public void InitializeParticleProperties(GliderThermalParticle cParticle)
        {
            cParticle.Lifetime = RandomNumber.Between(1, 1.5f);
            Vector3 spawnPos = this.Emitter.PositionData.Position;
            // Puffs spawn in a box ±xzVolume wide and in a 10-unit slab yVolume below the emitter.
            // With the defaults, Y is about 100 to 90 below it.
            spawnPos.X += this.RandomNumber.Next(-xzVolume, xzVolume);
            spawnPos.Y += this.RandomNumber.Next(-yVolume, -yVolume + 10);
            spawnPos.Z += this.RandomNumber.Next(-xzVolume, xzVolume);
            cParticle.Position = spawnPos;

            // Adding the emitter's velocity keeps the puffs moving with the glider while they rise
            // 70-110 units/s relative to it.
            cParticle.Velocity = new Vector3(0, RandomNumber.Next(70, 110), 0) + this.Emitter.PositionData.Velocity;

            cParticle.StartSize = RandomNumber.Between(1.5f, 2.5f);
            // EndSize is never below StartSize, so puffs grow by up to 50%.
            cParticle.EndSize = RandomNumber.Between(cParticle.StartSize, cParticle.StartSize * 1.5f);
            cParticle.Size = cParticle.StartSize;
            cParticle.Transparency = 0;
            cParticle.Rotation = RandomNumber.Between(0, MathHelper.TwoPi);
        }

        public void LoadEvents()
        {
            this.ParticleInitializationFunction = InitializeParticleProperties;

            this.ParticleEvents.RemoveAllEvents();
            // Lifetime is changed by the first two events before size and colour read
            // NormalizedElapsedTime in the same update.
            this.ParticleEvents.AddEveryTimeEvent(FadeOutWhenNotInThermal);
            this.ParticleEvents.AddEveryTimeEvent(KillBelowGround);
            this.ParticleEvents.AddEveryTimeEvent(UpdateSizeBasedOnLifetime);
            this.ParticleEvents.AddEveryTimeEvent(UpdateColorBasedOnLifetime);
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticlePositionUsingVelocity);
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
            GliderThermalParticle cParticle = (GliderThermalParticle)Particle;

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
                ate.View = Matrix.Identity;
                ate.Projection = this.Projection;
            }
        }

        #endregion

        #region Update Methods

        protected void UpdateParticlePositionUsingVelocity(GliderThermalParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Use the velocity to update the new position
            cParticle.Position += cParticle.Velocity * fElapsedTimeInSeconds;
        }

        public void UpdateSizeBasedOnLifetime(GliderThermalParticle cParticle, float fElapsedTimeInSeconds)
        {
            cParticle.Size = cParticle.StartSize + (cParticle.EndSize - cParticle.StartSize) * cParticle.NormalizedElapsedTime;
        }

        public void UpdateColorBasedOnLifetime(GliderThermalParticle cParticle, float fElapsedTimeInSeconds)
        {
            float t = 1;
            float n = cParticle.NormalizedElapsedTime;
            // Fade in over the first 10% of life and out over the last 10%. E.g. n = 0.05 gives
            // 0.5 * 0.9 = 0.45.
            if (n < 0.1f)
                t = n * 10;
            else if (n > 0.9f)
                t = (1 - n) * 10;
            // Fade in and out in a linear function
            cParticle.Transparency = 0.9f * t;
        }

        public void FadeOutWhenNotInThermal(GliderThermalParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Outside a thermal, each particle's lifetime is cut to at most 0.1 s beyond its current age.
            // This also raises NormalizedElapsedTime for the size and fade updates.
            if (!inThermal && cParticle.Lifetime > cParticle.ElapsedTime + 0.1f)
                cParticle.Lifetime = cParticle.ElapsedTime + 0.1f;
        }

        public void KillBelowGround(GliderThermalParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Y below 0 counts as under the ground. The tiny lifetime ends the particle.
            if (cParticle.Position.Y < 0)
                cParticle.Lifetime = 0.01f;
        }

        #endregion

    }
}
