using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Jitter.Dynamics;
using AvaGlide.HUD;
using Fentato.Engine;
using System;
using Fentato;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// The cooperative split screen collector class
    /// </summary>
    internal class CollectorSplitCooperative : TimedSplitCooperativeChallenge
    {
        private CollectorCommon cc;
        /// <summary>
        /// The star count and multiplier are shared by both players and passed by ref to
        /// CollectorCommon.
        /// </summary>
        private int starsCollectedCount;
        private float multiplier;

        private HUDChallengeStars challengeData;

        public CollectorSplitCooperative(ChallengeManager challengeManager, string name, string worldName, float timeLimit)
            : base(challengeManager, name, worldName, timeLimit)
        {
            eventBits = ChallengeTypesPlayedFlags.CoopCollector;
            cc = new CollectorCommon();
        }

        public override void LoadRenderContent(ContentManager content)
        {
            cc.LoadRenderContent(content);
        }

        public override void SubmitToRender()
        {
            cc.SubmitToRender();

            //Let our inheritors submit their stuff
            base.SubmitToRender();
        }

        public override void LoadContent(ContentManager content)
        {
            cc.LoadContent(content);

            starsCollectedCount = 0;
            // Both are cleared here as well as in Reset, so a run starts at a count of zero and a
            // multiplier of 1.
            multiplier = 1.0f;

            //Make sure the inheriting classes load their content as well...
            base.LoadContent(content);
        }

        public override void LoadHUDContent()
        {
            //Create the elements
            challengeData = new HUDChallengeStars();
            HUDManager.Instance.AddElement(challengeData);

            //Load the remainder of the elements in from the inheriting class
            base.LoadHUDContent();

            //Update the positions for the score added
            hudScoreAdded.SetStartPosition(challengeData.Rect.Left - challengeData.Rect.Width, challengeData.Rect.Top);
        }

        public override void Unload()
        {
            cc.Unload();

            //Unload the HUD...
            HUDManager.Instance.RemoveElement(challengeData);

            //Clear out the HUD element as well, so it can be GC'ed
            challengeData = null;

            //Okay, let the split and cooperative right up the challenge
            base.Unload();
        }

        public override void Reset(bool quickReset)
        {
            cc.Reset();

            starsCollectedCount = 0;
            multiplier = 1.0f;

            base.Reset(quickReset);
        }

        protected override void InProgress(GameTime gameTime, Vector3[] gliderVelocities, Matrix[] gliderTransforms, Vector3[] previousGliderPositions, RigidBody[] gliderBodies, bool[] actionsPressed)
        {
            //Update the stars waving/bobbing up and down & rotating
            cc.UpdateScalesAndRotations(gameTime, gliderTransforms);

            //See through the previous glider positions and see if there's any line/star intersections.
            //If so, mark the star as collected...
            for (int p = 0; p < 2; p++)
            {
                Vector3 endPosition = gliderTransforms[p].Translation;
                Challenge.AdjustGliderPositionsForIntersections(ref endPosition, ref previousGliderPositions[p], gliderTransforms[p].Up);

                int scoreValue = 0;
                float clockTimeValue = 0.0f;
                // Each player's sweep segment is tested in turn, so player 1 sees the multiplier
                // after any change from player 0's pickups.
                cc.CheckStarsAndClocksPassed(previousGliderPositions[p], endPosition, ref multiplier, ref starsCollectedCount, out scoreValue, out clockTimeValue);

                if (scoreValue > 0)
                {
                    //We've collected a star, so add to the score bank
                    AddScoreToBank(scoreValue);
                }

                if (clockTimeValue > 0.0f)
                {
                    //We've passed a clock, so add to the time bank
                    AddTimeToBank(clockTimeValue);
                }

                //If we've had any change in state, update our alert collection
                if (scoreValue > 0 || clockTimeValue > 0.0f)
                {
                    UpdateLatestPhysicState(gameTime, p, gliderTransforms[p], gliderVelocities[p]);
                }
            }

            //Call the base
            base.InProgress(gameTime, gliderVelocities, gliderTransforms, previousGliderPositions, gliderBodies, actionsPressed);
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
                    updateInfos[p].targetAvailable[t] = false;
                }
            }

            //Lets fill in the HUD details for the stars collected challenge
            HUDUpdateInfo primaryInfo = updateInfos[0];

            //Check for the condition where the valid 
            //stars are 0. Standard reset, except for in
            //pre-game phase...
            if (!cc.ValidStars)
            {
                primaryInfo.challengeStarsCollected = 0;
                primaryInfo.challengeStarsMultiplier = 1.0f;
                primaryInfo.challengeScore = 0;

                return;
            }

            primaryInfo.challengeStarsCollected = starsCollectedCount;
            primaryInfo.challengeStarsMultiplier = multiplier;
            primaryInfo.challengeScore = challengeScore;
            primaryInfo.trueChallengeScore = challengeScore + ChallengeScoreBank;
            primaryInfo.bonusScore = (long)(TimeRemaining * 100.0f);

            for (int p = 0; p < 2; p++)
            {
                //Check the next star
                Star nextStar = cc.NearestVisibleStar(cameras[p].Position);
                if (nextStar != null)
                {
                    //Update the position of the next star we need to hunt
                    Challenge.UpdateNearestCompassTarget(updateInfos[p], nextStar.Position, 0, cameras[p]);
                }

                Clock nextClock = cc.NearestVisibleClock(cameras[p].Position);
                if (nextClock != null)
                {
                    //Update the position of the next clock we need to hunt
                    Challenge.UpdateNearestCompassTarget(updateInfos[p], nextClock.Position, 1, cameras[p]);
                }
            }
        }
        
        protected override void ShowFlyingHUD(bool show)
        {
            //Enable the 'nearest target' component of our inherited class's HUD...
            challengeData.Visible = show;

            //And don't forget the base...
            base.ShowFlyingHUD(show);
        }

        public override float GetMaxDuration()
        {
            // The maximum possible length includes every clock bonus that can be collected on the
            // level.
            return originalTimeLimit + cc.GetMaxTimeAdded();
        }
    }
}
