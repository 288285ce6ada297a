using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DPSF;
using Fentato.Engine;

namespace DPSF.ParticleSystems
{
	/// <summary>
	///   Creates a vortex of smoke on the ground surface.
	/// NOTE: This does not include the transformation matrixes because it will do those inside this class.
	/// </summary>
	internal class GroundThermalParticleSystem : DPSF<ThermalParticle, DefaultSpriteParticleVertex>
	{
		/// <summary>
		///   MinEndTransparency.
		/// </summary>
		public static float MinEndTransparency = 96.0f / 255.0f;

		/// <summary>
		///   MaxEndTransparency.
		/// </summary>
		public static float MaxEndTransparency = 0.43921569f;

		/// <summary>
		///   The main system.
		/// </summary>
		public UpdraftParticleSystem updraftParticleSystem;

		/// <summary>
		///   The spread radius of the updraft.
		/// </summary>
		public float thermalRadius = 150.0f;

		/// <summary>
		///   The height of the updraft.
		/// </summary>
		public float thermalHeight = 500.0f;

		/// <summary>
		///   The fade alpha.
		/// </summary>
		private float fadeAlpha = 1.0f;

		/// <summary>
		///   The size of a particle.
		/// </summary>
		private float sizeMin = 45.0f;

		/// <summary>
		///   The size of a particle.
		/// </summary>
		private float sizeMax = 50.0f;

		/// <summary>
		///   GroundThermalParticleSystem.
		/// </summary>
		public GroundThermalParticleSystem(Game cGame)
			: base(cGame)
		{
		}

		/// <summary>
		///   CameraPosition.
		/// </summary>
		public Vector3 CameraPosition { get; set; }

		/// <summary>
		///   SetCameraPosition.
		/// </summary>
		public override void SetCameraPosition(Vector3 cameraPosition)
		{
			CameraPosition = cameraPosition;
		}

		public float FadeAlpha
		{
			get { return fadeAlpha; }
			set
			{
				fadeAlpha = value;
				// Propagates the fade to the child updraft system, so this setter must not run
				// before AfterInitialize has created it.
				updraftParticleSystem.FadeAlpha = value;
			}
		}

		#region Private Functions

		/// <summary>
		///   Initialize the Particle Render Properties.
		///   This is so you can specify your own Particle Rasterize and/or Blend States and your Effect.
		///   NOTE: The 'RenderProperties' and 'Effect' must be set in this function.
		/// </summary>
		protected override void InitializeRenderProperties()
		{
			// Call the base function to initialize default settings
			base.InitializeRenderProperties();

			// Initialize a custom Particle Effect
			Effect = new AlphaTestEffect(GraphicsDevice);
			// Culling is disabled because DrawSprite uses a negative Y scale, which mirrors the
			// sprite and reverses its winding.
			RenderProperties.RasterizerState = DPSFHelper.CloneRasterizerState(RasterizerState.CullNone);

			var basicEffect = Effect as AlphaTestEffect;
			basicEffect.VertexColorEnabled = true;

			// Set the Blend State Properties
			RenderProperties.BlendState = BlendState.Additive;
		}

		/// <summary>
		///   Function that is called after the particle system is initialized.
		/// </summary>
		protected override void AfterInitialize()
		{
			// Create the main particle system
			updraftParticleSystem = new UpdraftParticleSystem(Game);
			updraftParticleSystem.thermalRadius = thermalRadius;
			updraftParticleSystem.thermalHeight = thermalHeight;
			// The child system draws through the shared particle sprite batch rather than the one
			// passed to this system.
			updraftParticleSystem.AutoInitialize(GraphicsDevice, ContentManager, RenderManager.Instance.ParticlesSpriteBatch);
		}

		/// <summary>
		///   Function that is called after the particle system is destroyed.
		/// </summary>
		protected override void AfterDestroy()
		{
			if (updraftParticleSystem != null)
			{
				updraftParticleSystem.RemoveAllParticles();
				// Clearing the reference lets AfterUpdate and AfterDraw tell that the child is
				// gone, but both dereference it without a null check.
				updraftParticleSystem = null;
			}
		}

		/// <summary>
		///   Keeps the updraft particle system at this emitter's position and updates it.
		/// </summary>
		/// <remarks>
		///   Note: This is called by DPSFComponent.Update()
		/// </remarks>
		protected override void AfterUpdate(float fElapsedTimeInSeconds)
		{
			if (updraftParticleSystem.IsInitialized)
			{
				// The child system follows this emitter every update, so moving this system's
				// emitter moves the whole thermal.
				updraftParticleSystem.Emitter.PositionData.Position = Emitter.PositionData.Position;
				updraftParticleSystem.Update(fElapsedTimeInSeconds);
			}
		}

		/// <summary>
		///   Function that is called after the particle system has been drawn.
		/// </summary>
		/// <remarks>
		///   Note: This is called by DPSFComponent.Draw()
		/// </remarks>
		protected override void AfterDraw()
		{
			// The child system needs this system's matrices every frame, because it has no camera
			// of its own.
			updraftParticleSystem.SetWorldViewProjectionMatrices(World, View, Projection);
			if (updraftParticleSystem.IsInitialized)
			{
				updraftParticleSystem.Draw();
			}
		}

		/// <summary>
		///   AutoInitializes the particle system.
		/// </summary>
		public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager,
		                                    SpriteBatch spriteBatch)
		{
			// Full-screen settings. In split screen these drop to about half the particles and
			// under half the emission rate.
			var numParticles = 375;
			var emissionScale = 1.2f;

			sizeMin = 30;
			sizeMax = 45;
			if (GamerManager.Instance != null
			    && GamerManager.Instance.SplitScreen)
			{
				numParticles = 188;
				emissionScale = 0.5f;

				sizeMin = 40;
				sizeMax = 45;
			}

			// Initialize the sprite particle system.  The # Particles and Textures affect performance
			InitializeSpriteParticleSystem(cGraphicsDevice, cContentManager, numParticles, numParticles,
			                               ParticleTextures.SmokeTexture, spriteBatch);
			// Memory management is switched off, so the particle pool stays at the fixed count
			// given above.
			AutoMemoryManagerSettings.MemoryManagementMode = AutoMemoryManagerModes.None;

			/////////////////
			// Setup Callback Functions (Events)
			/////////////////
			LoadEvents();

			//////////////////
			// Setup the Emitter parameters
			//////////////////
			// Update Settings.  30UPS will update once every 33.3ms
			UpdatesPerSecond = 30;

			// Emit values below will be for: Particles Per Second
			Emitter.ParticlesPerSecond = emissionScale*MathHelper.Pi*thermalRadius*thermalHeight*0.75f*0.00055f;
		}

		/// <summary>
		///   LoadEvents.
		/// </summary>
		public void LoadEvents()
		{
			/////////////////
			// Setup Callback Functions (Events)
			/////////////////
			// Initialization Function that is called when each particle is Initialized
			ParticleInitializationFunction = InitializeParticleOnRing;

			// Particle "Every Time" events that trigger every Update for every active Particle
			ParticleEvents.RemoveAllEvents();
			// The particles move by their velocity alone, with no acceleration or external force
			// applied.
			ParticleEvents.AddEveryTimeEvent(UpdateParticlePositionUsingVelocity);
			ParticleEvents.AddEveryTimeEvent(UpdateParticleRotationUsingRotationalVelocity);
			ParticleEvents.AddEveryTimeEvent(UpdateColorBasedOnLifetime);
		}

		/// <summary>
		///   This function is called for each particle when it is being initialized.
		/// </summary>
		public void InitializeParticleOnRing(ThermalParticle cParticle)
		{
			// Orientation is the direction the Emitter is facing, which is where Particles Initially go towards
			Emitter.OrientationData.Orientation = Quaternion.Identity;

			// Set the Particle's lifetime (in seconds) This must be > 0
			cParticle.Lifetime = RandomNumber.Between(1.5f, 2f);

			// Position of the Particle
			cParticle.Position = DPSFHelper.PointOnSphere(RandomNumber.Between(0, MathHelper.Pi*2), 0, thermalRadius);
			// The orientation is reset to identity just above, so this transform leaves the
			// position unchanged. It still keeps points on the horizontal ring.
			cParticle.Position = Vector3.Transform(cParticle.Position, Emitter.OrientationData.Orientation);
			cParticle.Position += Emitter.PositionData.Position;

			// Increase the 'y' position to ensure no cut off from the floor
			if (RandomNumber.NextFloat() > 0.10f)
			{
				// About 90% of particles start somewhere up the lower three quarters of the
				// column. The rest stay at ground level.
				cParticle.Position.Y += RandomNumber.Between(0, thermalHeight*0.75f);
			}

			// Velocity of the Particle.
			cParticle.Velocity = Vector3.Zero;
			// Particles only rise. At 15 to 20 units per second over a 1.5 to 2 second life, each
			// climbs at most 40 units.
			cParticle.Velocity.Y = RandomNumber.Between(15, 20);

			// Size and rotation of the Particle
			cParticle.Size = RandomNumber.Between(sizeMin, sizeMax);
			cParticle.Rotation = RandomNumber.Between(0, MathHelper.Pi*2); // 0 rotation = straight up
			cParticle.RotationalVelocity = RandomNumber.Between(-MathHelper.Pi/4, MathHelper.Pi/4);

			// Setup transparency
			cParticle.Transparency = 0;
			// The random per-particle peak opacity lies between 96/255 (about 0.376) and 112/255
			// (about 0.439).
			cParticle.EndTransparency = RandomNumber.Between(MinEndTransparency, MaxEndTransparency);
		}

		/// <summary>
		///   This function is called for each particle every update to update the position using its velocity.
		/// </summary>
		protected void UpdateParticlePositionUsingVelocity(ThermalParticle cParticle, float fElapsedTimeInSeconds)
		{
			cParticle.Position += cParticle.Velocity*fElapsedTimeInSeconds;
		}

		/// <summary>
		///   This function is called for each particle every update to update the rotation.
		/// </summary>
		public void UpdateParticleRotationUsingRotationalVelocity(ThermalParticle cParticle, float fElapsedTimeInSeconds)
		{
			cParticle.Rotation += cParticle.RotationalVelocity*fElapsedTimeInSeconds;
		}

		/// <summary>
		///   This function is called for each particle every update to update the color based on its lifetime.
		/// </summary>
		public void UpdateColorBasedOnLifetime(ThermalParticle cParticle, float fElapsedTimeInSeconds)
		{
			// Calculate the color based on the Particle's normalized elapsed time (ranges from 0-1.0)
			var normElapsedTime = cParticle.NormalizedElapsedTime;

			// The global fade from FadeAlpha multiplies every particle's envelope, so setting it
			// to zero hides the system.
			var fadeModifier = fadeAlpha;

			// Fade the properties when we start and end our life
			if (normElapsedTime < 0.1f)
			{
				// Fade-in runs over the first 10% of life. For example, normElapsedTime 0.05 gives
				// half strength.
				fadeModifier *= normElapsedTime*10.0f;
			}
			else if (normElapsedTime > 0.75f)
			{
				// Fade-out runs over the last 25% of life. For example, normElapsedTime 0.875
				// gives 0.125 * 4 = 0.5.
				fadeModifier *= (1.0f - normElapsedTime)*4.0f;
			}

			cParticle.Transparency = cParticle.EndTransparency*fadeModifier;
		}

		/// <summary>
		///   Draw a single Sprite Particle using a Sprite Batch.
		/// </summary>
		protected override void DrawSprite(DPSFParticle Particle, SpriteBatch cSpriteBatch)
		{
			var particle = (ThermalParticle) Particle;

			// Convert the world space position to screen space
			var wspos = Vector3.Transform(particle.Position, View);

			// The position is used in view space, not projected. The perspective divide is left to
			// the effect's Projection, with View set to identity in SetEffectParameters.
			var position = new Vector2(wspos.X, wspos.Y);
			var spriteRect = new Rectangle(0, 0, Texture.Width, Texture.Height);
			// The negative Y scale flips the sprite, because view space has Y pointing up while
			// sprite space has Y pointing down.
			var scale = new Vector2(particle.Size/spriteRect.Width, -particle.Size/spriteRect.Height);
			var origin = new Vector2(spriteRect.Width/2, spriteRect.Height/2);

			// Draw the Particle
			cSpriteBatch.Draw(Texture,
			                  position,
			                  spriteRect,
			                  Color.White*particle.Transparency,
			                  particle.Rotation,
			                  origin,
			                  scale,
			                  SpriteEffects.None,
			                  wspos.Z);
		}

		/// <summary>
		///   This function allows your ParticleSystem to set any effect parameters for any particles it draws.
		///   Useful for Shader Effects.
		/// </summary>
		protected override void SetEffectParameters()
		{
			var basicEffect = Effect as AlphaTestEffect;
			if (basicEffect != null)
			{
				// Set the properties
				basicEffect.VertexColorEnabled = true;
				basicEffect.World = World;
				// Identity, because DrawSprite has already transformed positions by View.
				basicEffect.View = Matrix.Identity;
				basicEffect.Projection = Projection;
			}
		}

		#endregion
	}
}
