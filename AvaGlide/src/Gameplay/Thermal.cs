/*
 * Models a rising-air column as an upright cylinder with a base position, radius and height. It
 * computes the lift a glider gets inside the column and drives a ground particle system and a
 * rotating spiral effect, whose visibility and opacity depend on the nearest camera. Distances are
 * measured in the horizontal plane and compared squared. The particle cut-off distances are chosen
 * once in the constructor and are shorter in split screen. LoadParticlesContent must run before
 * UpdateParticles, SetVisibilityForCamera or Unload, because those use the particle system it
 * creates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fentato.Engine;

namespace AvaGlide.Gameplay {
	class Thermal {
		/// <summary>
		/// Maximum lift returned by GetForceForGlider; it tapers to zero across the top quarter of
		/// the column.
		/// </summary>
		const float THERMAL_FORCE = 30.0f;
		public static Vector4 SpiralTint = Vector4.One;
		/// <summary>
		/// Spiral opacity swings around this base by plus or minus the variance, so the defaults
		/// give 0.101 to 0.301 before distance fading.
		/// </summary>
		public static float SpiralOpacityBase = 0.201f;
		public static float SpiralOpacityVariance = 0.1f;
		const float THERMAL_SPIRAL_OPACITY_RATE = 3.0f;

		/// <summary>
		/// The spiral is hidden beyond 1400 units and fades linearly over the last 200, from 1200
		/// onward.
		/// </summary>
		const float THERMAL_SPIRAL_OFF_DISTANCE = 1400.0f;
		const float THERMAL_SPIRAL_FADE_OVER = 200.0f;

		/// <summary>
		/// Particles fade between 875 and 975 units, or between 600 and 650 in split screen.
		/// </summary>
		const float THERMAL_PARTICLES_OFF_DISTANCE = 975.0f;
		const float THERMAL_PARTICLES_FADE_OVER = 100.0f;
		const float SPLITSCREEN_THERMAL_PARTICLES_OFF_DISTANCE = 650.0f;
		const float SPLITSCREEN_THERMAL_PARTICLES_FADE_OVER = 50.0f;

		/// <summary>
		/// Squared forms let per-frame checks compare squared distances without a square root, and
		/// the inverse fade widths turn the fade into a multiplication.
		/// </summary>
		const float THERMAL_SPIRAL_OFF_DISTANCE_SQUARED = THERMAL_SPIRAL_OFF_DISTANCE * THERMAL_SPIRAL_OFF_DISTANCE;
		const float THERMAL_SPIRAL_FADE_DISTANCE_SQUARED = (THERMAL_SPIRAL_OFF_DISTANCE - THERMAL_SPIRAL_FADE_OVER) * (THERMAL_SPIRAL_OFF_DISTANCE - THERMAL_SPIRAL_FADE_OVER);
		const float THERMAL_PARTICLES_OFF_DISTANCE_SQUARED = THERMAL_PARTICLES_OFF_DISTANCE * THERMAL_PARTICLES_OFF_DISTANCE;
		const float THERMAL_PARTICLES_FADE_DISTANCE_SQUARED = (THERMAL_PARTICLES_OFF_DISTANCE - THERMAL_PARTICLES_FADE_OVER) * (THERMAL_PARTICLES_OFF_DISTANCE - THERMAL_PARTICLES_FADE_OVER);
		const float SPLITSCREEN_THERMAL_PARTICLES_OFF_DISTANCE_SQUARED = SPLITSCREEN_THERMAL_PARTICLES_OFF_DISTANCE * SPLITSCREEN_THERMAL_PARTICLES_OFF_DISTANCE;
		const float SPLITSCREEN_THERMAL_PARTICLES_FADE_DISTANCE_SQUARED = (SPLITSCREEN_THERMAL_PARTICLES_OFF_DISTANCE - SPLITSCREEN_THERMAL_PARTICLES_FADE_OVER) * (SPLITSCREEN_THERMAL_PARTICLES_OFF_DISTANCE - SPLITSCREEN_THERMAL_PARTICLES_FADE_OVER);
		const float INV_THERMAL_PARTICLES_FADE_OVER = 1.0f / THERMAL_PARTICLES_FADE_OVER;
		const float SPLITSCREEN_INV_THERMAL_PARTICLES_FADE_OVER = 1.0f / SPLITSCREEN_THERMAL_PARTICLES_FADE_OVER;

		private Matrix world;
		private float thermalOpacity;
		private float randomOffset;

		private Vector3 position;
		private float radius;
		private float radiusSquared;
		private float height;
		private float inverseHeight;

		private DPSF.ParticleSystems.GroundThermalParticleSystem particles;

		private BoundingBox bounds;

		private float thermalParticlesOffDistance;
		private float thermalParticlesOffDistanceSquared;
		private float thermalParticlesFadeDistanceSquared;
		private float invThermalParticlesFadeOver;

		private bool inFrustum;

		public Matrix World {
			get { return world; }
		}

		public float ThermalOpacity {
			get { return thermalOpacity; }
		}

		public bool InFrustum {
			get { return inFrustum; }
		}

		public float Height {
			get { return height; }
		}

		public Vector3 Position {
			get { return position; }
		}

		public float Radius {
			get { return radius; }
		}
		float[] fadeForCameras = new float[2];

		public Thermal(Vector3 position, float radius, float height) {
			this.position = position;
			this.radius = radius;
			this.radiusSquared = radius * radius;
			this.height = height;
			this.inverseHeight = 1.0f / height;

			// Create my bounding box
			Vector3 min = position;
			// The box covers the cylinder's footprint horizontally and rises from the base
			// position by the height; the frustum tests use it.
			min.X -= radius;
			min.Z -= radius;

			Vector3 max = position;
			max.X += radius;
			max.Y += height;
			max.Z += radius;

			this.bounds = new BoundingBox(min, max);

			// Calculate my particle system's off distance
			this.thermalParticlesOffDistance = THERMAL_PARTICLES_OFF_DISTANCE;
			this.thermalParticlesOffDistanceSquared = THERMAL_PARTICLES_OFF_DISTANCE_SQUARED;
			this.thermalParticlesFadeDistanceSquared = THERMAL_PARTICLES_FADE_DISTANCE_SQUARED;
			this.invThermalParticlesFadeOver = INV_THERMAL_PARTICLES_FADE_OVER;
			// Split screen is read only here, so a later change does not affect a thermal that
			// already exists.
			if (GamerManager.Instance != null && GamerManager.Instance.SplitScreen) {
				this.thermalParticlesOffDistance = SPLITSCREEN_THERMAL_PARTICLES_OFF_DISTANCE;
				this.thermalParticlesOffDistanceSquared = SPLITSCREEN_THERMAL_PARTICLES_OFF_DISTANCE_SQUARED;
				this.thermalParticlesFadeDistanceSquared = SPLITSCREEN_THERMAL_PARTICLES_FADE_DISTANCE_SQUARED;
				this.invThermalParticlesFadeOver = SPLITSCREEN_INV_THERMAL_PARTICLES_FADE_OVER;
			}

			// Starts as visible until a camera test says otherwise.
			this.inFrustum = true;
		}

		public void LoadParticlesContent(ContentManager content) {
			// Create the particle system for the thermal
			this.particles = new DPSF.ParticleSystems.GroundThermalParticleSystem(null);
			this.particles.thermalRadius = this.radius;
			this.particles.thermalHeight = this.height;
			RenderManager.Instance.ParticleSystemManager.AddParticleSystem(this.particles);
			this.particles.AutoInitialize(RenderManager.Instance.Graphics.GraphicsDevice, content, RenderManager.Instance.ParticlesSpriteBatch);
			this.particles.Emitter.PositionData.Position = position;

			// Initial world matrix; UpdateParticles replaces it with a Y-axis rotation and a
			// (radius, height, radius) scale once a camera sees the thermal within range.
			this.world = Matrix.CreateScale(radius, radius, height) * Matrix.CreateRotationX(-MathHelper.Pi/2.0f) * Matrix.CreateTranslation(this.position.X, this.position.Y, this.position.Z); ;
			// Per-thermal time offset so that spirals do not rotate and pulse in step.
			this.randomOffset = PseudoRandom.NextFloat() * 1000.0f;
			this.thermalOpacity = SpiralOpacityBase;
		}

		public void UnloadContent() {
		}

		/// <summary>
		/// Lift is positive only when the glider is strictly between the base and the top and
		/// horizontally within the radius, edge included; otherwise it returns 0 and sets
		/// portionToThermalCentre to 1.
		/// </summary>
		public float GetForceForGlider(Vector3 gliderPosition, out float portionToThermalCentre) {
			Vector2 toGlider = Vector2.Zero;
			float distanceSquared;
			float force = 0.0f;

			// Distance below the top of the column; a positive value means the glider can still
			// climb.
			float gliderHeight = this.position.Y + this.height - gliderPosition.Y;


			toGlider.X = gliderPosition.X - this.position.X;
			toGlider.Y = gliderPosition.Z - this.position.Z;

			distanceSquared = toGlider.LengthSquared();
			portionToThermalCentre = 1.0f;

			if (gliderHeight > 0.0f && gliderHeight < this.height && distanceSquared <= this.radiusSquared) {
				// We can glide higher, and we are inside the radius
				float heightPortion = gliderHeight * this.inverseHeight;
				// Horizontal distance as a fraction of the radius, from 0 at the centre to 1 at
				// the edge; 60 units out in a radius-100 thermal gives 0.6.
				portionToThermalCentre = (float)Math.Sqrt(distanceSquared) / this.radius;

				force = THERMAL_FORCE;
				// In the top quarter the force ramps down linearly to 0 at the top; height 400
				// with the glider 50 below the top gives heightPortion 0.125 and force 15.
				if (heightPortion < 0.25f) {
					force = MathHelper.Lerp(0.0f, force, heightPortion * 4.0f);
				}
			}

			return force;
		}

		/// <summary>
		/// All distance decisions use the horizontally closest non-null camera, and the cameras
		/// present are counted. With no cameras the distance stays at float.MaxValue, so the
		/// particles are hidden and inFrustum becomes false.
		/// </summary>
		public void UpdateParticles(GameTime gameTime, BaseCamera[] cameras) {
			float closestCameraDistanceSquared = float.MaxValue;
			int existingCameraCount = 0;

			foreach (BaseCamera cam in cameras) {
				if (cam != null) {
					Vector2 toCameraPosition = Vector2.Zero;
					float cameraDistanceSquared;

					toCameraPosition.X = cam.Position.X - this.position.X;
					toCameraPosition.Y = cam.Position.Z - this.position.Z;

					cameraDistanceSquared = toCameraPosition.LengthSquared();

					if (cameraDistanceSquared < closestCameraDistanceSquared) {
						closestCameraDistanceSquared = cameraDistanceSquared;
					}

					existingCameraCount++;
				}
			}

			bool intersecting = AnyCameraFrustumsIntersect(cameras);

			// Particles simulate only when some frustum touches the box and the nearest camera is
			// inside the cut-off, so off-screen or distant thermals skip the particle update.
			if (closestCameraDistanceSquared < this.thermalParticlesOffDistanceSquared && intersecting) {
				UpdateParticlesForCameraDistance(gameTime, closestCameraDistanceSquared);
			} else {
				this.particles.Visible = false;
			}

			if (intersecting) {
				if (closestCameraDistanceSquared > THERMAL_SPIRAL_OFF_DISTANCE_SQUARED) {
					this.thermalOpacity = 0.0f;
				} else {
					// The spiral turns π/3 radians per second, one full turn every 6 seconds.
					this.world = Matrix.CreateScale(this.radius, this.height, this.radius) * Matrix.CreateRotationY(((float)(gameTime.TotalGameTime.TotalSeconds + randomOffset) * MathHelper.Pi / 3.0f)) * Matrix.CreateTranslation(this.position.X, this.position.Y, this.position.Z); ;
					// Opacity pulses with the same 6-second period as the rotation.
					this.thermalOpacity = (float)Math.Sin((gameTime.TotalGameTime.TotalSeconds + randomOffset) * Math.PI / 3.0);
					this.thermalOpacity = Thermal.SpiralOpacityBase + this.thermalOpacity * Thermal.SpiralOpacityVariance;

					// Beyond 1200 units opacity is scaled down linearly; at 1300 units it is
					// multiplied by (1400-1300)/200 = 0.5.
					if (closestCameraDistanceSquared > THERMAL_SPIRAL_FADE_DISTANCE_SQUARED) {
						float offDistanceFromFadeStart = THERMAL_SPIRAL_OFF_DISTANCE - (float)Math.Sqrt(closestCameraDistanceSquared);
						this.thermalOpacity *= offDistanceFromFadeStart / THERMAL_SPIRAL_FADE_OVER;
					}
				}

				// With one camera the intersection result is the frustum state. With several
				// cameras inFrustum is left unchanged here, and SetVisibilityForCamera sets it per
				// camera.
				if (existingCameraCount == 1) {
					this.inFrustum = true;
					return;
				}
			} else {
				// When nothing intersects, the spiral's world matrix and opacity keep their last
				// values.
				this.inFrustum = false;
			}
		}

		/// <summary>
		/// True if the frustum of any non-null camera touches the bounds; null entries are skipped.
		/// </summary>
		private bool AnyCameraFrustumsIntersect(BaseCamera[] cameras) {
			foreach (BaseCamera cam in cameras) {
				if (cam != null && cam.Frustum.Intersects(this.bounds)) {
					return true;
				}
			}

			return false;
		}

		private void UpdateParticlesForCameraDistance(GameTime gameTime, float toCameraDistanceSquared) {
			// Alpha falls linearly from 1 at the fade start to 0 at the cut-off; in single screen
			// at 925 units it is (975-925)*0.01 = 0.5. The caller keeps the distance below the
			// cut-off, so alpha stays positive.
			if (toCameraDistanceSquared >= this.thermalParticlesFadeDistanceSquared) {
				// Get the fade
				float offDistanceFromFadeStart = this.thermalParticlesOffDistance - (float)Math.Sqrt(toCameraDistanceSquared);
				float fadePercent = offDistanceFromFadeStart * this.invThermalParticlesFadeOver;

				// Fade the particle system
				this.particles.FadeAlpha = fadePercent;
			} else {
				// Fade the particle system
				this.particles.FadeAlpha = 1.0f;
			}

			// Turn it on
			this.particles.Visible = true;

			// Update it
			this.particles.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
		}

		/// <summary>
		/// Sets inFrustum and particle visibility for one camera without advancing the simulation;
		/// cam must be non-null.
		/// </summary>
		public void SetVisibilityForCamera(BaseCamera cam) {
			Vector2 toCameraPosition = Vector2.Zero;
			float cameraDistanceSquared;

			toCameraPosition.X = cam.Position.X - this.position.X;
			toCameraPosition.Y = cam.Position.Z - this.position.Z;

			cameraDistanceSquared = toCameraPosition.LengthSquared();

			this.inFrustum = cam.Frustum.Intersects(this.bounds);

			if (cameraDistanceSquared < this.thermalParticlesOffDistanceSquared && this.inFrustum) {
				this.particles.Visible = true;
				return;
			}

			this.particles.Visible = false;
		}

		/// <summary>
		/// Removes all live particles and unregisters the system; afterward the thermal cannot
		/// update or set visibility, because particles is null.
		/// </summary>
		public void Unload() {
			this.particles.RemoveAllParticles();
			RenderManager.Instance.ParticleSystemManager.RemoveParticleSystem(this.particles);
			this.particles = null;
		}
	}
}
