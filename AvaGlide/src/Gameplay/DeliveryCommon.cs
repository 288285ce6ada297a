/*
 * Manages the delivery target platforms of a challenge: it adds platform and pillar model
 * instances from the level's "Platform" locators, wraps them in Platform objects, and keeps the
 * shared instance transforms in step with each platform's state. Calls run in the order
 * LoadRenderContent, LoadContent, LoadCollisionContent, then Reset, UpdatePlatformLowerOutOfSight
 * and CheckCrateDelivery during play, and Unload last. Rendering, unloading and each Platform's
 * index lookups all rely on the half-open container range from platformContainerStartIndex up to
 * platformContainerEndIndex recorded at load. Most methods index platforms directly, so they need
 * LoadContent to have run and Unload not yet.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;
using Jitter;
using Jitter.Dynamics;
using Jitter.Collision;
using AvaGlide.Gameplay;
using AvaGlide.HUD;

namespace AvaGlide.Gameplay
{
    class DeliveryCommon
    {
        // The models to use to render our instances
        private static readonly string[] pillarModels = { "Models/Common/TargetPlatform", "Models/Common/TargetPillar" };

        /// <summary>
        /// Filled by LoadContent and set to null by Unload; GetNearestPlatformPosition is the only
        /// method that checks it for null.
        /// </summary>
        protected List<Platform> platforms;
        protected int platformCount;
        public int PlatformCount { get { return platformCount; } }

        // container start/end indices
        protected int platformContainerStartIndex, platformContainerEndIndex;

        /// <summary>
        /// Does nothing, so platforms stays null until LoadContent runs.
        /// </summary>
        public DeliveryCommon()
        {
        }

        /// <summary>
        /// Render content is used when this challenge is first loaded. 
        /// </summary>
        public virtual void LoadRenderContent(ContentManager content)
        {
            // record where our model instance containers start
            platformContainerStartIndex = InstanceManager.Instance.ContainerList.Count;

            // add the "deliver to" locations that are specified in the level file for this challenge
            int platformInstancesAdded = InstanceManager.Instance.AddMultipleModelInstancesToListFromLocators(content,
                                                                                                                pillarModels,
                                                                                                                ChallengeManager.Instance.GameItemLocators,
                                                                                                                "Platform",
                                                                                                                null,
                                                                                                                Matrix.CreateRotationX(MathHelper.PiOver2));

            // Integer division, so 10 instances give 5 platforms and an odd count drops the last
            // instance.
            platformCount = platformInstancesAdded / 2; // 2 locators per platform (platform and pillar)

            // record where our model instance containers end
            platformContainerEndIndex = InstanceManager.Instance.ContainerList.Count;
        }

        /// <summary>
        /// Load content puts all the challenge objects that were added by LoadRenderContent into the correct lists
        /// </summary>
        public virtual void LoadContent()
        {
            // The value passed here is only a capacity; the real length comes from the loop below.
            // Each platform keeps its container and instance index so Reset and
            // UpdatePlatformLowerOutOfSight can write back to that exact slot in ContainerList.
            platforms = new List<Platform>(platformCount);

            // build the list of platforms
            for (int container = platformContainerStartIndex; container < platformContainerEndIndex; ++container)
            {
                // Steps by 2, so only instances 0, 2, 4 and so on of each container become
                // platforms; a container holding 6 instances yields 3.
                for (int instance = 0; instance < InstanceManager.Instance.ContainerList[container].InstanceCount; instance += 2)
                {
                    platforms.Add(
                        new Platform(InstanceManager.Instance.ContainerList[container].transforms[instance], container, instance)
                        );
                }
            }
        }

        /// <summary>
        /// Needs LoadContent first; each Platform loads its own collision data.
        /// </summary>
        public virtual void LoadCollisionContent()
        {
            for (int platformIndex = 0; platformIndex < platforms.Count; ++platformIndex)
            {
                platforms[platformIndex].LoadCollisionContent();
            }
        }

        public virtual void SubmitToRender()
        {
            // add all instance containers that contain challenge objects to the
            // submit list
            InstanceManager.Instance.SubmitToRender(platformContainerStartIndex, platformContainerEndIndex);
        }

        /// <summary>
        /// Restores each platform and copies its restored transform back into the instance data,
        /// which undoes any lowering written by UpdatePlatformLowerOutOfSight.
        /// </summary>
        public virtual void Reset()
        {
            // reset each object in the list
            for (int platformIndex = 0; platformIndex < platforms.Count; ++platformIndex)
            {
                Platform platform = platforms[platformIndex];

                platform.Reset();

                // update matching transform in master instance container(this is where
                // the "real" transform is kept)
                InstanceManager.Instance.ContainerList[platform.InstanceContainerIndex].transforms[platform.InstanceIndex] = platform.Transform;

                // due to a bug in MOOZ, we need to update two instances at once atm
                if (platform.InstanceIndex + 1 >= InstanceManager.Instance.ContainerList[platform.InstanceContainerIndex].InstanceCount)
                {
                    // When InstanceIndex is the last slot of its container, the paired write goes
                    // to slot 0 of the next container, so that container must exist in
                    // ContainerList or the index is out of range.
                    InstanceManager.Instance.ContainerList[platform.InstanceContainerIndex + 1].transforms[0] = platform.Transform;
                }
                else
                {
                    InstanceManager.Instance.ContainerList[platform.InstanceContainerIndex].transforms[platform.InstanceIndex+1] = platform.Transform;
                }
            }
        }

        /// <summary>
        /// Platforms unload first, then their containers are removed from rendering and deleted
        /// using the same range recorded at load.
        /// </summary>
        public virtual void Unload()
        {
            for (int platformIndex = 0; platformIndex < platforms.Count; ++platformIndex)
            {
                platforms[platformIndex].Unload();
            }

            // After this, every method but GetNearestPlatformPosition would throw a
            // NullReferenceException until LoadContent runs again.
            platforms.Clear();
            platforms = null;

            // remove our instance containers from the submit list
            InstanceManager.Instance.ClearFromRender(platformContainerStartIndex, platformContainerEndIndex);

            // tell the instance manager to delete these instance containers
            InstanceManager.Instance.UnloadInstances(platformContainerStartIndex, platformContainerEndIndex);
        }

        /// <summary>
        /// Picks the nearest platform that has not yet received a crate. Returns false with
        /// position left at Vector3.Zero when platforms is null or every platform already has a
        /// crate.
        /// </summary>
        public bool GetNearestPlatformPosition(Vector3 fromPosition, out Vector3 position)
        {
            position = Vector3.Zero;

            if (platforms == null)
            {
                return false;
            }

            float minDistance = float.MaxValue;
            int nearestIndex = -1;

            for (int platformIndex = 0; platformIndex < platforms.Count; ++platformIndex)
            {
                // skip this platform if it already has a crate
                if (platforms[platformIndex].ReceivedCrate)
                {
                    continue;
                }

                // Squared length avoids a square root and keeps the same ordering; with the strict
                // less-than below, ties go to the lower index.
                float distance = (platforms[platformIndex].Position - fromPosition).LengthSquared();

                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestIndex = platformIndex;
                }
            }

            if (nearestIndex != -1)
            {
                position = platforms[nearestIndex].Position;
                return true;
            }

            return false;            
        }

        /// <summary>
        /// Advances every platform, then, for each one that has received a crate, is still visible
        /// and has LowerOutOfSightOffset below 1, writes its transform shifted on Y by that offset
        /// into both paired instances. For example, an offset of -250 draws the platform 250 units
        /// lower.
        /// </summary>
        public void UpdatePlatformLowerOutOfSight(GameTime gameTime)
        {
            for (int platformIndex = 0; platformIndex < platforms.Count; ++platformIndex)
            {
                Platform platform = platforms[platformIndex];

                platform.Update(gameTime);

                if (platform.ReceivedCrate && platform.LowerOutOfSightOffset < 1.0f && platform.Visible)
                {
                    Matrix finalTransform = platform.Transform;
                    // Only the translation changes; rotation and scale from platform.Transform are
                    // kept.
                    finalTransform.Translation = platform.Transform.Translation + new Vector3(0.0f, platform.LowerOutOfSightOffset, 0.0f);

                    InstanceManager.Instance.ContainerList[platform.InstanceContainerIndex].transforms[platform.InstanceIndex] = finalTransform;

                    finalTransform = platform.Transform;
                    finalTransform.Translation = platform.Transform.Translation + new Vector3(0.0f, platform.LowerOutOfSightOffset, 0.0f);

                    // due to a bug in MOOZ, we need to update two instances at once atm
                    if (platform.InstanceIndex + 1 >= InstanceManager.Instance.ContainerList[platform.InstanceContainerIndex].InstanceCount)
                    {
                        InstanceManager.Instance.ContainerList[platform.InstanceContainerIndex + 1].transforms[0] = finalTransform;
                    }
                    else
                    {
                        InstanceManager.Instance.ContainerList[platform.InstanceContainerIndex].transforms[platform.InstanceIndex + 1] = finalTransform;
                    }

                    // Once the offset reaches -1000 the platform is hidden, which also stops
                    // further writes for it because the branch above needs Visible.
                    if (platform.LowerOutOfSightOffset <= -1000.0f)
                    {
                        platform.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns at the first platform that gives a positive score. If none does,
        /// scoreForDelivery holds the last platform's non-positive result, or 0 when there are no
        /// platforms.
        /// </summary>
        public bool CheckCrateDelivery(GameTime gameTime, Crate checkCrate, out int scoreForDelivery)
        {
            scoreForDelivery = 0;

            for (int platformIndex = 0; platformIndex < platforms.Count; ++platformIndex)
            {
                if (CheckCrateDelivery(gameTime, checkCrate, platforms[platformIndex], out scoreForDelivery))
                {
                    return true;
                }
            }

            return false;
        }

        public bool CheckCrateDelivery(GameTime gameTime, Crate checkCrate, Platform platform, out int scoreForDelivery)
        {
            // Platform.CheckCrateDelivery supplies the score; only a positive score counts as a
            // delivery.
            scoreForDelivery = platform.CheckCrateDelivery(gameTime, checkCrate);

            // Sound cue tiers, checked highest first: 3000 and up plays PerfectDelivery, 1500 to
            // 2999 GoodDelivery, 750 to 1499 DecentDelivery, and 1 to 749 ADelivery, so a score of
            // 1800 plays GoodDelivery.
            if (scoreForDelivery > 0)
            {
                // combo handling
                if (scoreForDelivery >= 3000)
                {
                    SoundManager.Instance.PlayCue("PerfectDelivery");
                }
                else if (scoreForDelivery >= 1500)
                {
                    SoundManager.Instance.PlayCue("GoodDelivery");
                }
                else if (scoreForDelivery >= 750)
                {
                    SoundManager.Instance.PlayCue("DecentDelivery");
                }
                else
                {
                    SoundManager.Instance.PlayCue("ADelivery");
                }

                return true;
            }

            return false;
        }
    }
}
