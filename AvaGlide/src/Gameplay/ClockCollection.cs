/*
 * Tracks the collectible clocks placed from the challenge's "Clock" locators. Their drawable
 * instances live in a contiguous range of InstanceManager containers. LoadRenderContent must run
 * first to record that range and the instance count. LoadContent then builds one Clock per
 * instance and remembers its container and instance indices, so later updates can write straight
 * into the shared transform arrays. CheckClocksPassed marks a clock as collected by dropping its
 * Scale just below 1, which the update methods treat as the start of a shrink-and-fly-to-glider
 * animation that ends with the clock hidden.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Fentato.Engine;

namespace AvaGlide.Gameplay {
	class ClockCollection {
		/// <summary>
		/// Seconds of time awarded per collected clock; GetMaxTimeAdded multiplies it by the clock
		/// count.
		/// </summary>
		const float TIME_PER_CLOCK = 30.0f;
		const float CLOCK_SCALE = 1.1f;
		const float CLOCK_ROTATION_SPEED = 3.0f;
		/// <summary>
		/// Seconds for a clock to shrink from just under full size to zero, since Scale drops by
		/// elapsed/0.66 each update.
		/// </summary>
		const float CLOCK_SHRINK_TIME = 0.66f;
		
		List<Clock> clocks;
		int clockCount;
		/// <summary>
		/// Half-open range [start, end) of container indices, filled by LoadRenderContent and
		/// reused by submit, clear and unload.
		/// </summary>
		int clockContainerStartIndex;
		int clockContainerEndIndex;

		public ClockCollection() {
		}

		public void LoadRenderContent(ContentManager content) {
			// Containers added by the next call land after the current count, so the counts before
			// and after the call bound this collection's range.
			this.clockContainerStartIndex = InstanceManager.Instance.ContainerList.Count;
			this.clockCount = InstanceManager.Instance.AddModelInstancesToListFromLocators(content, "Models/Common/Stopwatch", ChallengeManager.Instance.GameItemLocators, "Clock", null, Matrix.CreateRotationX(MathHelper.PiOver2));
			this.clockContainerEndIndex = InstanceManager.Instance.ContainerList.Count;
		}

		public void LoadContent(ContentManager content) {
			this.clocks = new List<Clock>(this.clockCount);

			for (int i = this.clockContainerStartIndex; i < this.clockContainerEndIndex; ++i) {
				for (int j = 0; j < InstanceManager.Instance.ContainerList[i].InstanceCount; ++j) {
					Matrix transform = InstanceManager.Instance.ContainerList[i].transforms[j];
					Vector3 scale;
					Vector3 position;
					Quaternion qRot;
					transform.Decompose(out scale, out qRot, out position);

					// Keeps the locator's original world transform as the home position for Reset
					// and the animation; the value passed is the transform's X scale enlarged by
					// 10 percent.
					this.clocks.Add(new Clock(transform, scale.X * CLOCK_SCALE, i, j));
				}
			}
		}

		public void SubmitToRender() {
			InstanceManager.Instance.SubmitToRender(this.clockContainerStartIndex, this.clockContainerEndIndex);
		}

		public void Unload() {
			// The list is nulled here, so Reset, updates and queries must not run again until
			// LoadContent rebuilds it.
			this.clocks.Clear();
			this.clocks = null;

			InstanceManager.Instance.ClearFromRender(this.clockContainerStartIndex, this.clockContainerEndIndex);
			InstanceManager.Instance.UnloadInstances(this.clockContainerStartIndex, this.clockContainerEndIndex);
		}

		public void Reset() {
			for (int i = 0; i < this.clocks.Count; ++i) {
				this.clocks[i].Visible = true;
				this.clocks[i].Scale = 1.0f;

				// Writes through a reference into the shared container array, so the renderer sees
				// the restored transform directly.
				ref Matrix transform = ref InstanceManager.Instance.ContainerList[this.clocks[i].InstanceContainerIndex].transforms[this.clocks[i].InstanceIndex];
				transform = this.clocks[i].Transform;
			}
		}

		public void UpdateScalesAndRotations(GameTime gameTime, Matrix gliderTransform) {
			double secondsTotal = gameTime.TotalGameTime.TotalSeconds;
			// Bob term with amplitude 0.05 and a period of about 1.26 seconds (2π/5), added to the
			// size factor below.
			float verticalMovement = (float)Math.Sin(secondsTotal * 5.0) * 0.05f;

			for (int i = 0; i < this.clocks.Count; ++i) {

				Clock clock = this.clocks[i];
				if (clock.Visible) {
					// Update Scale
					if (clock.Scale < 1.0f) {
						// Scale DOWN!
						clock.Scale -= (float)gameTime.ElapsedGameTime.TotalSeconds / CLOCK_SHRINK_TIME;
						// Reaching zero hides the clock; this frame still submits a zero-size
						// transform, and later frames skip the clock.
						if (clock.Scale < 0.0f) {
							clock.Scale = 0.0f;
							clock.Visible = false;
						}
					}

					// Submit my updated transform
					ref Matrix transform = ref InstanceManager.Instance.ContainerList[clock.InstanceContainerIndex].transforms[clock.InstanceIndex];
					// Scale doubles as animation progress: at 1 the clock sits at its own
					// position, and at 0 it reaches a point 2 units above and 5 units ahead of the
					// glider. At 0.5 it is halfway between.
					Vector3 translation = Vector3.Lerp(gliderTransform.Translation + gliderTransform.Up * 2.0f - gliderTransform.Backward * 5.0f, clock.Transform.Translation, clock.Scale);

					// The angle spins at 3 radians per second, offset by the clock index so clocks
					// don't turn in step, plus a term that grows as Scale falls; the size
					// multiplies Scale by the base factor, the bob and the original M11.
					CollectorCommon.RotateYScaleTranslate(secondsTotal * CLOCK_ROTATION_SPEED + (double)i + (1.0f - clock.Scale) * gameTime.ElapsedGameTime.TotalSeconds * 250.0, clock.Scale * (0.975f + verticalMovement + clock.Transform.M11), translation, ref transform);
				}
			}
		}

		public void UpdateScalesAndRotations(GameTime gameTime, Matrix[] gliderTransforms) {
			double secondsTotal = gameTime.TotalGameTime.TotalSeconds;
			float verticalMovement = (float)Math.Sin(secondsTotal * 5.0) * 0.05f;

			for (int i = 0; i < this.clocks.Count; ++i) {

				Clock clock = this.clocks[i];
				if (clock.Visible) {
					Matrix transform = clock.Transform;
					Vector3 translation = transform.Translation;

					// Update Scale
					if (clock.Scale < 1.0f) {
						// Scale DOWN!
						clock.Scale -= (float)gameTime.ElapsedGameTime.TotalSeconds / CLOCK_SHRINK_TIME;
						if (clock.Scale < 0.0f) {
							clock.Scale = 0.0f;
							clock.Visible = false;
						} else {
							// Split-screen variant: a shrinking clock flies toward whichever
							// glider is nearest its original position by squared distance;
							// gliderTransforms needs at least one entry, because index 0 is read
							// even when the loop finds none.
							float nearestDistanceSquared = float.MaxValue;
							int nearestGlider = 0;
							for (int j = 0; j < gliderTransforms.Length; ++j) {
								float distanceSquared = Vector3.DistanceSquared(gliderTransforms[j].Translation, clock.Transform.Translation);
								if (distanceSquared < nearestDistanceSquared) {
									nearestGlider = j;
									nearestDistanceSquared = distanceSquared;
								}
							}

							translation = Vector3.Lerp(gliderTransforms[nearestGlider].Translation + gliderTransforms[nearestGlider].Up * 2.0f - gliderTransforms[nearestGlider].Backward * 5.0f, clock.Transform.Translation, clock.Scale);
						}
					}

					// Submit my updated transform
					ref Matrix containerTransform = ref InstanceManager.Instance.ContainerList[clock.InstanceContainerIndex].transforms[clock.InstanceIndex];

					// When Scale is clamped to zero here, the translation stays at the clock's own
					// position for that final zero-size transform.
					CollectorCommon.RotateYScaleTranslate(secondsTotal * CLOCK_ROTATION_SPEED + (double)i + (1.0f - clock.Scale) * gameTime.ElapsedGameTime.TotalSeconds * 250.0, clock.Scale * (0.975f + verticalMovement + clock.Transform.M11), translation, ref containerTransform);
				}
			}
		}

		public void CheckClocksPassed(Vector3 previousGliderPosition, Vector3 correctedGliderPosition, out float timeToAdd) {
			timeToAdd = 0.0f;
			for (int i = 0; i < this.clocks.Count; ++i) {
				Clock clock = this.clocks[i];
				// Only full-size visible clocks count, so a clock that is already shrinking can't
				// be collected twice.
				if (clock.Visible && clock.Scale >= 1.0f) {
					if (clock.Passed(previousGliderPosition, correctedGliderPosition)) {
						SoundManager.Instance.PlayCue("StarCollected");
						// Every clock passed in the same step adds to the total, so two clocks
						// give 60 seconds.
						timeToAdd += ClockCollection.TIME_PER_CLOCK;
						// Setting Scale just below 1 starts the shrink in UpdateScalesAndRotations
						// and blocks further collection of this clock.
						clock.Scale = 0.9999f;
					}
				}
			}
		}

		public Clock NearestVisibleClock(Vector3 toPosition) {
			float nearestDistanceSquared = float.MaxValue;
			int nearestIndex = -1;
			for (int i = 0; i < this.clocks.Count; ++i) {
				Clock clock = this.clocks[i];
				if (clock.Visible) {
					float distanceSquared = (toPosition - clock.Position).LengthSquared();
					if (distanceSquared < nearestDistanceSquared) {
						nearestDistanceSquared = distanceSquared;
						nearestIndex = i;
					}
				}
			}
			// Returns null when no clock is visible, and also when the collection is empty.
			if (nearestIndex == -1) {
				return null;
			}

			return this.clocks[nearestIndex];
		}

		public float GetMaxTimeAdded() {
			// Upper bound if every clock is collected, e.g. 8 clocks give 240 seconds.
			return (float)this.clocks.Count * TIME_PER_CLOCK;
		}
	}
}
