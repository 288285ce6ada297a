using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Jitter.Dynamics;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// Owns a contiguous run of instance containers holding the crate models, and tracks which
    /// crate is attached to the glider, which was last released and how many were delivered. The
    /// slot at index -1 means "none" for both the current and last released crate.
    /// </summary>
    class CrateManager
    {
        #region Crates

        /// <summary>
        /// The minimum time in seconds required between two successive releases of crates from the glider.
        /// </summary>
        const float MIN_TIME_BETWEEN_RELEASES = 1.5f;

        /// <summary>
        /// The maximum number of crates that can be active at any one time.
        /// </summary>
        const int MAX_ACTIVE_CRATES = 8;
        
        /// <summary>
        /// The collection of all crates in the game.
        /// </summary>
        List<Crate> crates;
        
        /// <summary>
        /// The index of the current crate in the crates collection.
        /// </summary>
        int currentCrateIndex;

        /// <summary>
        /// The index of the last crate that was released.
        /// </summary>
        int lastReleasedCrate;

        /// <summary>
        /// The count of crates that were delivered.
        /// </summary>
        int cratesDeliveredCount;

        /// <summary>
        /// The count of crates that were delivered.
        /// </summary>
        public int CratesDeliveredCount
        {
            get { return cratesDeliveredCount; }
            set { cratesDeliveredCount = value; }
        }

        /// <summary>
        /// The next possible release time for a crate.
        /// </summary>
        float nextPossibleReleaseTime;

        /// <summary>
        /// The index of the first crate in the the container list.
        /// </summary>
        int crateContainerStartIndex;
        
        /// <summary>
        /// The index of the last crate in the the container list.
        /// </summary>
        int crateContainerEndIndex;

        /// <summary>
        /// Whether the delivered crates should stop updating, in multiplayer mode for example.
        /// </summary>
        bool deactivateDeliveredCrates;

        /// <summary>
        /// The specified maximum active crates.
        /// </summary>
        int maxActiveCrates;

        /// <summary>
        /// The gamepad index of the player owning this manager.
        /// </summary>
        int owningPlayer;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CrateManager()
            : this(true, MAX_ACTIVE_CRATES, 0)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deactivateStoppedCrates">Whether crates should stop contributing to the game when delivered.</param>
        public CrateManager(bool deactivateStoppedCrates, int maxActiveCrates, int owningPlayer)
        {
            // When true, crates are built so that they stop contributing once delivered; the
            // default constructor passes true with eight crates for player 0.
            this.deactivateDeliveredCrates = deactivateStoppedCrates;
            this.maxActiveCrates = maxActiveCrates;
            this.owningPlayer = owningPlayer;
        }

        /// <summary>
        /// Used to load objects that would directly interact with the XNA Graphics system (UI Textures for example).
        /// Called once when the manager is added to the screen.
        /// </summary>
        public void LoadRenderContent(ContentManager content)
        {
            LoadRenderContent(content, null);
        }

        /// <summary>
        /// Used to load objects that would directly interact with the XNA Graphics system (UI Textures for example).
        /// Called once when the manager is added to the screen.
        /// </summary>
        public void LoadRenderContent(ContentManager content, string crateTextureFile)
        {
            // Add crate model instances to container
            crateContainerStartIndex = InstanceManager.Instance.ContainerList.Count;
            // The range of containers added here is recorded by the counts taken before and after,
            // so LoadContent, SubmitToRender and Unload must run after this call and see the same
            // range.
            InstanceManager.Instance.AddModelInstancesToList(content, "Models/Common/Crate", maxActiveCrates, Matrix.CreateScale(4.0f));
            crateContainerEndIndex = InstanceManager.Instance.ContainerList.Count;

            // Split-screen only: crates are hidden until required and may get their own diffuse
            // texture, so each player's crates can look different.
            if (GamerManager.Instance != null && GamerManager.Instance.SplitScreen)
            {
                for (int c = crateContainerStartIndex; c < crateContainerEndIndex; c++)
                {
                    InstanceContainer instanceContainer = InstanceManager.Instance.ContainerList[c];
                    instanceContainer.sceneObject.Visibility = ObjectVisibility.WhenRequired;

                    if (crateTextureFile != null)
                    {
                        foreach (RenderableMesh renderableMesh in instanceContainer.sceneObject.RenderableMeshes)
                        {
                            BaseMaterialEffect effect = renderableMesh.Effect as BaseMaterialEffect;
                            if (effect != null)
                            {
                                // The effect is cloned before the texture is swapped so the change
                                // applies only to this mesh and not to every object sharing the
                                // original effect.
                                Effect effectClone = effect.Clone();
                                (effectClone as BaseMaterialEffect).DiffuseMapTexture = content.Load<Texture2D>(crateTextureFile);
                                renderableMesh.Effect = effectClone;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Used to load objects that would directly interact with the XNA Graphics system (UI Textures for example).
        /// Called once when the manager is added to the screen.
        /// </summary>
        public void LoadContent()
        {
            // Create the required crates
            crates = new List<Crate>(maxActiveCrates);
            // One Crate is made per model instance, so the crate count equals the total instance
            // count across the container range, not necessarily maxActiveCrates.
            for (int containerindex = crateContainerStartIndex; containerindex < crateContainerEndIndex; containerindex++)
            {
                for (int inindex = 0; inindex < InstanceManager.Instance.ContainerList[containerindex].InstanceCount; inindex++)
                {
                    crates.Add(new Crate(containerindex, inindex, deactivateDeliveredCrates, owningPlayer));
                }
            }

            // All indices start at -1 (no crate attached, none released) and a negative release
            // time means no release cooldown is pending.
            currentCrateIndex = -1;
            lastReleasedCrate = -1;
            cratesDeliveredCount = 0;
            nextPossibleReleaseTime = -1.0f;
          
        }

        /// <summary>
        /// Used to load the content required for collison detection and response of the manager objects.
        /// </summary>
        public void LoadCollisionContent(RigidBody gliderBody)
        {
            // For each crate
            for (int i = 0; i < crates.Count; i++)
            {
                // Must follow LoadContent, which creates the crate list.
                crates[i].LoadCollisionContent(gliderBody);
            }
        }

        /// <summary>
        /// Used to submit the objects to be rendered to the game graphics pipeline.
        /// </summary>
        public void SubmitToRender()
        {
            InstanceManager.Instance.SubmitToRender(crateContainerStartIndex, crateContainerEndIndex);
        }

        /// <summary>
        /// Resets all required objects to their origin state (ready for a new context, level, track, etc.).
        /// </summary>
        public void Reset()
        {
            // Each crate
            for (int i = 0; i < crates.Count; i++)
            {
                Crate crate = crates[i];

                crate.Reset();

                // A zero scale matrix collapses the instance so a reset crate draws nothing until
                // it is attached and updated again.
                Matrix[] crateTransforms = InstanceManager.Instance.ContainerList[crate.InstanceContainerIndex].transforms;
                crateTransforms[crate.InstanceIndex] = Matrix.CreateScale(0.0f);
            }

            currentCrateIndex = -1;
            lastReleasedCrate = -1;
            cratesDeliveredCount = 0;
            nextPossibleReleaseTime = -1.0f;     
        }

        /// <summary>
        /// Frees content loaded that is no longer needed.
        /// </summary>
        public void Unload()
        {
            // Release the crates
            for (int i = 0; i < crates.Count; i++)
            {
                crates[i].Unload();
            }
            crates.Clear();
            crates = null;

            // Remove instances from container
            InstanceManager.Instance.ClearFromRender(crateContainerStartIndex, crateContainerEndIndex);
            InstanceManager.Instance.UnloadInstances(crateContainerStartIndex, crateContainerEndIndex);

        }

        /// <summary>
        /// Ensures there is a crate attached to the glider.
        /// </summary>
        public void EnsureCrateAttached(GameTime gameTime, Matrix gliderTransform, Jitter.Dynamics.RigidBody gliderBody)
        {
            // Does nothing when a crate is already attached or when every crate is visible, that
            // is, in use.
            if (currentCrateIndex == -1)
            {
                // Get the next available crate (listed in order from nose to tail)
                for (int i = 0; i < crates.Count; i++)
                {
                    if (crates[i].Visible == false)
                    {
                        currentCrateIndex = i;
                        break;
                    }
                }

                // Check there was a free crate
                if (currentCrateIndex == -1)
                {
                    // Just return if not
                    return;
                }

                // Attach the crate
                crates[currentCrateIndex].Attach(gliderBody, gliderTransform);
                // Clears any cooldown so the newly attached crate can be released as soon as the
                // action is pressed.
                nextPossibleReleaseTime = -1.0f;
            }
        }

        /// <summary>
        /// Attaches, detaches, and drags crates.
        /// </summary>
        public bool AttachAndReleaseCrates(GameTime gameTime, Vector3 gliderVelocity, Matrix gliderTransform,
            RigidBody gliderBody, bool actionPressed)
        {
            // Required
            int i;

            // If the crater would be released too early, don't allow this to be performed
            if (nextPossibleReleaseTime > 0 &&
                (float)gameTime.TotalGameTime.TotalSeconds < nextPossibleReleaseTime)
            {
                // While the cooldown runs nothing happens, not even attaching a new crate; e.g. a
                // release at 10.0 s blocks all action until 11.5 s.
                return false;
            }

            // Attaching and releasing never happen in the same call: a call that attaches a crate
            // returns false and ignores actionPressed.
            if (currentCrateIndex == -1)
            {
                // Get the next available crate (listed in order from nose to tail)
                for (i = 0; i < crates.Count; i++)
                {
                    if (crates[i].Visible == false)
                    {
                        currentCrateIndex = i;
                        break;
                    }
                }

                // Check there was a free crate
                if (currentCrateIndex == -1)
                {
                    // Just return if not
                    return false;
                }
                
                // Attach the crate
                crates[currentCrateIndex].Attach(gliderBody, gliderTransform);
                nextPossibleReleaseTime = -1.0f;
            }
            else
            {
                // If the action button was just pressed, detach the crate
                if (actionPressed)
                {
                    // If the release succeeded
                    if (crates[currentCrateIndex].Release(gliderTransform, gliderVelocity))
                    {
                        // Record what the last crate was
                        lastReleasedCrate = currentCrateIndex;
                        // Starts the 1.5 second cooldown from the moment of release.
                        nextPossibleReleaseTime = (float)gameTime.TotalGameTime.TotalSeconds + MIN_TIME_BETWEEN_RELEASES;
                        currentCrateIndex = -1;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Detaches the crate immediately.
        /// </summary>
        public void DetachCurrentCrate()
        {
            // Release the crate, replacing it with another
            if (currentCrateIndex != -1 && crates[currentCrateIndex].AttachedToGlider)
            {
                // Uses the parameterless Release and, unlike AttachAndReleaseCrates, sets no
                // cooldown.
                if (crates[currentCrateIndex].Release())
                {
                    // Record what the last crate was
                    lastReleasedCrate = currentCrateIndex;
                    currentCrateIndex = -1;
                }
            }
        }

        /// <summary>
        /// Gets a single time method to setup the camera to move with the crate when it is released.
        /// </summary>
        public GetFocusPositionCallback GetFocusPositionDelegate()
        {
            // No crate released
            if (lastReleasedCrate == -1 || !crates[lastReleasedCrate].Visible)
            {
                // Null when nothing was released yet or the last released crate has been hidden
                // again, so callers must handle a missing focus.
                return null;
            }

            return crates[lastReleasedCrate].FocusPositionDelegate;
        }

        /// <summary>
        /// Updates the crates.
        /// </summary>
        public void UpdateCrates(GameTime gameTime, Matrix gliderTransform)
        {
            // For each crate
            for (int i = 0; i < crates.Count; i++)
            {
                Crate crate = crates[i];

                // Only update the crate if it is visible
                if (crate.Visible == false) continue;

                // Update the crate
                crate.Update(gameTime, gliderTransform);

                // Update the container
                Matrix[] crateTransforms = InstanceManager.Instance.ContainerList[crate.InstanceContainerIndex].transforms;
                // Copies the physics body pose into the instance transform each frame so the
                // rendered crate follows the simulation.
                crateTransforms[crate.InstanceIndex] = crate.GetBodyTransform();

            }
        }

        /// <summary>
        /// Updates the crates in the result state after gliding ends.
        /// </summary>
        public bool UpdateCrateDelivery(GameTime gameTime, DeliveryCommon dc, out int totalScoreForDelivery)
        {
            bool deliveryMade = false;

            // Required
            totalScoreForDelivery = 0;

            // For each crate
            for (int i = 0; i < crates.Count; i++)
            {
                Crate crate = crates[i];

                // Check whether it is no longer being controlled
                if (crate.Visible == false) continue;
                if (crate.IsActive == false) continue;
                if (crate.AttachedToGlider == true) continue;
                if (crate.Delivered == true) continue;

                // Check whether the crate is now stopped
                bool crateStopped = (crate.Velocity.LengthSquared() < Crate.CRATE_DELIVERY_SPEED_SQUARED * 4.0f &&
                    crate.AngularVelocity.LengthSquared() < Crate.CRATE_DELIVERY_ANGULAR_SPEED_SQUARED * 4.0f);

                // Check with the delivery manager whether the movement has caused a delivery
                if (dc != null)
                {
                    int score = 0;
                    // A stopped crate is checked against the delivery areas in general; a
                    // still-moving crate counts only if it rests on a specific platform.
                    if (crateStopped)
                    {
                        // Check whether the crate stopped inside a delivery area
                        if (dc.CheckCrateDelivery(gameTime, crate, out score))
                        {
                            // Adjust score
                            cratesDeliveredCount++;
                            totalScoreForDelivery += score;
                            deliveryMade = true;
                        }
                    }
                    else
                    {
                        // Check whether the crate stuck on some intermediate platform
                        if (crate.OnPlatform != null && dc.CheckCrateDelivery(gameTime, crate, crate.OnPlatform, out score))
                        {
                            // Adjust score
                            cratesDeliveredCount++;
                            totalScoreForDelivery += score;
                            deliveryMade = true;
                        }
                    }
                }

                // Check whether it is waiting for delivery, but is not stuck
                if (!crate.Delivered && crate.OnPlatform == null)
                {
                    // Check whether it has fallen in the sea
                    if (crate.Position.Y <= 0.0f)
                    {
                        crate.IsActive = false;
                        // The sound position is converted from collision scale back to world
                        // scale.
                        SoundManager.Instance.PlayCue("CrateSplash", crate.Position * AvaGlide.INV_COLLISION_SCALE);
                    }
                    else
                    {
                        // Otherwise, check whether it has simply come to a stop but without delivery
                        if (crateStopped && crate.OnPlatform == null)
                        {
                            crate.IsActive = false;
                        }
                    }
                }
            }

            return deliveryMade;
        }

        #endregion
    }
}
