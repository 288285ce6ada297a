using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Jitter.Dynamics;
using Fentato.Engine;
using AvaGlide;
using AvaGlide.HUD;
using SynapseGaming.LightingSystem.Core;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// Represents an AvaGlide Ring Rush Split/Competitive B (vs. ring rush) Challenge.
    /// </summary>
    internal class RingRushSplitCompetitiveB : TimedSplitCompetitiveChallenge
    {
        /// <summary>
        /// One ring-rush state per player; index 0 is the left viewport and index 1 the right.
        /// </summary>
        RingRushCommon[] rrc;
        HUDChallengeRingRush[] ringRushHUDs;

        /// <summary>
        /// Split/Competitive B Challenge constructor.
        /// </summary>
        /// <param name="challengeManager">Challenge manager.</param>
        /// <param name="name">Challenge name.</param>
        /// <param name="worldName">Name of the next world (or "MainMenu").</param>
        /// <param name="timeLimit">Time limit</param>
        public RingRushSplitCompetitiveB(ChallengeManager challengeManager, string name, string worldName, float timeLimit)
            : base(challengeManager, name, worldName, timeLimit)
        {
            eventBits = ChallengeTypesPlayedFlags.VsRingRush;
            rrc = new RingRushCommon[2];
            rrc[0] = new RingRushCommon();
            rrc[1] = new RingRushCommon();
        }

        /// <summary>
        /// Loads Split/Competitive B content for rendering this instance.
        /// </summary>
        /// <param name="content">Content manager.</param>
        public override void LoadRenderContent(ContentManager content)
        {
            rrc[0].LoadRenderContent(content);
            rrc[1].LoadRenderContent(content);
        }

        /// <summary>
        /// Loads Split/Competitive B content for this instance.
        /// </summary>
        /// <param name="content">Content manager.</param>
        public override void LoadContent(ContentManager content)
        {
            rrc[0].LoadContent(content);
            rrc[1].LoadContent(content);
            // Both ring-rush states load before the base challenge content.
            base.LoadContent(content);
        }

        /// <summary>
        /// Loads HUD content.
        /// </summary>
        public override void LoadHUDContent()
        {
            ringRushHUDs = new HUDChallengeRingRush[2];

            for (int i = 0; i < 2; i++)
            {
                ViewportLocation viewLocation = (i == 0 ? ViewportLocation.TwoPlayerLeft : ViewportLocation.TwoPlayerRight);
                ringRushHUDs[i] = new HUDChallengeRingRush(viewLocation);
                
                HUDManager.Instance.AddElement(ringRushHUDs[i]);
            }

            // The ring-rush HUDs must exist before base.LoadHUDContent, and the score popups below
            // are placed relative to their rects.
            base.LoadHUDContent();

            for (int i = 0; i < 2; i++)
            {
                // On small screens the score popup is anchored near the bottom of the ring-rush
                // HUD with a 36-pixel offset; otherwise it is anchored at the top.
                if (HUDManager.Instance.Graphics.Viewport.Width <= 800)
                {
                    hudScoresAdded[i].SetStartPosition(ringRushHUDs[i].Rect.Left - ringRushHUDs[i].Rect.Width, (int)ringRushHUDs[i].Rect.Bottom - 36, HUDBase.HAlignment.Left);
                }
                else
                {
                    hudScoresAdded[i].SetStartPosition(ringRushHUDs[i].Rect.Left - ringRushHUDs[i].Rect.Width, (int)ringRushHUDs[i].Rect.Top);
                }
            }
        }

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        public override void Unload()
        {
            rrc[0].Unload();
            rrc[1].Unload();

            for (int i = 0; i < 2; i++)
            {
                // The HUDs added in LoadHUDContent are removed here so the HUD manager holds no
                // stale elements.
                HUDManager.Instance.RemoveElement(ringRushHUDs[i]);
            }
            
            ringRushHUDs = null;
            base.Unload();
        }

        /// <summary>
        /// Resets this challenge instance.
        /// </summary>
        /// <param name="quickReset">Do not adjust camera positions.</param>
        public override void Reset(bool quickReset)
        {
            rrc[0].Reset();
            rrc[1].Reset();
            base.Reset(quickReset);
        }

        /// <summary>
        /// Updates a challenge while the race is in progress.
        /// </summary>
        /// <param name="gameTime">Current game time.</param>
        /// <param name="gliderVelocities">Array of players' glider velocities.</param>
        /// <param name="gliderTransforms">Array of players' glider transforms.</param>
        /// <param name="previousGliderPositions">Array of players' previous glider positions.</param>
        /// <param name="gliderBodies">Array of player's glider bodies.</param>
        /// <param name="actionsPressed">Action states.</param>
        protected override void InProgress(
            GameTime gameTime,
            Vector3[] gliderVelocities,
            Matrix[] gliderTransforms,
            Vector3[] previousGliderPositions,
            RigidBody[] gliderBodies,
            bool[] actionsPressed)
        {
            // The completion state is refreshed first so a player who has already won or failed is
            // caught before the rings move.
            UpdateCompletionState();

            // Ring rush
            currentPlayer = 0;

            while (currentPlayer < 2)
            {
                // A checkpoint index past the end (or below zero) means every ring has been
                // cleared for this player.
                if (rrc[currentPlayer].currentCheckpoint < 0 || rrc[currentPlayer].currentCheckpoint >= rrc[currentPlayer].checkpointRingIndices.Length)
                {
                    playerStates[currentPlayer] = ChallengeState.Completed;
                }
                else if (CurrentState == ChallengeState.InProgress)
                {
                    int prevCheckpointRingIndex = 0;

                    // A negative previousCheckpoint means no checkpoint has been passed yet, so
                    // ring index 0 is used.
                    if (rrc[currentPlayer].previousCheckpoint >= 0)
                    {
                        prevCheckpointRingIndex = rrc[currentPlayer].checkpointRingIndices[rrc[currentPlayer].previousCheckpoint];
                    }

                    rrc[currentPlayer].RotateAndScaleRings(
                        gameTime,
                        prevCheckpointRingIndex,
                        gliderTransforms[currentPlayer]);

                    if (playerStates[currentPlayer] == ChallengeState.InProgress)
                    {
                        Vector3 position = gliderTransforms[currentPlayer].Translation;

                        // This may change position before the ring pass test, so the test uses the
                        // adjusted segment.
                        AdjustGliderPositionsForIntersections(
                            ref position,
                            ref previousGliderPositions[currentPlayer],
                            gliderTransforms[currentPlayer].Up);

                        bool sideFlag = true;

                        if (rrc[currentPlayer].CheckRingsPassed(
                            this,
                            gameTime,
                            prevCheckpointRingIndex,
                            previousGliderPositions[currentPlayer],
                            position,
                            sideFlag))
                        {
                            // A new physics state is recorded only when a ring was passed this
                            // frame.
                            UpdateLatestPhysicState(gameTime, currentPlayer, gliderTransforms[currentPlayer], gliderVelocities[currentPlayer]);
                        }

                        // update tween on last hit ringEffectOverlays				
                        rrc[currentPlayer].RotateAndScaleRingHighlight(gameTime);
                    }
                }

                currentPlayer++;
            }
            
            base.InProgress(
               gameTime,
               gliderVelocities,
               gliderTransforms,
               previousGliderPositions,
               gliderBodies,
               actionsPressed);
        }

        /// <summary>
        /// Updates the completion state of this challenge based on the best scores.
        /// </summary>
        protected override void UpdateCompletionState()
        {
            base.UpdateCompletionState();
            
            if (CurrentState == ChallengeState.InProgress)
            {
                // Override for ring rush win conditions
                int winnerIndex  = -1;
                int failureIndex = -1;

                // When one player fails while the other is still flying, the survivor wins only if
                // their score plus banked score is strictly ahead. A tie leaves both states
                // unchanged.
                if (playerStates[0] == ChallengeState.Failed && playerStates[1] == ChallengeState.InProgress)
                {
                    failureIndex = 0;
                    winnerIndex  = 1;
                }
                else if (playerStates[1] == ChallengeState.Failed && playerStates[0] == ChallengeState.InProgress)
                {
                    failureIndex = 1;
                    winnerIndex  = 0;
                }

                if (winnerIndex != -1 && failureIndex != -1)
                {
                    // Adjust for banked scores in this case
                    if (challengeScores[winnerIndex] + challengeScoreBanks[winnerIndex] > 
                        challengeScores[failureIndex] + challengeScoreBanks[failureIndex])
                    {
                        playerStates[winnerIndex] = ChallengeState.Completed;
                        // The base completion logic runs again so the overall state reflects the
                        // newly completed player.
                        base.UpdateCompletionState();
                    }
                }
            }
        }

        /// <summary>
        /// Automatically shows the compass.
        /// </summary>
        public override void FlashCompass()
        {
            // Fade in for 0.25 s, show for 1.5 s, fade out for 0.25 s.
            compasses[currentPlayer].AutoShow(0.25f, 1.5f, 0.25f);
        }

        /// <summary>
        /// Shows or hides the flying HUD for this challenge.
        /// </summary>
        /// <param name="show">Whether to show the HUD or not.</param>
        protected override void ShowFlyingHUD(bool show)
        {
            for (int i = 0; i < 2; i++)
            {
                ringRushHUDs[i].Visible = show;
            }

            base.ShowFlyingHUD(show);
        }

        /// <summary>
        /// Updates the HUDUpdateInfo from the current challenge state.
        /// </summary>
        /// <param name="updateInfos">Update info array for players.</param>
        /// <param name="cameras">Cameras array.</param>
        public override void UpdateHUDInfo(HUDUpdateInfo[] updateInfos, BaseCamera[] cameras)
        {
            base.UpdateHUDInfo(updateInfos, cameras);

            // HUD values for both player states
            for (int p = 0; p < 2; p++)
            {
                HUDUpdateInfo updateInfo = updateInfos[p];
                BaseCamera camera        = cameras[p];

                // Clear out targets
                for (int i = 0; i < HUDCompass.MAX_TARGETS; i++)
                {
                    // Targets are cleared every frame; only a player still racing with a valid
                    // checkpoint gets one back.
                    updateInfo.targetAvailable[i] = false;
                }

                // Ring Rush stats
                if (rrc[p].rings == null)
                {
                    updateInfo.challengeRingsTotal = 0;
                    updateInfo.challengeRingsCleared = 0;
                    updateInfo.challengeScore = 0;
                }
                else
                {
                    updateInfo.challengeRingsTotal = rrc[p].checkpointRingIndices.Length;
                    updateInfo.challengeRingsCleared = rrc[p].currentCheckpoint;
                    updateInfo.challengeScore = challengeScores[p];
                    updateInfo.trueChallengeScore = challengeScores[p] + challengeScoreBanks[p];
                    // Each remaining second is worth 100 points, e.g. 12.5 s gives 1250.
                    updateInfo.bonusScore = (long)(GetTimeRemaining(p) * 100);
                    
                    // Ring rush compass indicators
                    if (playerStates[p] == ChallengeState.InProgress && 
                        rrc[p].currentCheckpoint >= 0 && 
                        rrc[p].currentCheckpoint < rrc[p].checkpointRingIndices.Length)
                    {
                        UpdateNearestCompassTarget(updateInfo, rrc[p].CurrentCheckpointPosition, 0, camera);
                    }
                }
            }
        }

        public override float GetMaxDuration()
        {
            // Only player 0's ring set is used, which assumes both players have identical courses.
            return originalTimeLimit + rrc[0].GetMaxTimeAdded();
        }

        public override void ShowObjectsForPlayer(int player, bool show)
        {
            // ClearFromRender nulls this object, so this may be called after the challenge has
            // been removed from rendering.
            if (rrc[player].challengeSceneObject == null)
            {
                return;
            }

            if (show)
            {
                rrc[player].challengeSceneObject.Visibility = ObjectVisibility.RenderedAndCastShadows;
            }
            else
            {
                rrc[player].challengeSceneObject.Visibility = ObjectVisibility.Hidden;
            }

            rrc[player].ShowAllRings(show);
        }

        /// <summary>
        /// Submits this instance for rendering.
        /// </summary>
        public override void SubmitToRender()
        {
            for (int p = 0; p < 2; p++)
            {
                rrc[p].SubmitToRender();

                if (rrc[p].challengeSceneObject != null)
                    RenderManager.Instance.Submit(rrc[p].challengeSceneObject);
            }
        }

        /// <summary>
        /// Clears this instance from rendering.
        /// </summary>
        public override void ClearFromRender()
        {
            for (int p = 0; p < 2; p++)
            {
                if (rrc[p].challengeSceneObject != null)
                {
                    RenderManager.Instance.Remove(rrc[p].challengeSceneObject);
                    // The object is nulled so SubmitToRender and ShowObjectsForPlayer skip it
                    // until it is recreated.
                    rrc[p].challengeSceneObject = null;
                }
            }
        }
    }
}
