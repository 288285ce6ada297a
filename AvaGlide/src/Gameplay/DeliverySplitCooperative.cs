using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Jitter.Dynamics;
using AvaGlide.HUD;
using Fentato.Engine;
using System;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// The cooperative split screen delivery class
    /// </summary>
    internal class DeliverySplitCooperative : TimedSplitCooperativeChallenge
    {
        private DeliveryCommon dc;
        /// <summary>
        /// One crate manager per player, indexed by player number, each attached to that player's
        /// glider body.
        /// </summary>
        private CrateManager[] cm;

        private HUDChallengeDelivery challengeData;
        private ClockCollection clocks;

        public DeliverySplitCooperative(ChallengeManager challengeManager, string name, string worldName, float timeLimit)
            : base(challengeManager, name, worldName, timeLimit)
        {
            eventBits = ChallengeTypesPlayedFlags.CoopDelivery;

            //Create the managers
            dc = new DeliveryCommon();
            clocks = new ClockCollection();

            //Create the crate managers
            cm = new CrateManager[2];
            cm[0] = new CrateManager();
            cm[1] = new CrateManager();
        }

        public override void LoadRenderContent(ContentManager content)
        {
            //Load our own models
            dc.LoadRenderContent(content);         
            clocks.LoadRenderContent(content);

            //Load the models for the crate managers
            cm[0].LoadRenderContent(content, "Models/Common/blue_crate");
            // Player 0 carries blue crates and player 1 carries red crates.
            cm[1].LoadRenderContent(content, "Models/Common/red_crate");
        }

        public override void SubmitToRender()
        {
            dc.SubmitToRender();
            clocks.SubmitToRender();

            cm[0].SubmitToRender();
            cm[1].SubmitToRender();

            base.SubmitToRender();
        }

        public override void LoadContent(ContentManager content)
        {
            dc.LoadContent();
            clocks.LoadContent(content);

            cm[0].LoadContent();
            cm[1].LoadContent();

            //Make sure the inheriting classes load their content as well...
            base.LoadContent(content);
        }

        public override void LoadHUDContent()
        {
            //Create the elements
            challengeData = new HUDChallengeDelivery();
            HUDManager.Instance.AddElement(challengeData);

            //Load the remainder of the elements in from the inheriting class
            base.LoadHUDContent();

            //Update the positions for the score added
            hudScoreAdded.SetStartPosition(challengeData.Rect.Left - challengeData.Rect.Width, challengeData.Rect.Top);
        }

        public override void LoadCollisionContent(ContentManager content, RigidBody[] gliderBodies)
        {
            dc.LoadCollisionContent();

            //Create the crate-glider attachment from the crate manager
            cm[0].LoadCollisionContent(gliderBodies[0]);
            cm[1].LoadCollisionContent(gliderBodies[1]);
        }

        public override void Reset(bool quickReset)
        {
            dc.Reset();
            clocks.Reset();

            cm[0].Reset();
            cm[1].Reset();

            base.Reset(quickReset);
        }

        public override void Unload()
        {
            dc.Unload();
            clocks.Unload();

            cm[0].Unload();
            cm[1].Unload();

            //Unload the HUD...
            HUDManager.Instance.RemoveElement(challengeData);

            //Clear out the HUD element as well, so it can be GC'ed
            challengeData = null;

            //Okay, let the split and cooperative right up the challenge
            base.Unload();
        }

        protected override void PreGame(GameTime gameTime, Vector3[] gliderVelocities, Matrix[] gliderTransforms, RigidBody[] gliderBodies)
        {
            //Do our own thing in pre-game, plus call the base class's PreGame
            for (int p = 0; p < 2; p++)
            {
                // During pre-game each glider is made to carry a crate before play begins.
                cm[p].EnsureCrateAttached(gameTime, gliderTransforms[p], gliderBodies[p]);

                //We want the crates to 'orbit' around us, kind of...
                cm[p].UpdateCrates(gameTime, gliderTransforms[p]);
            }

            base.PreGame(gameTime, gliderVelocities, gliderTransforms, gliderBodies);
        }

        protected override void InProgress(GameTime gameTime, Vector3[] gliderVelocities, Matrix[] gliderTransforms, Vector3[] previousGliderPositions, RigidBody[] gliderBodies, bool[] actionsPressed)
        {
            //Update all the delivery platforms
            dc.UpdatePlatformLowerOutOfSight(gameTime);

            //Update the clocks bobbing up and down & rotating
            clocks.UpdateScalesAndRotations(gameTime, gliderTransforms);

            //Check our controllers for setting free/grabbing crates
            for (int p = 0; p < 2; p++)
            {
                cm[p].UpdateCrates(gameTime, gliderTransforms[p]);
            }

            //Check each player's crates for deliveries, and whether they passed over a clock
            for (int p = 0; p < 2; p++)
            {
                int deliveryValue = 0;
                bool crateDelivered = false;
                if (cm[p].UpdateCrateDelivery(gameTime, dc, out deliveryValue))
                {
                    //We've delivered a crate, so add to the score bank
                    AddScoreToBank(deliveryValue);
                    crateDelivered = true;
                }

                //Next, lets check and see if we passed over a clock
                Vector3 endPosition = gliderTransforms[p].Translation;
                // The segment end points are adjusted for intersections before the clock sweep
                // test, as in the collector mode.
                Challenge.AdjustGliderPositionsForIntersections(ref endPosition, ref previousGliderPositions[p], gliderTransforms[p].Up);

                float clockTimeValue = 0.0f;
                clocks.CheckClocksPassed(previousGliderPositions[p], endPosition, out clockTimeValue);

                if (clockTimeValue > 0.0f)
                {
                    //We've passed a clock, so add to the time bank
                    AddTimeToBank(clockTimeValue);
                    // Here the flag also covers clock pickups, so it marks any pickup, not only a
                    // delivery.
                    crateDelivered = true;
                }

                //If we've had any change in state, update our alert collection
                if (crateDelivered)
                {
                    UpdateLatestPhysicState(gameTime, p, gliderTransforms[p], gliderVelocities[p]);
                }
            }

            //Update failure/completion states
            if (TimeRemaining <= 0 ||
                cm[0].CratesDeliveredCount + cm[1].CratesDeliveredCount >= dc.PlatformCount)
            {
                //If anyone managed to deliver at least one crate, they pass...
                if (cm[0].CratesDeliveredCount + cm[1].CratesDeliveredCount >= 1)
                {
                    playerStates[0] = ChallengeState.Completed;
                    playerStates[1] = ChallengeState.Completed;
                }
                else
                {
                    playerStates[0] = ChallengeState.Failed;
                    playerStates[1] = ChallengeState.Failed;
                }

                //In the cooperative mode, the player doesn't need to
                //be in the same state as the challenge, but when either
                //person completes or both people fail, that will be the
                //final state for the challenge
            }

            // Called every frame, whether or not the end condition was met.
            UpdateCompletionState();

            //Now call the base...
            base.InProgress(gameTime, gliderVelocities, gliderTransforms, previousGliderPositions, gliderBodies, actionsPressed);

            //And finally check to see if when all is done, they're trying to move the crates around...
            for (int p = 0; p < 2; p++)
            {
                // Runs after the base update, so a player already Completed or Failed this frame
                // cannot grab or release crates.
                if (playerStates[p] == ChallengeState.InProgress)
                {
                    cm[p].AttachAndReleaseCrates(gameTime, gliderVelocities[p], gliderTransforms[p], gliderBodies[p], actionsPressed[p]);
                }
            }
        }

        protected override void Failed(GameTime gameTime, bool[] actionsPressed, Matrix[] gliderTransforms)
        {
            //Keep the platforms animating
            dc.UpdatePlatformLowerOutOfSight(gameTime);

            //Keep the crates following the gliders
            cm[0].UpdateCrates(gameTime, gliderTransforms[0]);
            cm[1].UpdateCrates(gameTime, gliderTransforms[1]);

            base.Failed(gameTime, actionsPressed, gliderTransforms);
        }

        protected override void Completed(PlayerIndex[] controllingPlayers, GameTime gameTime, bool[] actionsPressed, Matrix[] gliderTransforms)
        {
            //Keep the platforms animating
            dc.UpdatePlatformLowerOutOfSight(gameTime);

            //Keep the crates following the gliders
            cm[0].UpdateCrates(gameTime, gliderTransforms[0]);
            cm[1].UpdateCrates(gameTime, gliderTransforms[1]);

            //Now continue onto the base
            base.Completed(controllingPlayers, gameTime, actionsPressed, gliderTransforms);
        }

        public override void UpdateHUDInfo(HUDUpdateInfo[] updateInfos, BaseCamera[] cameras)
        {
            base.UpdateHUDInfo(updateInfos, cameras);

            //In the case of the cooperative mode, most (if not all) of the inherited class's elements
            //are stored in the primary player only.

            //First, turn off targets available, wo don't end up with a bunch of arrows pointing around
            for (int p = 0; p < 2; p++)
            {
                for (int t = 0; t < 2; t++)
                {
                    // Both compass slots (0 for platform, 1 for clock) are cleared each frame, so
                    // only targets found below are shown.
                    updateInfos[p].targetAvailable[t] = false;
                }
            }

            //Lets fill in the HUD details for the challenge
            HUDUpdateInfo primaryInfo = updateInfos[0];
            primaryInfo.challengeTargetsCleared = cm[0].CratesDeliveredCount + cm[1].CratesDeliveredCount;
            primaryInfo.challengeTargetsTotal = dc.PlatformCount;
            primaryInfo.challengeScore = challengeScore;
            primaryInfo.trueChallengeScore = challengeScore + ChallengeScoreBank;
            primaryInfo.bonusScore = (long)(TimeRemaining * 100.0f);

            //Check for the nearest target - there's always one open, guaranteed or we wouldn't be playing this mode...
            if (dc.PlatformCount == 0)
            {
                return;
            }

            for (int p = 0; p < 2; p++)
            {
                //Look for the nearest platform to deliver to
                Vector3 target;
                bool crateDelivered = dc.GetNearestPlatformPosition(cameras[p].Position, out target);

                // The flag holds the result of the platform lookup; the compass only updates when
                // a platform is found.
                if (crateDelivered)
                {
                    //Update the position of the closest target
                    Challenge.UpdateNearestCompassTarget(updateInfos[p], target, 0, cameras[p]);
                }

                Clock nextClock = clocks.NearestVisibleClock(cameras[p].Position);
                if (nextClock != null)
                {
                    //Update the position of the next clock we need to hunt
                    Challenge.UpdateNearestCompassTarget(updateInfos[p], nextClock.Position, 1, cameras[p]);
                }
            }
        }

        public override GetFocusPositionCallback GetFocusPositionDelegate(int player)
        {
            return cm[player].GetFocusPositionDelegate();
        }

        protected override void ShowFlyingHUD(bool show)
        {
            //Enable the 'nearest target' component of our inherited class's HUD...
            challengeData.Visible = show;

            //And don't forget the base...
            base.ShowFlyingHUD(show);
        }

        public override bool OnGliderCrashed(GameTime gameTime, int player, out Matrix? reInitTransform, out Vector3? reinitVelocity)
        {
            // A crash drops the crate that player is carrying before the base respawn logic runs.
            cm[player].DetachCurrentCrate();

            return base.OnGliderCrashed(gameTime, player, out reInitTransform, out reinitVelocity);
        }
    }
}
