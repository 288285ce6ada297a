/*
 * Runs a timed ring course. Ring instances are loaded from locator meshes into a block of
 * InstanceManager containers, paired with numbers parsed from the mesh names, sorted, and then
 * flown through one at a time. Each frame, InProgress tests the glider's movement against the
 * current ring only. A pass hides that instance, banks points and advances currentRing, while an
 * arrow marker animates over the next ring. LoadRenderContent must run before LoadContent, because
 * LoadContent reads the container range and ring count it records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Jitter.Collision;
using Jitter.Dynamics;
using Jitter.LinearMath;
using Fentato.Engine;
using AvaGlide.HUD;

namespace AvaGlide.Gameplay
{
    class TimeTrial : TimedChallenge
    {
        const int POINTS_PER_RING = 500;

        List<Ring> rings;
        /// <summary>
        /// Index of the next ring to fly through. It also counts the rings cleared, and it equals
        /// rings.Count once every ring is passed.
        /// </summary>
        int currentRing;

        HUDChallengeRingRush ringRushHUD;


        int ringCount;
        int ringContainerStartIndex;
        int ringContainerEndIndex;

        public TimeTrial(ChallengeManager challengeManager, string name, string worldName, float timeLimit)
            : base(challengeManager, name, worldName, timeLimit)
        {
                        
        }

        public override void LoadRenderContent(ContentManager content)
        {
            // The containers this call adds are the ones between the list's count before and after
            // it. So [ringContainerStartIndex, ringContainerEndIndex) marks the rings' block for
            // submit, clear and unload.
            ringContainerStartIndex = InstanceManager.Instance.ContainerList.Count;
            ringCount = InstanceManager.Instance.AddModelInstancesToListFromLocators(content, "Models/Common/CheckpointRing", ChallengeManager.Instance.GameItemLocators, "Ring", null, Matrix.CreateRotationX(MathHelper.PiOver2));
            ringContainerEndIndex = InstanceManager.Instance.ContainerList.Count;

            Model ringModel = content.Load<Model>("Models/Common/RingArrows");
            challengeSceneObject = new SynapseGaming.LightingSystem.Rendering.SceneObject(ringModel);
            challengeSceneObject.UpdateType = SynapseGaming.LightingSystem.Core.UpdateType.Dynamic;
            challengeSceneObject.Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.RenderedAndCastShadows;
        }

        public override void LoadContent(ContentManager content)
        {
            Model locatorModel = ChallengeManager.Instance.GameItemLocators;
            List<int> indices = new List<int>(ringCount);
            for (int i = 0; i < locatorModel.Meshes.Count; i++)
            {
                ModelMesh mesh = locatorModel.Meshes[i];
                if (mesh.Name.Contains("Ring"))
                {
                    // Parses what follows the first four characters, skipping one leading '.' or
                    // '_': "Ring_07" gives "_07", then "07", then 7. A name of four characters or
                    // fewer gives 0, and a suffix that is not an integer makes Int32.Parse throw.
                    int number = 0;
                    if (mesh.Name.Length >= 5)
                    {
                        string temp = mesh.Name.Substring(4);
                        if (temp[0] == '.' || temp[0] == '_')
                            temp = temp.Substring(1);
                        number = Int32.Parse(temp);
                    }
                    indices.Add(number);
                }
            }

            int ringIndex = 0;
            rings = new List<Ring>(indices.Count);
            // Numbers are paired with instances purely by order, so the locator meshes and the
            // container instances must be enumerated in the same order.
            for (int z = ringContainerStartIndex; z < ringContainerEndIndex; z++)
            {
                for (int i = 0; i < InstanceManager.Instance.ContainerList[z].InstanceCount; i++)
                {
                    Matrix transform = InstanceManager.Instance.ContainerList[z].transforms[i];
                    Vector3 pos;
                    Vector3 scale; Quaternion rot;
                    transform.Decompose(out pos, out rot, out scale);
                    // The plane passes through the ring's local points (1,0,0), (-1,0,0) and
                    // (0,1,0) after transformation, so it lies in the ring's own XY plane; it is
                    // handed to the Ring as its hit box.
                    Plane hitBox = new Plane(Vector3.Transform(new Vector3(1f, 0f, 0f), transform),
                        Vector3.Transform(new Vector3(-1f, 0f, 0f), transform),
                        Vector3.Transform(new Vector3(0f, 1f, 0f), transform));
                    rings.Add(new Ring(transform, hitBox, pos.X, indices[ringIndex], true, z, i));
                    ringIndex++;
                }
            }
            // After sorting with Ring's own ordering, Index is reset to each ring's position in
            // the list, which is the order InProgress follows.
            rings.Sort();
            for (int i = 0; i < rings.Count; i++)
                rings[i].Index = i;
            currentRing = 0;


            // Needs at least one ring; an empty list makes rings[0] throw.
            challengeSceneObject.World = rings[0].Transform;
                        
            base.LoadContent(content);
        }
        public override void LoadHUDContent()
        {
            ringRushHUD = new HUDChallengeRingRush();
            HUDManager.Instance.AddElement(ringRushHUD);
            base.LoadHUDContent();
            // Places the score popup one HUD width to the left of the ring HUD, level with its
            // top.
            hudScoreAdded.SetStartPosition(ringRushHUD.Rect.Left - ringRushHUD.Rect.Width, ringRushHUD.Rect.Top);
        }

        public override void SubmitToRender()
        {
            InstanceManager.Instance.SubmitToRender(ringContainerStartIndex, ringContainerEndIndex);
            base.SubmitToRender();
        }
        public override void Unload()
        {
            rings.Clear();
            rings = null;
            HUDManager.Instance.RemoveElement(ringRushHUD);
            ringRushHUD = null;
            base.Unload();
            InstanceManager.Instance.ClearFromRender(ringContainerStartIndex, ringContainerEndIndex);
            InstanceManager.Instance.UnloadInstances(ringContainerStartIndex, ringContainerEndIndex);
        }
        public override void Reset(bool quickReset)
        {
            // Nothing to restore when content is not loaded or has already been unloaded.
            if (rings == null)
                return;

            for (int i = 0; i < rings.Count; i++)
            {
                rings[i].Active = true;
                // Writes through a ref straight into the stored instance transform, undoing the
                // zero scale that InProgress sets on passed rings.
                ref Matrix transform = ref InstanceManager.Instance.ContainerList[rings[i].InstanceContainerIndex].transforms[rings[i].InstanceIndex];
                transform = rings[i].Transform;
            }
            currentRing = 0;

            challengeSceneObject.World = rings[0].Transform;
            
            base.Reset(quickReset);
        }

        protected override void InProgress(GameTime gameTime, Vector3 gliderVelocity, Matrix gliderTransform, Vector3 previousGliderPosition, RigidBody gliderBody, bool actionPressed)
        {
            // Once past the last ring (currentRing equals rings.Count after the final pass), the
            // challenge is marked Completed and the base timer logic is skipped for this frame.
            if (currentRing < 0 || currentRing >= rings.Count)
            {
                CurrentState = ChallengeState.Completed;
                return;
            }

            Vector3 gliderPosition = gliderTransform.Translation;
            Vector3 direction = gliderPosition - previousGliderPosition;
            // Stretches the tested segment one unit beyond the actual position along the travel
            // direction, so a ring counts slightly before the glider reaches its plane.
            if (direction.LengthSquared() > Single.Epsilon)
            {
                direction.Normalize();

                // intersection is adjusted to allow start position forward
                gliderPosition += direction;
            }

            Ring ring = rings[currentRing];

            if (ring.Passed(previousGliderPosition, gliderPosition, false) == Ring.PassedResult.Passed)
            {
                // A passed ring is hidden by scaling its instance to zero, so the instance keeps
                // its slot and Reset can restore it by index.
                ref Matrix transform = ref InstanceManager.Instance.ContainerList[ring.InstanceContainerIndex].transforms[ring.InstanceIndex];
                transform = Matrix.CreateScale(0f);
                AddScoreToBank(POINTS_PER_RING);
                currentRing++;

                if (currentRing < rings.Count)
                {
                    // The compass flash and cue happen only when another ring remains. After the
                    // final pass, Completed is set on the next frame.
                    compass.AutoShow(0.15f, 0.7f, 0.15f);

                    SoundManager.Instance.PlayCue("RingBling");
                }
            }

            // The arrow marker spins about Z at one radian per second and pulses in scale by 0.975
            // + 0.05·sin(5t), which stays between 0.925 and 1.025. It is then moved onto the
            // current ring, and after the last ring it is scaled to zero.
            challengeSceneObject.World = Matrix.CreateRotationZ((float)gameTime.TotalGameTime.TotalSeconds)
                * Matrix.CreateScale(0.975f + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 5) * 0.05f);
            if (currentRing < rings.Count)
            {
                challengeSceneObject.World *= rings[currentRing].Transform;
            }
            else
            {
                challengeSceneObject.World = Matrix.CreateScale(0f);
            }

            base.InProgress(gameTime, gliderVelocity, gliderTransform, previousGliderPosition, gliderBody, actionPressed);
        }

        protected override void Failed(GameTime gameTime, bool actionPressed, Matrix gliderTransform)
        {
            base.Failed(gameTime, actionPressed, gliderTransform);
        }


        protected override void Completed(PlayerIndex? controllingPlayer, GameTime gameTime, bool actionPressed, Matrix gliderTransform)
        {
            base.Completed(controllingPlayer, gameTime, actionPressed, gliderTransform);
        }

        protected override void ShowFlyingHUD(bool show)
        {
            ringRushHUD.Visible = show;
            base.ShowFlyingHUD(show);
        }

        public override void UpdateHUDInfo(HUDUpdateInfo info, BaseCamera camera, Matrix projection, float screenWidth, float screenHeight)
        {
            base.UpdateHUDInfo(info, camera, projection, screenWidth, screenHeight);
            // Targets 0 and 1 are cleared after the base call, so whatever the base left in
            // updateInfo for them is turned off.
            for (int i = 0; i < 2; i++)
                updateInfo.targetAvailable[i] = false;

            if (rings == null)
            {
                info.challengeRingsTotal = 0;
                info.challengeRingsCleared = 0;
                info.challengeScore = 0;
                return;
            }

            info.challengeRingsTotal = rings.Count;
            info.challengeRingsCleared = currentRing;
            info.challengeScore = challengeScore;
            info.trueChallengeScore = challengeScore + ChallengeScoreBank;
            // Previews the completion bonus at the same rate TimedChallenge uses: 12 seconds left
            // gives 3000 points.
            info.bonusScore = (long)(TimeRemaining * 250f);

            // Update compass
            if (currentRing < 0 || currentRing >= rings.Count)
                return;

            // Points compass slot 0 at the current ring, only while one remains.
            Ring targetRing = rings[currentRing];
            Challenge.UpdateNearestCompassTarget(info, targetRing.Position, 0, camera);
        }
    }
}
