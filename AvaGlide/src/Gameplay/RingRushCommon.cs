/*
 * Builds and runs the ring course of a challenge. LoadRenderContent reads locator meshes from
 * ChallengeManager's GameItemLocators and instances checkpoint rings and bonus stars into a
 * contiguous block of InstanceManager containers, recording each mesh's parsed number; the
 * highest-numbered checkpoint gets its own instance and texture. LoadContent must follow it: it
 * pairs those numbers with the instances in creation order, sorts the resulting Ring list, picks
 * out the checkpoints and hides every segment but the first. During play CheckRingsPassed scores
 * rings and advances currentCheckpoint, which opens the next segment, while the
 * RotateAndScaleRings overloads animate only the rings up to that checkpoint and fly collected
 * ones toward the glider. Reset restores the loaded state and Unload releases the containers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;
using System.Collections.Generic;
using AvaGlide;
using Microsoft.Xna.Framework.Content;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// State lives partly here and partly in InstanceManager: each Ring keeps its container and
    /// instance index, and this code writes that instance's transform directly to show, hide, spin
    /// or shrink it.
    /// </summary>
    class RingRushCommon
    {
        /// <summary>
        /// Highest number parsed from a checkpoint mesh name; it starts at 0, so a mesh numbered 0
        /// is never chosen as the final checkpoint by the strict comparison below.
        /// </summary>
        private int lastCheckpointOriginalIndex = 0;
        /// <summary>
        /// Seconds a collected ring takes to shrink from just under 1 to 0 in RotateAndScaleRings.
        /// </summary>
        public const float RING_SHRINK_TIME = .5f;
        /// <summary>
        /// Radians per second of bonus ring spin, counted from the last checkpoint pass.
        /// </summary>
        public const float BONUS_RING_ROTATION_SPEED = 4f;


        /// <summary>
        /// Tally up all our ring indices into a list.
        /// </summary>
        private List<int> ringIndices = new List<int>();
        /// <summary>
        /// Course rings after LoadContent, in the order set by Ring's own comparison; Ring.Index
        /// equals the position here, and every other ring index in this class refers to this order.
        /// </summary>
        public List<Ring> rings;

        /// <summary>
        /// Positions in rings of each checkpoint, ascending; consecutive entries bound a segment of
        /// bonus rings.
        /// </summary>
        public int[] checkpointRingIndices;
        /// <summary>
        /// Index into checkpointRingIndices of the checkpoint to pass next; it equals that array's
        /// Length once the last one is passed, which the loops and getters test for.
        /// </summary>
        public int currentCheckpoint;
        /// <summary>
        /// -1 until the first checkpoint is passed.
        /// </summary>
        public int previousCheckpoint;
        /// <summary>
        /// TotalGameTime seconds of the last checkpoint pass; subtracting it restarts the bonus
        /// ring spin phase.
        /// </summary>
        public float lastCheckpointRingTime;

        /// <summary>
        /// During LoadRenderContent the number of checkpoint instances made; LoadContent may raise
        /// it to 2 and then sets it to the number of checkpoint positions it filled.
        /// </summary>
        private int checkpointCount;
        private int bonusRingCount;
        /// <summary>
        /// Half-open range [start, end) of InstanceManager containers created for this course;
        /// rendering, unloading and ShowAllRings use it.
        /// </summary>
        private int ringContainerStartIndex, ringContainerEndIndex;

        /// <summary>
        /// Name filter passed when instancing bonus stars, in the same argument position as the
        /// final checkpoint name in the checkpoint call.
        /// </summary>
        readonly string[] ignoreCheckpointRings = new string[] { "CheckpointRing" };

        public const int BONUS_RING_POINTS = 500;
        /// <summary>
        /// Zero, so bonus rings add no time and contribute nothing to GetMaxTimeAdded.
        /// </summary>
        public const float BONUS_RING_TIME_ADDED = 0;
        public const int CHECKPOINT_POINTS = 500;
        public const float CHECKPOINT_TIME_ADDED = 10f;
        /// <summary>
        /// Used in this class only as the multiplier of the extra spin a shrinking bonus ring gets.
        /// </summary>
        public const float TIME_REMAINING_POINTS = 250f;
        /// <summary>
        /// Ring arrows model placed on the current checkpoint by RotateAndScaleRingHighlight.
        /// </summary>
        public SceneObject challengeSceneObject;

        /// <summary>
        /// Has no range check, so read it only while currentCheckpoint is below
        /// checkpointRingIndices.Length; GetCurrentCheckpointTransform returns null instead.
        /// </summary>
        public Vector3 CurrentCheckpointPosition
        {
            get { return rings[checkpointRingIndices[currentCheckpoint]].Position; }
        }

        public RingRushCommon()
        {
        }

        /// <summary>
        /// Must run before LoadContent: it fills ringIndices with checkpoint numbers and sets the
        /// container range and checkpointCount that LoadContent reads.
        /// </summary>
        public void LoadRenderContent(ContentManager content)
        {
            Model ringModel = ChallengeManager.Instance.GameItemLocators;
            Matrix checkpointRingParentTransform = Matrix.Identity;
            Matrix ringRootTransfrom = ringModel.Root.Transform;
            string[] lastCheckpointRingName = new string[1];

            for (int i = 0; i < ringModel.Meshes.Count; i++)
            {
                ModelMesh mesh = ringModel.Meshes[i];
                // Every mesh containing CheckpointRing is counted here, including the one that
                // becomes the final checkpoint.
                if (mesh.Name.Contains("CheckpointRing"))
                {
                    int ringIndex = 0;
                    // Parses the digits after "Ring", dropping one leading '.' or '_':
                    // "CheckpointRing_12" gives 12, "CheckpointRing.3" gives 3, and a name with
                    // nothing after Ring gives 0.
                    if (mesh.Name.Length >= 5)
                    {
                        int index = mesh.Name.IndexOf("Ring");
                        string indexString = mesh.Name.Substring(index + 4);
                        if (indexString.Length > 0 && ((indexString[0] == '.') || (indexString[0] == '_')))
                            indexString = indexString.Substring(1);
                        ringIndex = indexString.Length > 0 ? int.Parse(indexString) : 0;
                    }
                    // Strictly greater, so on equal numbers the first mesh found stays the final
                    // checkpoint; its bone transform is kept for its separate instance.
                    if (ringIndex > lastCheckpointOriginalIndex)
                    {
                        lastCheckpointOriginalIndex = ringIndex;
                        lastCheckpointRingName[0] = mesh.Name;
                        checkpointRingParentTransform = mesh.ParentBone.Transform;
                    }
                    ringIndices.Add(ringIndex);
                }
            }

            // Moves the final checkpoint's number to the end of the list, matching the instance
            // order below where that ring is created last among checkpoints; LoadContent pairs
            // numbers with instances purely by position.
            ringIndices.Remove(lastCheckpointOriginalIndex);
            ringIndices.Add(lastCheckpointOriginalIndex);

            // Containers added from here up to ringContainerEndIndex belong to this course.
            ringContainerStartIndex = InstanceManager.Instance.ContainerList.Count;
            // The final checkpoint's mesh name is passed along with the other CheckpointRing
            // locators; that ring is then instanced by hand below.
            checkpointCount = InstanceManager.Instance.AddModelInstancesToListFromLocators(content,
                "Models/Common/CheckpointRing",
            ChallengeManager.Instance.GameItemLocators, "CheckpointRing",
                lastCheckpointRingName,
                Matrix.CreateRotationX(MathHelper.PiOver2));

            // The bone transform is composed with the model root so the final ring sits in model
            // space; the quarter turn about X is applied first, as for the locator instances.
            checkpointRingParentTransform = Matrix.Multiply(checkpointRingParentTransform, ringRootTransfrom);
            InstanceManager.Instance.AddModelInstancesToList(content,
                "Models/Common/CheckpointRing", 1,
                Matrix.Multiply(Matrix.CreateRotationX(MathHelper.PiOver2),
                    checkpointRingParentTransform));
            // Counts the hand-made final checkpoint, so the first checkpointCount instances are
            // all checkpoints.
            checkpointCount++;

            // Only the container just added, the last in the list, gets the final-checkpoint
            // texture.
            ReplaceTexturesInContainers(InstanceManager.Instance.ContainerList.Count - 1,
                InstanceManager.Instance.ContainerList.Count,
                content.Load<Texture2D>("Models/Common/CheckpointRingFinal_Diffuse"));

            // Bonus stars are added after every checkpoint, so their instances follow the
            // checkpoint instances in container order.
            bonusRingCount = InstanceManager.Instance.AddModelInstancesToListFromLocators(content,
                "Models/Common/StarGold",
                ChallengeManager.Instance.GameItemLocators, "Ring",
                ignoreCheckpointRings,
                Matrix.CreateRotationX(MathHelper.PiOver2));
            ringContainerEndIndex = InstanceManager.Instance.ContainerList.Count;

            Model ringArrowsModel = content.Load<Model>("Models/Common/RingArrows");
            challengeSceneObject = new SceneObject(ringArrowsModel);
            challengeSceneObject.UpdateType = UpdateType.Static;
            challengeSceneObject.Visibility = AppSettings.CurrentSettings.ObjectVisibility;
        }

        /// <summary>
        /// Gives every material mesh in containers [start, end) its own copy of its effect with the
        /// diffuse map replaced, so the original effect object keeps its texture.
        /// </summary>
        void ReplaceTexturesInContainers(int containerStartIndex, int containerEndIndex, Texture2D replacementTexture)
        {
            for (int i = containerStartIndex; i < containerEndIndex; i++)
            {
                InstanceContainer container = InstanceManager.Instance.ContainerList[i];
                foreach (RenderableMesh mesh in container.sceneObject.RenderableMeshes)
                {
                    // Meshes whose effect is not a BaseMaterialEffect are left unchanged.
                    BaseMaterialEffect effect = mesh.Effect as BaseMaterialEffect;

                    if (effect != null)
                    {
                        Effect clonedEffect = effect.Clone();
                        (clonedEffect as BaseMaterialEffect).DiffuseMapTexture = replacementTexture;
                        mesh.Effect = clonedEffect;
                    }
                }
            }
        }

        /// <summary>
        /// Needs LoadRenderContent to have run first; it appends bonus ring numbers to ringIndices,
        /// builds Ring objects, chooses checkpoints and sets the opening visibility, then drops
        /// ringIndices.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            Model ringModel = ChallengeManager.Instance.GameItemLocators;
            for (int i = 0; i < ringModel.Meshes.Count; i++)
            {
                ModelMesh mesh = ringModel.Meshes[i];
                // Same suffix parsing as for checkpoints, for names with Ring but not Checkpoint;
                // these numbers follow the checkpoint numbers, matching the star instances.
                if (mesh.Name.Contains("Ring") && !mesh.Name.Contains("Checkpoint"))
                {
                    int ringIndex = 0;
                    if (mesh.Name.Length >= 5)
                    {
                        int index = mesh.Name.IndexOf("Ring");
                        string indexString = mesh.Name.Substring(index + 4);
                        if ((indexString[0] == '.') ||
                            (indexString[0] == '_'))
                            indexString = indexString.Substring(1);
                        ringIndex = int.Parse(indexString);
                    }

                    ringIndices.Add(ringIndex);
                }
            }

            // Running instance counter across all ring containers; it indexes ringIndices, so the
            // n-th instance gets the n-th parsed number.
            int index2 = 0;
            rings = new List<Ring>(ringIndices.Count);
            for (int i = ringContainerStartIndex; i < ringContainerEndIndex; i++)
            {
                for (int j = 0; j < InstanceManager.Instance.ContainerList[i].InstanceCount; j++)
                {
                    Matrix ringTransform = InstanceManager.Instance.ContainerList[i].transforms[j];
                    Vector3 position, scale;
                    Quaternion orientation;
                    // Only scale.X is used, as the ring's size.
                    ringTransform.Decompose(out scale, out orientation, out position);

                    // create a plane parallel to the ring
                    Plane ringPlane = new Plane(
                        Vector3.Transform(Vector3.UnitX, ringTransform),
                        Vector3.Transform(-Vector3.UnitX, ringTransform),
                        Vector3.Transform(Vector3.UnitY, ringTransform));

                    // Checkpoint instances were created first, so the first checkpointCount
                    // instances are the checkpoints.
                    bool checkpoint = index2 < checkpointCount;
                    rings.Add(new Ring(ringTransform, ringPlane, scale.X,
                        ringIndices[index2], checkpoint, i, j));
                    index2++;
                }
            }

            // After sorting, list positions no longer match creation order; each Ring keeps its
            // container and instance index to reach its transform.
            rings.Sort();

            // Set indexes and near-miss scales
            Ring prevCheckpoint = null, nextCheckpoint;
            // Each checkpoint gets its near-miss scale from its neighbouring checkpoints; the
            // first gets a null previous and the last a null next.
            for (int i = 0; i < rings.Count; i++)
            {
                rings[i].Index = i;
                if (rings[i].CheckpointRing)
                {
                    nextCheckpoint = null;
                    for (int j = i + 1; j < rings.Count; j++)
                    {
                        if (rings[j].CheckpointRing)
                        {
                            nextCheckpoint = rings[j];
                            break;
                        }
                    }
                    rings[i].CalculateNearMissScale(prevCheckpoint, nextCheckpoint);
                    prevCheckpoint = rings[i];
                }
            }
            
            // With no checkpoints, the first and last rings become the start and finish.
            if (checkpointCount == 0)
            {
                checkpointCount = 2;
                rings[0].CheckpointRing = true;
                rings[rings.Count - 1].CheckpointRing = true;
            }
            else if (checkpointCount == 1)
            {
                // A lone checkpoint at one end gets a partner at the other end; a single-ring
                // course keeps one checkpoint.
                if (rings[0].CheckpointRing)
                {
                    rings[rings.Count - 1].CheckpointRing = true;
                }
                else if (rings[rings.Count - 1].CheckpointRing)
                {
                    rings[0].CheckpointRing = true;
                }
                if (rings.Count == 1)
                {
                    checkpointCount = 1;
                }
                else
                {
                    checkpointCount = 2;
                }
            }

            checkpointRingIndices = new int[checkpointCount];

            currentCheckpoint = 0;
            previousCheckpoint = -1;
            lastCheckpointRingTime = 0;
            // checkpointCount is reused as the fill counter, so afterwards it holds the number of
            // checkpoint positions found, at most the array length.
            checkpointCount = 0;
            for (int i = 0; i < rings.Count && checkpointCount < checkpointRingIndices.Length; i++)
            {
                if (rings[i].CheckpointRing)
                {
                    checkpointRingIndices[checkpointCount] = i;
                    checkpointCount++;
                }
            }
            // Then find the portion between checkpoint rings for each normal ring
            for (int i = 0; i < checkpointCount - 1; i++)
            {
                // Each bonus ring gets its share of the way from checkpoint A to B: a ring 30
                // units from A and 10 from B gets 30 / 40 = 0.75, later sent to the StarCollected
                // cue as 75.
                int ringA = checkpointRingIndices[i];
                int ringB = checkpointRingIndices[i + 1];
                Vector3 posRingA = rings[ringA].Position;
                Vector3 posRingB = rings[ringB].Position;

                for (int j = ringA + 1; j < ringB; j++)
                {
                    Ring r = rings[j];
                    Vector3 diffA = r.Position - posRingA;
                    float distA = diffA.Length();
                    float distB = (r.Position - posRingB).Length();
                    r.PortionBetweenCheckpoints = distA / (distA + distB);
                }
            }
            // The last checkpoint has no near-miss scale.
            rings[checkpointRingIndices[checkpointCount - 1]].SetNoNearMissScale();

            // With two or more checkpoints the open segment is the one ending at checkpoint 1;
            // otherwise everything before checkpoint 0 is shown.
            int checkpointRingStartIndex = 0;
            if (checkpointRingIndices.Length >= 2)
                checkpointRingStartIndex = 1;

            for (int i = 0; i < checkpointRingIndices[checkpointRingStartIndex]; i++)
                rings[i].Visible = true;
            // Rings of the first segment stay visible but inactive until checkpoint 0 is passed.
            // Example: checkpoints at 0, 4 and 9 leave rings 0 to 4 visible with 1 to 3 inactive,
            // and hide 5 to 8.
            if (checkpointRingStartIndex > 0)
            {
                for (int i = checkpointRingIndices[checkpointRingStartIndex - 1]; i < checkpointRingIndices[checkpointRingStartIndex]; i++)
                {
                    if (!rings[i].CheckpointRing)
                        rings[i].Active = false;
                }
            }

            // Later bonus rings up to the last checkpoint are hidden and their instances collapsed
            // to zero scale; checkpoint rings stay visible, and rings after the last checkpoint
            // are not touched.
            for (int i =    checkpointRingIndices[checkpointRingStartIndex];
                            i < checkpointRingIndices[checkpointRingIndices.Length - 1];
                            i++)
            {
                if (!rings[i].CheckpointRing)
                {
                    rings[i].Visible = false;
                    rings[i].Active = false;
                    InstanceManager.Instance.ContainerList[rings[i].InstanceContainerIndex].transforms[rings[i].InstanceIndex] = Matrix.CreateScale(0);
                }
            }

            // The arrows start on the first ring.
            challengeSceneObject.World = rings[0].Transform;

            // Both loaders add to this list, so neither can run again on this object afterwards.
            ringIndices = null; // Done loading
        }


        /// <summary>
        /// Draws only this course's containers.
        /// </summary>
        public void SubmitToRender()
        {
            InstanceManager.Instance.SubmitToRender(
                ringContainerStartIndex,
                ringContainerEndIndex);
        }

        /// <summary>
        /// After this rings is null, so Reset returns at once.
        /// </summary>
        public void Unload()
        {
            rings.Clear();
            rings = null;

            checkpointRingIndices = null;

            InstanceManager.Instance.ClearFromRender(ringContainerStartIndex, ringContainerEndIndex);
            InstanceManager.Instance.UnloadInstances(ringContainerStartIndex, ringContainerEndIndex);
        }

        /// <summary>
        /// Restores every instance to its rest transform and full scale, clears checkpoint
        /// progress, then repeats the opening visibility from LoadContent; the two blocks must stay
        /// the same.
        /// </summary>
        public void Reset()
        {
            if (rings == null)
                return;
            for (int i = 0; i < rings.Count; i++)
            {
                InstanceManager.Instance.ContainerList[rings[i].InstanceContainerIndex].transforms[rings[i].InstanceIndex] = rings[i].Transform;
                rings[i].Active = true;
                rings[i].Visible = true;
                rings[i].Scale = 1;
            }

            currentCheckpoint = 0;
            previousCheckpoint = -1;
            lastCheckpointRingTime = 0;

            challengeSceneObject.World = rings[0].Transform;

            int checkpointRingStartIndex = 0;
            if (checkpointRingIndices.Length >= 2)
                checkpointRingStartIndex = 1;

            for (int i = 0; i < checkpointRingIndices[checkpointRingStartIndex]; i++)
                rings[i].Visible = true;
            if (checkpointRingStartIndex > 0)
            {
                for (int i = checkpointRingIndices[checkpointRingStartIndex - 1]; i < checkpointRingIndices[checkpointRingStartIndex]; i++)
                {
                    if (!rings[i].CheckpointRing)
                        rings[i].Active = false;
                }
            }

            for (int i = checkpointRingIndices[checkpointRingStartIndex];
                            i < checkpointRingIndices[checkpointRingIndices.Length - 1];
                            i++)
            {
                if (!rings[i].CheckpointRing)
                {
                    rings[i].Visible = false;
                    rings[i].Active = false;
                    InstanceManager.Instance.ContainerList[rings[i].InstanceContainerIndex].transforms[rings[i].InstanceIndex] = Matrix.CreateScale(0);
                }
            }
        }

        /// <summary>
        /// Animates rings from startIndex up to and including the current checkpoint ring; nothing
        /// past it moves, and nothing moves after the last checkpoint is passed.
        /// </summary>
        public void RotateAndScaleRings(GameTime gameTime, int startIndex, Matrix gliderTransform)
        {
            for (int i = startIndex;    i < rings.Count
                                        && currentCheckpoint < checkpointRingIndices.Length
                                        && i <= checkpointRingIndices[currentCheckpoint];
                                        ++i)
            {
                Ring r = rings[i];

                if (r.Visible)
                {
                    // A scale below 1 marks a collected ring (CheckRingsPassed sets 0.9999); it
                    // then loses elapsed / 0.5 per frame, about 30 frames at 60 fps, and is hidden
                    // once it drops below 0.
                    if (r.Scale < 1)
                    {
                        r.Scale -= (float)gameTime.ElapsedGameTime.TotalSeconds / RING_SHRINK_TIME;
                        if (r.Scale < 0)
                        {
                            r.Scale = 0;
                            r.Visible = false;
                        }
                    }

                    // Bonus rings spin about Y at 4 rad/s since the last checkpoint, each offset
                    // by one radian per position after startIndex, with extra spin while
                    // shrinking, and pulse between 0.925 and 1.025 of their scale; checkpoint
                    // rings only turn about Z while shrinking.
                    if (!r.CheckpointRing)
                    {
                        // Scale & rotate non-checkpoints.
                        InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex] = Matrix.CreateRotationY(BONUS_RING_ROTATION_SPEED * ((float)gameTime.TotalGameTime.TotalSeconds - lastCheckpointRingTime) + (i - startIndex) + (1 - r.Scale) * (float)gameTime.ElapsedGameTime.TotalSeconds * TIME_REMAINING_POINTS) * Matrix.CreateScale(r.Scale * ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 5) * 0.05f + 0.975f));
                    }
                    else
                    {
                        // Scale checkpoint rings.
                        InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex] = Matrix.CreateRotationZ((1 - r.Scale) * (float)gameTime.ElapsedGameTime.TotalSeconds * 100) * Matrix.CreateScale(r.Scale);
                    }

                    // Local spin and scale are applied before the ring's world transform.
                    InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex] *= r.Transform;
                    // Lerping by Scale moves the ring from its own position at 1 toward a point 2
                    // units above and 5 units in front of the glider at 0.
                    InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex].Translation = Vector3.Lerp(gliderTransform.Translation + gliderTransform.Up * 2 - gliderTransform.Backward * 5, r.Transform.Translation, r.Scale);
                }
            }
        }

        /// <summary>
        /// Same animation for several gliders: a shrinking ring flies toward the nearest glider,
        /// while rings at full scale, and a ring that has just reached 0, keep their own position.
        /// </summary>
        public void RotateAndScaleRings(GameTime gameTime, int startIndex, Matrix[] gliderTransforms)
        {
            for (int i = startIndex;    i < rings.Count
                                        && currentCheckpoint < checkpointRingIndices.Length
                                        && i <= checkpointRingIndices[currentCheckpoint];
                                        ++i)
            {
                Ring r = rings[i];

                if (r.Visible)
                {
                    Vector3 scaleTranslation = r.Transform.Translation;
                    if (r.Scale < 1)
                    {
                        r.Scale -= (float)gameTime.ElapsedGameTime.TotalSeconds / RING_SHRINK_TIME;
                        if (r.Scale < 0)
                        {
                            r.Scale = 0;
                            r.Visible = false;
                        }
                        else
                        {
                            // Squared distances compare the same as distances; on a tie the
                            // earlier glider wins, and the array must hold at least one transform.
                            float minDistance = float.MaxValue;
                            int gliderMinIndex = 0;
                            for (int j = 0; j < gliderTransforms.Length; j++)
                            {
                                float distance = Vector3.DistanceSquared(gliderTransforms[j].Translation, r.Transform.Translation);
                                if (distance < minDistance)
                                {
                                    gliderMinIndex = j;
                                    minDistance = distance;
                                }
                            }
                            scaleTranslation = Vector3.Lerp(gliderTransforms[gliderMinIndex].Translation + gliderTransforms[gliderMinIndex].Up * 2 - gliderTransforms[gliderMinIndex].Backward * 5, r.Transform.Translation, r.Scale);
                        }
                    }

                    if (!r.CheckpointRing)
                    {
                        // Scale & rotate non-checkpoints.
                        InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex] = Matrix.CreateRotationY(BONUS_RING_ROTATION_SPEED * ((float)gameTime.TotalGameTime.TotalSeconds - lastCheckpointRingTime) + (i - startIndex) + (1 - r.Scale) * (float)gameTime.ElapsedGameTime.TotalSeconds * TIME_REMAINING_POINTS) * Matrix.CreateScale(r.Scale * ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 5) * 0.05f + 0.975f));
                    }
                    else
                    {
                        // Scale checkpoint rings.
                        InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex] = Matrix.CreateRotationZ((1 - r.Scale) * (float)gameTime.ElapsedGameTime.TotalSeconds * 100) * Matrix.CreateScale(r.Scale);
                    }

                    InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex] *= r.Transform;
                    InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex].Translation = scaleTranslation;
                }
            }
        }

        /// <summary>
        /// Tests the glider's move from previousGliderPosition to correctedGliderPosition against
        /// rings from startIndex to the current checkpoint and handles at most one hit per call;
        /// returns true if a ring was passed or, when allowed, nearly missed.
        /// </summary>
        public bool CheckRingsPassed(   Challenge challenge, GameTime gameTime,
                                        int startIndex,
                                        Vector3 previousGliderPosition, Vector3 correctedGliderPosition,
                                        bool allowNearMisses)
        {
            bool flag = false;            

            for (int i = startIndex;    i < rings.Count
                                        && currentCheckpoint < checkpointRingIndices.Length
                                        && i <= checkpointRingIndices[currentCheckpoint];
                                        ++i)
            {
                Ring r = rings[i];

                // Shrinking or hidden rings cannot be passed again.
                if (r.Visible && r.Scale >= 1)
                {
                    Ring.PassedResult passedResult = r.Passed(previousGliderPosition, correctedGliderPosition, allowNearMisses);
                    if (passedResult == Ring.PassedResult.Passed || (allowNearMisses && passedResult == Ring.PassedResult.NearMiss))
                    {
                        flag = true;

                        // A near miss on a bonus ring counts for the return value but gives
                        // nothing; a pass plays the cue with segment progress, banks 500 points
                        // and 0 s, and starts the shrink.
                        if (!r.CheckpointRing)
                        {
                            if (passedResult != Ring.PassedResult.Passed)
                                break;

                            SoundManager.Instance.PlayCueWithVariable("StarCollected", "StarProgress", r.PortionBetweenCheckpoints * 100);
                            challenge.AddScoreToBank((long)RingRushCommon.BONUS_RING_POINTS);
                            challenge.AddTimeToBank(BONUS_RING_TIME_ADDED);
                            r.Scale = 0.9999f;
                            break;
                        }
                        
                        // Restarts the bonus ring spin phase used in RotateAndScaleRings.
                        lastCheckpointRingTime = (float)gameTime.TotalGameTime.TotalSeconds;

                        // Passing may have been a near miss; check.
                        if (passedResult == Ring.PassedResult.Passed)
                        {
                            SoundManager.Instance.PlayCue("RingBling");
                            // The final checkpoint adds no time, which GetMaxTimeAdded reflects by
                            // counting one fewer.
                            if (currentCheckpoint < checkpointRingIndices.Length - 1)
                                challenge.AddTimeToBank(RingRushCommon.CHECKPOINT_TIME_ADDED);
                            challenge.AddScoreToBank((long)RingRushCommon.CHECKPOINT_POINTS);
                            r.Scale = 0.9999f;
                        }
                        else if (passedResult == Ring.PassedResult.NearMiss)
                        {
                            // A near-missed checkpoint vanishes at once with no points or time,
                            // but still advances progress below.
                            SoundManager.Instance.PlayCue("RingMiss");
                            InstanceManager.Instance.ContainerList[r.InstanceContainerIndex].transforms[r.InstanceIndex] = Matrix.CreateScale(0);
                            r.Visible = false;
                        }

                        // shrink everything before my current checkpoint
                        if (previousCheckpoint >= 0)
                        {
                            // Clears the segment that led to the checkpoint just passed, including
                            // the earlier checkpoint ring; nothing is cleared on the first
                            // checkpoint.
                            for (int j = checkpointRingIndices[previousCheckpoint]; j < checkpointRingIndices[currentCheckpoint]; j++)
                            {
                                rings[j].Visible = false;
                                rings[j].Active = false;
                                InstanceManager.Instance.ContainerList[rings[j].InstanceContainerIndex].transforms[rings[j].InstanceIndex] = Matrix.CreateScale(0);
                            }
                        }

                        previousCheckpoint = currentCheckpoint;
                        ++currentCheckpoint;

                        if (currentCheckpoint < checkpointRingIndices.Length)
                        {
                            // With checkpoints at 0, 4, 9 and 14, passing ring 4 hides 0 to 3,
                            // sets previous to 1 and current to 2, activates 5 to 8 and then
                            // restores 9 to 13.
                            challenge.FlashCompass();
                            // activate rings until my next checkpoint
                            for (int j = checkpointRingIndices[previousCheckpoint]; j < checkpointRingIndices[currentCheckpoint]; j++)
                            {
                                if (!rings[j].CheckpointRing)
                                    rings[j].Active = true;
                            }
                        }

                        if (currentCheckpoint + 1 < checkpointRingIndices.Length)
                        {
                            // reload rings after my updated checkpoint
                            for (int j = checkpointRingIndices[currentCheckpoint]; j < checkpointRingIndices[currentCheckpoint + 1]; j++)
                            {
                                // Restores rest transforms for the segment after the new current
                                // checkpoint, including that checkpoint ring; its bonus rings stay
                                // inactive until the next pass.
                                rings[j].Visible = true;
                                InstanceManager.Instance.ContainerList[rings[j].InstanceContainerIndex].transforms[rings[j].InstanceIndex] = rings[j].Transform;
                            }
                        }
                        // Stop after the first hit.
                        break;
                    }
                }
            }

            return flag;
        }

        public void RotateAndScaleRingHighlight(GameTime gameTime)
        {
            RotateAndScaleRingHighlight(gameTime, challengeSceneObject);
        }
        /// <summary>
        /// Spins the arrows about Z at 1.5 rad/s and pulses them between 0.905 and 1.045 on the
        /// current checkpoint; once every checkpoint is passed they are collapsed to zero scale.
        /// </summary>
        public void RotateAndScaleRingHighlight(GameTime gameTime, SceneObject sceneObject)
        {
            sceneObject.World = Matrix.CreateRotationZ((float)gameTime.TotalGameTime.TotalSeconds * 1.5f) * Matrix.CreateScale((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 7) * 0.07f + 0.975f);
            if (currentCheckpoint < checkpointRingIndices.Length)
                sceneObject.World *= rings[checkpointRingIndices[currentCheckpoint]].Transform;
            else
            {
                sceneObject.World = Matrix.CreateScale(0);
            }
        }

        /// <summary>
        /// Time bonus available on the course: the final checkpoint adds none, so 4 checkpoints
        /// give 3 × 10 = 30 s, and bonus rings add 0 each.
        /// </summary>
        public float GetMaxTimeAdded()
        {
            return (checkpointCount - 1) * CHECKPOINT_TIME_ADDED
                + bonusRingCount * BONUS_RING_TIME_ADDED;
        }

        /// <summary>
        /// Toggles all ring containers; the arrow highlight object is outside that range.
        /// </summary>
        public void ShowAllRings(bool show)
        {
            ObjectVisibility v = show ? AppSettings.CurrentSettings.ObjectVisibility : ObjectVisibility.None;
            for (int i = ringContainerStartIndex; i < ringContainerEndIndex; i++)
            {
                InstanceManager.Instance.ContainerList[i].sceneObject.Visibility = v;
            }
        }

        /// <summary>
        /// Null once every checkpoint is passed.
        /// </summary>
        public Matrix? GetCurrentCheckpointTransform()
        {
            if (currentCheckpoint < 0 ||
                currentCheckpoint >= checkpointRingIndices.Length)
                return null;
            else
                return rings[checkpointRingIndices[currentCheckpoint]].Transform;
        }
        /// <summary>
        /// Null until the first checkpoint is passed.
        /// </summary>
        public Matrix? GetPreviousCheckPointTransform()
        {
            if (previousCheckpoint < 0 ||
                previousCheckpoint >= checkpointRingIndices.Length)
                return null;
            else
                return rings[checkpointRingIndices[previousCheckpoint]].Transform;
        }
    }
}
