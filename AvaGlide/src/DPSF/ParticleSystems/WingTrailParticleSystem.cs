using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DPSF;
using Fentato.Engine;


namespace DPSF.ParticleSystems
{
    /// <summary>
    /// Wing trail particle
    /// </summary>
    class WingTrailParticle : DPSFParticle
    {
        /// <summary>
        /// The particle's position in 3D space
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The start size parameter
        /// </summary>
        public float StartSize;

        /// <summary>
        /// The end size parameter
        /// </summary>
        public float EndSize;

        /// <summary>
        /// The particle's size - freely modifiable to control the particle's actual size
        /// </summary>
        public float Size;

        /// <summary>
        /// The particle's rotation in Radians
        /// </summary>
        public float Rotation;

        /// <summary>
        /// How fast the particle is rotating
        /// </summary>
        public float RotationalVelocity;

        /// <summary>
        /// The particle's transparency
        /// </summary>
        public float Transparency;

        /// <summary>
        /// The end point of the particle transparency
        /// </summary>
        public float EndTransparency;

        /// <summary>
        /// Resets all particle settings to their default values and removes any settings defined in the 
        /// derived classes of this class.
        /// </summary>
        public override void Reset()
        {
            // Always call the base class Reset function first
            base.Reset();

            // Particle Specific Initialization
            this.Position = Vector3.Zero;
            // The sizes and transparencies all return to zero. InitializeParticleProperties must
            // set every one of them again before the particle is drawn.
            this.StartSize = 0.0f;
            this.EndSize = 0.0f;
            this.Size = 0.0f;
            this.Rotation = 0.0f;
            this.RotationalVelocity = 0.0f;
            this.Transparency = 0.0f;
            this.EndTransparency = 0.0f;
        }

        
        /// <summary>
        /// Copies all copyable particle properties from one particle to this particle.
        /// </summary>
        public override void CopyFrom(DPSFParticle ParticleToCopy)
        {
            // This cast throws if a different particle type is passed in. The system only ever
            // holds WingTrailParticle.
            WingTrailParticle Particle = (WingTrailParticle)ParticleToCopy;

            // Always call the base class CopyFrom first
            base.CopyFrom(Particle);

            // Copy all of this class's settings here from ParticleToCopy

            this.Position = Particle.Position;
            this.Size = Particle.Size;
            this.StartSize = Particle.StartSize;
            this.EndSize = Particle.EndSize;
            this.Rotation = Particle.Rotation;
            this.RotationalVelocity = Particle.RotationalVelocity;
            this.Transparency = Particle.Transparency;
            this.EndTransparency = Particle.EndTransparency;

        }
    }


    /// <summary>
    /// Wing trail particle system.
    /// </summary>
    class WingTrailParticleSystem : DPSF<WingTrailParticle, DefaultSpriteParticleVertex>
    {
        /// <summary>
        /// This is the alpha that the lifetime fade approaches as NormalizedElapsedTime reaches 1.
        /// Spawn transparency is this value multiplied by trailStrength.
        /// </summary>
        const float WINGTRAILPARTICLE_STARTALPHA = 0.0941176451f;

        Vector3 camPos = Vector3.Zero;
        /// <summary>
        /// Expected range is 0 to 1. It scales spawn size from 1 to 5 and end alpha from 32/255 to
        /// 140/255, and it only affects particles spawned after it changes.
        /// </summary>
        public float trailStrength = 0.0f;

        public WingTrailParticleSystem(Game cGame)
            : base(null)
        {

        }

        public Vector3 CameraPosition
        {
            get { return camPos; }
            set { camPos = value; }
        }
        public override void SetCameraPosition(Vector3 cameraPosition)
        {
            this.CameraPosition = cameraPosition;
        }

        protected override void InitializeRenderProperties()
        {
            base.InitializeRenderProperties();

            // AlphaTestEffect with vertex colour is used together with additive blending, so
            // overlapping smoke brightens rather than hides what lies behind it.
            this.Effect = new AlphaTestEffect(this.GraphicsDevice);
            // Culling is off because DrawSprite flips Y with a negative scale, which reverses the
            // winding.
            this.RenderProperties.RasterizerState = DPSFHelper.CloneRasterizerState(RasterizerState.CullNone);

            AlphaTestEffect CurrentAlphaTestEffect = (this.Effect as AlphaTestEffect);
            CurrentAlphaTestEffect.VertexColorEnabled = true;

            this.RenderProperties.BlendState = BlendState.Additive;
        }

        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager,
            SpriteBatch spriteBatch)
        {
            int maxParticles = 72;
            int renderRate = 60;
            int ppf = 60;

            // Split-screen halves the particle budget, the update rate and the emission rate: 36
            // particles at 30 per second instead of 72 at 60.
            if (GamerManager.Instance != null && GamerManager.Instance.SplitScreen)
            {
                maxParticles = 36;
                renderRate = 30;
                ppf = 30;
            }

            // Both the particle cap and the pre-allocated count equal maxParticles. Automatic
            // memory management is then disabled, so the pool never grows past that.
            this.InitializeSpriteParticleSystem(cGraphicsDevice, cContentManager, maxParticles, maxParticles, ParticleTextures.SmokeTexture, spriteBatch);

            this.AutoMemoryManagerSettings.MemoryManagementMode = AutoMemoryManagerModes.Disabled;

            this.LoadEvents();

            // Finalize Settings
            this.UpdatesPerSecond = renderRate;
            this.Emitter.ParticlesPerSecond = (float)ppf;
        }

        public void LoadEvents()
        {
            // Init
            this.ParticleInitializationFunction = InitializeParticleProperties;


            // Update System
            this.ParticleEvents.RemoveAllEvents();
            // Events are cleared first, so calling LoadEvents again does not register each
            // per-frame update twice.
            this.ParticleSystemEvents.RemoveAllEvents();


            // Update Particles
            this.ParticleEvents.AddEveryTimeEvent(UpdateSizeBasedOnLifetime);
            this.ParticleEvents.AddEveryTimeEvent(UpdateColorBasedOnLifetime);
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticleRotationUsingRotationalVelocity);
        }


        /// <summary>
        /// This function is called when each particle is initialized by the particle system.
        /// </summary>
        public void InitializeParticleProperties(WingTrailParticle cParticle)
        {
            cParticle.Lifetime = 1.0f;
            cParticle.Position = this.Emitter.PositionData.Position;
            
            cParticle.StartSize = 1.0f + 4.0f * this.trailStrength;
            cParticle.EndSize = 0.5f;
            cParticle.Size = cParticle.StartSize;
            cParticle.Rotation = this.RandomNumber.Between(0.0f, MathHelper.TwoPi);
            // Spin is random within ±π/8 rad per second, about ±22.5 degrees.
            cParticle.RotationalVelocity = this.RandomNumber.Between(-(float)(Math.PI / 8.0f), (float)(Math.PI / 8.0f));
            cParticle.Transparency = WingTrailParticleSystem.WINGTRAILPARTICLE_STARTALPHA * this.trailStrength;
            // For example, trailStrength 0.5 gives (32 + 54) / 255, about 0.337.
            cParticle.EndTransparency = (32.0f + 108.0f * this.trailStrength) / 255.0f;
        }

        protected override void DrawSprite(DPSFParticle Particle, SpriteBatch cSpriteBatch)
        {
            WingTrailParticle CurrentParticle = (WingTrailParticle)Particle;

            // The position is moved into view space here, which is why SetEffectParameters uses an
            // identity View.
            Vector3 Center = Vector3.Transform(CurrentParticle.Position, this.View);
            Vector2 Position = new Vector2(Center.X, Center.Y);

            Rectangle SourceRectangle = new Rectangle(0, 0, this.Texture.Width, this.Texture.Height);

            // Scale turns the texture into Size units. The negative Y flips the image to match
            // view-space Y pointing up.
            Vector2 Scale = new Vector2(CurrentParticle.Size / (float)SourceRectangle.Width, -CurrentParticle.Size / (float)SourceRectangle.Height);

            Vector2 Origin = new Vector2((float)(SourceRectangle.Width / 2), (float)(SourceRectangle.Height / 2));
            cSpriteBatch.Draw(this.Texture, Position, SourceRectangle, Color.White * CurrentParticle.Transparency,
                CurrentParticle.Rotation, Origin, Scale, SpriteEffects.None, Center.Z);
        }

        protected override void SetEffectParameters()
        {
            AlphaTestEffect CurrentAlphaTestEffect = (this.Effect as AlphaTestEffect);

            if (CurrentAlphaTestEffect != null)
            {
                CurrentAlphaTestEffect.VertexColorEnabled = true;
                CurrentAlphaTestEffect.World = this.World;
                CurrentAlphaTestEffect.View = Matrix.Identity;
                CurrentAlphaTestEffect.Projection = this.Projection;
            }
        }

        /// <summary>
        /// This function is called by the particle system when updating the particle's per frame.
        /// This function will update the particle's size the particle's size based on its lifetime.
        /// </summary>
        public void UpdateSizeBasedOnLifetime(WingTrailParticle cParticle, float fElapsedTimeInSeconds)
        {
            // Linear interpolation: with StartSize 3 and EndSize 0.5, the size at half lifetime is
            // 1.75.
            cParticle.Size = cParticle.StartSize + (cParticle.EndSize - cParticle.StartSize) * cParticle.NormalizedElapsedTime;
        }


        /// <summary>
        /// This function is called by the particle system when updating the particle's per frame.
        /// This function will update the particle's color (RGB) based on its lifetime.
        /// </summary>
        public void UpdateColorBasedOnLifetime(WingTrailParticle cParticle, float fElapsedTimeInSeconds)
        {
            float Factor = 1.0f;
            if (cParticle.NormalizedElapsedTime > 0.25)
            {
                // For the first quarter of the lifetime, Factor stays 1, so the alpha holds at
                // EndTransparency. It then falls linearly to 0, and the alpha ends at the constant
                // start alpha.
                Factor = (1.0f - cParticle.NormalizedElapsedTime) / 0.75f;
            }

            cParticle.Transparency = WINGTRAILPARTICLE_STARTALPHA + (cParticle.EndTransparency - WINGTRAILPARTICLE_STARTALPHA) * Factor;
        }


        /// <summary>
        /// This function is called by the particle system when updating the particle's per frame.
        /// This function will set the rotation of the particle by adding its rotational velocity.
        /// </summary>
        public void UpdateParticleRotationUsingRotationalVelocity(WingTrailParticle cParticle, float fElapsedTimeInSeconds)
        {
            cParticle.Rotation += cParticle.RotationalVelocity * fElapsedTimeInSeconds;
        }
    }
}
