/*
 * Gives every delivery platform two extra coloured copies, one per player. LoadRenderContent must
 * run before LoadContent: it appends a blue range and an orange range of instance containers to
 * the shared InstanceManager list and records where each range starts and ends. LoadContent then
 * walks those ranges to pair each platform with one instance from each. The copies start hidden at
 * zero scale, and Reset hides them again. Rendering and unloading handle both ranges as well as
 * the base content. Two queries count a player's deliveries and find the nearest platform that
 * player has not yet delivered to.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
    class DeliveryBattleCommon : DeliveryCommon
        {
        public DeliveryBattleCommon()
        {
            // Index 0 is player one and index 1 is player two. Each start/end pair marks a
            // half-open range [start, end) in InstanceManager.Instance.ContainerList.
            claimedPlatformsContainerStartIndices = new int[2];
            claimedPlatformsContainerEndIndices = new int[2];
        }

        int[] claimedPlatformsContainerStartIndices;
        int[] claimedPlatformsContainerEndIndices;

            static readonly string playerPlatformModel = "Models/Common/TargetPlatform";

            static readonly string playerOneTexture = "Models/Common/TargetPlatform_Diffuse_Blue";
            static readonly string playerTwoTexture = "Models/Common/TargetPlatform_Diffuse_Orange";

        public override void LoadRenderContent(ContentManager content)
        {
            base.LoadRenderContent(content);

            for (int i = 0; i < 2; ++i)
            {
                // The current list length is the index the next added container will get, so start
                // and end enclose exactly the containers added by the call below.
                claimedPlatformsContainerStartIndices[i] = InstanceManager.Instance.ContainerList.Count;

                // Runs once per player, so each player gets a full set of platform instances at
                // every "Platform" locator, rotated a quarter turn about X.
                InstanceManager.Instance.AddModelInstancesToListFromLocators(content, playerPlatformModel, ChallengeManager.Instance.GameItemLocators, "Platform", null, Matrix.CreateRotationX(MathHelper.PiOver2));
                claimedPlatformsContainerEndIndices[i] = InstanceManager.Instance.ContainerList.Count;

                if (i == 0)
                {
                    //player one
                    ReplaceTexturesInContainers(claimedPlatformsContainerStartIndices[i], claimedPlatformsContainerEndIndices[i], content.Load<Texture2D>(playerOneTexture)); 
                }
                else
                {
                    //player two
                    ReplaceTexturesInContainers(claimedPlatformsContainerStartIndices[i], claimedPlatformsContainerEndIndices[i], content.Load<Texture2D>(playerTwoTexture)); 
                }
            }
        }

        /// <summary>
        /// For every mesh in [containerStartIndex, containerEndIndex) whose effect is a
        /// BaseMaterialEffect, swaps in a copy of that effect with the new diffuse map. Meshes with
        /// other effect types keep their effect.
        /// </summary>
        void ReplaceTexturesInContainers(int containerStartIndex, int containerEndIndex, Texture2D replacementTexture)
        {
            for (int i = containerStartIndex; i < containerEndIndex; ++i)
            {
                InstanceContainer container = InstanceManager.Instance.ContainerList[i];
                foreach (var renderableMesh in container.sceneObject.RenderableMeshes)
                {
                    SynapseGaming.LightingSystem.Effects.BaseMaterialEffect material
                        = renderableMesh.Effect as SynapseGaming.LightingSystem.Effects.BaseMaterialEffect;

                    if (material != null)
                    {
                        // Cloning leaves the original effect object unchanged, so the new texture
                        // reaches only the meshes reassigned here.
                        Effect effect = material.Clone();
                        (effect as SynapseGaming.LightingSystem.Effects.BaseMaterialEffect).DiffuseMapTexture =
                            replacementTexture;
                            renderableMesh.Effect = effect;
                    }
                }
            }
        }

        public override void LoadContent()
        {
            // Each player has a cursor (container index, instance index) into that player's copy
            // containers. It starts at the first instance recorded by LoadRenderContent.
            int[] baseContainerIndices = new int[2];
            int[] indices = new int[2];
            for (int i = 0; i < 2; ++i)
            {
                baseContainerIndices[i] = claimedPlatformsContainerStartIndices[i];
                indices[i] = 0;
            }

            platforms = new List<Platform>(platformCount);

            for (int containerIndex = platformContainerStartIndex; containerIndex < platformContainerEndIndex; ++containerIndex)
            {
                // Steps by two, so only instances 0, 2, 4 and so on become platforms; a container
                // of 5 instances yields 3.
                for (int instanceIndex = 0; instanceIndex < InstanceManager.Instance.ContainerList[containerIndex].InstanceCount; instanceIndex += 2)
                {
                    platforms.Add(new BattlePlatform(InstanceManager.Instance.ContainerList[containerIndex].transforms[instanceIndex],
                        containerIndex, instanceIndex, baseContainerIndices, indices));

                    // Each player cursor moves one instance per platform and rolls to the next
                    // container at the end. With 3 instances the cursor goes (c,0), (c,1), (c,2),
                    // then (c+1,0).
                    for (int i = 0; i < 2; ++i)
                    {
                        indices[i]++;
                        if (indices[i] >= InstanceManager.Instance.ContainerList[baseContainerIndices[i]].InstanceCount)
                        {
                            baseContainerIndices[i]++;
                            indices[i] = 0;
                        }
                    }
                }
            }

            // A zero-scale transform collapses each coloured copy to a point, so none of them
            // shows.
            for (int i = 0; i < 2; ++i)
            {
                for (int j = 0; j < platforms.Count; ++j)
                {
                    BattlePlatform battlePlatform = platforms[j] as BattlePlatform;
                    InstanceManager.Instance.ContainerList[battlePlatform.PlayerInstanceContainerIndex[i]].transforms[battlePlatform.PlayerInstanceIndex[i]] = Matrix.CreateScale(0.0f);
                }
            }
        }

        public override void LoadCollisionContent()
        {
            base.LoadCollisionContent();
        }

        public override void SubmitToRender()
        {
            InstanceManager.Instance.SubmitToRender(claimedPlatformsContainerStartIndices[0], claimedPlatformsContainerEndIndices[0]);
            InstanceManager.Instance.SubmitToRender(claimedPlatformsContainerStartIndices[1], claimedPlatformsContainerEndIndices[1]);

            base.SubmitToRender();
        }

        public override void Unload()
        {
            base.Unload();

            // The range is removed from rendering before its instances are unloaded.
            for (int i = 0; i < 2; ++i)
            {
                InstanceManager.Instance.ClearFromRender(claimedPlatformsContainerStartIndices[i], claimedPlatformsContainerEndIndices[i]);
                InstanceManager.Instance.UnloadInstances(claimedPlatformsContainerStartIndices[i], claimedPlatformsContainerEndIndices[i]);
            }
        }

        public override void Reset()
        {
            base.Reset();
            for (int i = 0; i < 2; ++i)
            {
                for (int j = 0; j < platforms.Count; ++j)
                {
                    BattlePlatform battlePlatform = platforms[j] as BattlePlatform;
                    InstanceManager.Instance.ContainerList[battlePlatform.PlayerInstanceContainerIndex[i]].transforms[battlePlatform.PlayerInstanceIndex[i]] = Matrix.CreateScale(0.0f);
                }
            }
        }

        /// <summary>
        /// Only platforms with ReceivedCrate set and a non-null crate whose OwningPlayer matches
        /// are counted.
        /// </summary>
        public int GetDeliveryCountForPlayer(int player)
        {
            int count = 0;
            for (int i = 0; i < platforms.Count; ++i)
            {
                Platform platform = platforms[i];
                if (platform.ReceivedCrate)
                {
                    if (platform.CrateReceived != null)
                    {
                        if (platform.CrateReceived.OwningPlayer == player)
                        {
                            count += 1;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Returns false, with position left at Vector3.Zero, when platforms is null or every
        /// platform already holds this player's crate.
        /// </summary>
        public bool GetNearestPlatformPosition(Vector3 fromPosition, int player, out Vector3 position)
        {
            position = Vector3.Zero;
            if (platforms == null)
            {
                return false;
            }

            float minDistanceSquared = float.MaxValue;
            int nearestPlatformIdx = -1;
            for (int i = 0; i < platforms.Count; ++i)
            {
                // Empty platforms and platforms holding the other player's crate both remain
                // candidates.
                if (!platforms[i].ReceivedCrate || platforms[i].CrateReceived == null || platforms[i].CrateReceived.OwningPlayer != player)
                {
                    // Squared distances avoid a square root. Because of the strict comparison, the
                    // first of several equally near platforms wins.
                    float distanceSquared = (platforms[i].Position - fromPosition).LengthSquared();
                    if (distanceSquared < minDistanceSquared)
                    {
                        minDistanceSquared = distanceSquared;
                        nearestPlatformIdx = i;
                    }
                }
            }
            if (nearestPlatformIdx != -1)
            {
                position = platforms[nearestPlatformIdx].Position;
                return true;
            }

            return false;
        }
    }
}
