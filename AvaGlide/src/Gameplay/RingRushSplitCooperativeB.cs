/*
 * Runs a two-player split-screen cooperative ring-rush challenge on one shared RingRushCommon
 * course. Each frame, InProgress copies one player's checkpoint progress into that shared object,
 * checks which rings the player flew through, and copies the progress back. A checkpoint only pays
 * out once both players have cleared it. The first player to clear it starts a pot of points that
 * drains over time, and the second player's result decides how much is banked. Setup must run
 * LoadRenderContent, then LoadContent, then Reset, because each step uses objects or arrays that
 * the earlier one creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvaGlide.HUD;
using Jitter.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SynapseGaming.LightingSystem.Rendering;

using Fentato.Engine;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// Per-player arrays are indexed by player, while passedRingsFlags and scoreSavings are indexed
    /// by ring and by checkpoint. Several places index player 1 directly, so the code assumes two
    /// players.
    /// </summary>
    class RingRushSplitCooperativeB : TimedSplitCooperativeChallenge
    {
        /// <summary>
        /// Masks for passedRingsFlags: bits 0 and 1 are full passes by players 0 and 1, and bits 2
        /// and 3 are their near misses.
        /// </summary>
        const byte BOTH_PLAYERS_PASSED = 0x3;
        const byte BOTH_PLAYERS_NEAR_MISSED = 0xC;
        /// <summary>
        /// Pot drain rate and floor. A 1000-point pot loses 100 per second, so it reaches the 100
        /// floor after 9 seconds and stays there.
        /// </summary>
        const float SCORE_SAVED_LOSS_PER_SECOND = 100.0f;
        const float MINIMUM_SCORE_PER_RING = 100.0f;
        
        const int COOP_CHECKPOINT_POINTS = 1000;
        const int COOP_BONUS_RING_POINTS = 250;
        /// <summary>
        /// Seconds added to the team clock for each full checkpoint pass by either player, except
        /// on the final checkpoint.
        /// </summary>
        const int COOP_CHECKPOINT_TIME_ADDED = 5;

        RingRushCommon rrc;
        HUDChallengeRingRush ringRushHUD;
        HUDValueAdded hudScoreSaved;

        /// <summary>
        /// For example, a full pass by player 1 plus a near miss by player 0 gives 0x2 | 0x4 = 0x6.
        /// Bonus rings get the player's low bit whatever the result.
        /// </summary>
        byte[] passedRingsFlags;    // Bitfield of passed status by player for each ring in the challenge
                                    // The 2 low-order bits mark a full pass by each player's index,
                                    // the next 2 bits mark a near miss by each player's index

                                    // This takes a fair amount of space memory, but reduces amount of GC necessary
        int[] currentCheckpoints;
        /// <summary>
        /// Index into rrc.checkpointRingIndices of the last checkpoint each player cleared. -1
        /// means none yet, so scanning starts at ring 0.
        /// </summary>
        int[] previousCheckpoints;
        /// <summary>
        /// Game time in seconds when each player last hit a checkpoint ring. It is handed to rrc
        /// before ring rotation.
        /// </summary>
        float[] lastCheckpointRingTimes;
        
        /// <summary>
        /// One checkpoint highlight per player. Index 0 reuses rrc's own scene object, and index 1
        /// is a separately loaded model.
        /// </summary>
        SceneObject[] challengeSceneObjects;

        /// <summary>
        /// One pending pot per checkpoint, set when the first player clears it and banked or zeroed
        /// when the second does.
        /// </summary>
        float[] scoreSavings;

        /// <summary>
        /// Only the player-sized arrays are allocated here. The ring-sized arrays wait for
        /// LoadContent, because their lengths are only known once rrc has loaded the course.
        /// </summary>
        public RingRushSplitCooperativeB(ChallengeManager challengeManager,
                                  string name,
                                  string worldName,
                                  float timeLimit)
            : base(challengeManager, name, worldName, timeLimit)
        {
            eventBits = ChallengeTypesPlayedFlags.CoopRingRush;
            rrc = new RingRushCommon();
            currentCheckpoints  = new int[numPlayers];
            previousCheckpoints = new int[numPlayers];
            lastCheckpointRingTimes = new float[numPlayers];

            challengeSceneObjects = new SceneObject[numPlayers];
        }

        public override void LoadRenderContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            // rrc must be loaded first, because slot 0 takes its challengeSceneObject.
            rrc.LoadRenderContent(content);

            // Set the second checkpoint ring scene object
            challengeSceneObjects[0] = rrc.challengeSceneObject;
            Model checkpointRingModel2 = content.Load<Model>("Models/Common/RingArrows");
            challengeSceneObjects[1] = new SceneObject(checkpointRingModel2);
            challengeSceneObjects[1].UpdateType = SynapseGaming.LightingSystem.Core.UpdateType.Dynamic;
            challengeSceneObjects[1].Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.RenderedAndCastsShadows;
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            rrc.LoadContent(content);

            // Sized after rrc.LoadContent, from the number of checkpoints and rings it loaded.
            scoreSavings = new float[rrc.checkpointRingIndices.Length];
            passedRingsFlags = new byte[rrc.rings.Count];

            for (int i = 0; i < scoreSavings.Length; i++)
            {
                scoreSavings[i] = 0;
            }

            for (int i = 0; i < passedRingsFlags.Length; i++)
            {
                passedRingsFlags[i] = 0x0;
            }

            for (int i = 0; i < numPlayers; i++)
            {
                currentCheckpoints[i] = 0;
                previousCheckpoints[i] = -1;
                lastCheckpointRingTimes[i] = 0;
                // Starts both highlights at the first ring. This dereferences the scene objects,
                // so LoadRenderContent must have run, and run again after any ClearFromRender.
                challengeSceneObjects[i].World = rrc.rings[0].Transform;
            }

            base.LoadContent(content);
        }

        public override void LoadHUDContent()
        {
            ringRushHUD = new HUDChallengeRingRush();
            // The saved-pot display sits one HUD width to the left of the ring-rush panel, at its
            // bottom edge. The base class's score-added display is moved to the top of the same
            // column after the base call.
            hudScoreSaved = new HUDValueAdded(ringRushHUD.Rect.Left - ringRushHUD.Rect.Width, ringRushHUD.Rect.Bottom,
                HUDBase.HAlignment.Left, Color.Gold);
            hudScoreSaved.X_OFFSET = 0;
            hudScoreSaved.Y_OFFSET = 0;

            // A zero rise speed keeps the pot value fixed in place while it fades.
            hudScoreSaved.MOVE_UP_SPEED = 0;
            hudScoreSaved.SetStartPosition(ringRushHUD.Rect.Left - ringRushHUD.Rect.Width, ringRushHUD.Rect.Bottom);

            HUDManager.Instance.AddElement(ringRushHUD);
            HUDManager.Instance.AddElement(hudScoreSaved);

            base.LoadHUDContent();
            hudScoreAdded.SetStartPosition(ringRushHUD.Rect.Left - ringRushHUD.Rect.Width, ringRushHUD.Rect.Top);
        }

        public override void Unload()
        {
            rrc.Unload();

            HUDManager.Instance.RemoveElement(ringRushHUD);
            HUDManager.Instance.RemoveElement(hudScoreSaved);
            ringRushHUD = null;
            hudScoreSaved = null;

            base.Unload();
        }

        public override void Reset(bool quickReset)
        {
            rrc.Reset();

            // Repeats LoadContent's clearing on the existing arrays without reallocating them, so
            // LoadContent must already have run.
            for (int i = 0; i < scoreSavings.Length; i++)
            {
                scoreSavings[i] = 0;
            }

            for (int i = 0; i < passedRingsFlags.Length; i++)
            {
                passedRingsFlags[i] = 0x0;
            }

            for (int i = 0; i < numPlayers; i++)
            {
                currentCheckpoints[i] = 0;
                previousCheckpoints[i] = -1;
                lastCheckpointRingTimes[i] = 0;
                challengeSceneObjects[i].World = rrc.rings[0].Transform;
            }

            hudScoreSaved.Clear();

            base.Reset(quickReset);
        }

        protected override void InProgress(GameTime gameTime, Vector3[] gliderVelocities, Matrix[] gliderTransforms, Vector3[] previousGliderPositions, RigidBody[] gliderBodies, bool[] actionsPressed)
        {
            // player index independant processing
            for (int pi = 0; pi < numPlayers; pi++)
            {
                // Make sure we're in a state to go on
                if (currentCheckpoints[pi] < 0 || currentCheckpoints[pi] >= rrc.checkpointRingIndices.Length)
                {
                    // Reset so no exceptions thrown
                    playerStates[pi] = ChallengeState.Completed;
                    UpdateCompletionState();
                    continue;
                }

                if (playerStates[pi] == ChallengeState.InProgress)
                {
                    int startIndex = 0;
                    // Scanning starts just after the last cleared checkpoint ring. For example,
                    // with checkpoint rings at {4, 9, 15} and previous checkpoint 0, the scan
                    // starts at ring 5.
                    if (previousCheckpoints[pi] >= 0) startIndex = rrc.checkpointRingIndices[previousCheckpoints[pi]] + 1;

                    // Loads this player's progress into the shared rrc, which the calls below read
                    // and advance.
                    rrc.currentCheckpoint = currentCheckpoints[pi];
                    rrc.previousCheckpoint = previousCheckpoints[pi];

                    //optimization: rtation of rings does not depend on which glider passed through, so only rotate once
                    if (pi == 0 || currentCheckpoints[0] != currentCheckpoints[1])
                    {
                        rrc.lastCheckpointRingTime = lastCheckpointRingTimes[pi];
                        rrc.RotateAndScaleRings( gameTime, startIndex, gliderTransforms );
                    }

                    Vector3 gliderPos = gliderTransforms[pi].Translation;

                    AdjustGliderPositionsForIntersections(ref gliderPos, ref previousGliderPositions[pi], gliderTransforms[pi].Up);

                    // The physics state is only recorded on a frame in which a ring was passed.
                    if (CheckRingsPassed(pi, gameTime, startIndex, previousGliderPositions[pi], gliderPos, true))
                        UpdateLatestPhysicState(gameTime, pi, gliderTransforms[pi], gliderVelocities[pi]);

                    // Writes rrc's possibly advanced progress back into this player's slots,
                    // before the next player overwrites rrc.
                    currentCheckpoints[pi] = rrc.currentCheckpoint;
                    previousCheckpoints[pi] = rrc.previousCheckpoint;

                    rrc.RotateAndScaleRingHighlight( gameTime, challengeSceneObjects[pi] );
                }
            }

            // run these once regardless of # of players
            UpdateScoreSaving(gameTime);

            base.InProgress(gameTime, gliderVelocities, gliderTransforms, previousGliderPositions, gliderBodies, actionsPressed);
        }

        /// <summary>
        /// True if either the player's pass bit or near-miss bit is set. For player 1 these are
        /// bits 1 and 3.
        /// </summary>
        bool PlayerClearedCheckpoint( int checkpointIndex, int player )
        {
            return (((passedRingsFlags[checkpointIndex] >> player) & 0x1) == 0x1) ||
                    (((passedRingsFlags[checkpointIndex] >> (player + 2)) & 0x1) == 0x1);
        }

        bool BothPlayersClearedCheckpoint( int checkpointIndex )
        {
            return PlayerClearedCheckpoint(checkpointIndex, 0) && PlayerClearedCheckpoint(checkpointIndex, 1);
        }

        bool BothPlayersNearMissedCheckpoint( int checkpointIndex )
        {
            // Equal to 12 (0xC) only when both near-miss bits are set and neither pass bit is.
            return( passedRingsFlags[checkpointIndex] == 12 );
        }

        bool BothPlayersPassedCheckpoint( int checkpointIndex )
        {
            // Equal to 3 only when both players passed fully and neither near-missed.
            return( passedRingsFlags[checkpointIndex] == 3 );
        }

        /// <summary>
        /// Scans from startIndex up to and including the current checkpoint's ring. Every hit ends
        /// the loop with a break, so at most one ring is handled per call. Returns true if any ring
        /// was passed, including a checkpoint this player had already cleared.
        /// </summary>
        public bool CheckRingsPassed(int player, GameTime gameTime, int startIndex,
            Vector3 previousGliderPosition, Vector3 correctedGliderPosition, bool allowNearMisses)
        {
            bool passedAnyRings = false;

            for (int i = startIndex; i < rrc.rings.Count && rrc.currentCheckpoint < rrc.checkpointRingIndices.Length && 
                    i <= rrc.checkpointRingIndices[rrc.currentCheckpoint]; i++)
            {
                Ring currentRing = rrc.rings[i];
                // Hidden rings, and rings whose Scale is below 1 (still growing, or bonus rings
                // marked as taken below), are not tested.
                if (!currentRing.Visible || currentRing.Scale < 1) continue;

                Ring.PassedResult result = currentRing.Passed(previousGliderPosition, correctedGliderPosition, allowNearMisses);
                // Because && binds tighter than ||, the ring is skipped if the result is neither
                // Passed nor NearMiss, or if it is a near miss while near misses are disallowed.
                if (result != Ring.PassedResult.Passed && result != Ring.PassedResult.NearMiss ||
                    ( allowNearMisses == false && result != Ring.PassedResult.Passed )) continue;
                    
                passedAnyRings = true;

                if (currentRing.CheckpointRing)
                {
                    // If the player already hit this checkpoint ring, this is probably the other glider flying back toward it
                    if( PlayerClearedCheckpoint(i, player) ) break;

                    if( result == Ring.PassedResult.Passed )
                    {
                        // A full pass sets the player's low bit, and a near miss sets the bit two
                        // places higher.
                        passedRingsFlags[i] = (byte)(passedRingsFlags[i] | (0x1 << player));
                        SoundManager.Instance.PlayCue("RingBling");
                    }
                    else if( result == Ring.PassedResult.NearMiss )
                    {
                        passedRingsFlags[i] = (byte)(passedRingsFlags[i] | (0x1 << (player+2)));
                        SoundManager.Instance.PlayCue("RingMiss");
                    }

                    lastCheckpointRingTimes[player] = (float)gameTime.TotalGameTime.TotalSeconds;

                    // if both players cleared the checkpoint, get the checkpoint points
                    if ( BothPlayersClearedCheckpoint(i)) 
                    {
                        // Hides the instanced ring by giving it a zero-scale transform.
                        InstanceManager.Instance.ContainerList[currentRing.InstanceContainerIndex].transforms[currentRing.InstanceIndex] = Matrix.CreateScale(0f);
                        currentRing.Visible = false;

                        // Payout once both have cleared: two near misses give 0, and two full
                        // passes bank the drained pot, which is at least 100 once it has drained
                        // to the floor. A mix of pass and near miss banks a flat 100.
                        if ( BothPlayersNearMissedCheckpoint(i) ) // both fucked up
                        {
                            hudScoreSaved.SetValue(0,rrc.currentCheckpoint);
                            scoreSavings[rrc.currentCheckpoint] = 0;
                        }
                        else if( BothPlayersPassedCheckpoint(i) )
                        {
                            AddScoreToBank((long)scoreSavings[rrc.currentCheckpoint]);
                        }
                        else // one player got a near miss and the other got a pass. I think we set this back to constant
                        {
                            hudScoreSaved.SetValue(100,rrc.currentCheckpoint);
                            AddScoreToBank(100);
                        }
                        
                        // Removes the pot from the HUD and zeroes it.
                        hudScoreSaved.Remove(rrc.currentCheckpoint);
                        scoreSavings[rrc.currentCheckpoint] = 0;

                        // Hides and deactivates every ring from the previous checkpoint ring up
                        // to, but not including, the current one, including rings nobody flew
                        // through.
                        if (rrc.previousCheckpoint >= 0)
                        {
                            //in case not all rings are cleared., we would otherwise miss some
                            for ( int j = rrc.checkpointRingIndices[rrc.previousCheckpoint];
                                  j < rrc.checkpointRingIndices[rrc.currentCheckpoint]; j++)
                            {
                                rrc.rings[j].Visible = false;
                                rrc.rings[j].Active = false;
                                
                                InstanceManager.Instance.ContainerList[rrc.rings[j].InstanceContainerIndex].transforms[rrc.rings[j].InstanceIndex] = Matrix.CreateScale(0.0f);
                            }

                        }
                    }
                    // otherwise, make it active again
                    else
                    {
                        // First player to clear: a near miss starts a 100 pot, which sits at the
                        // floor and never drains, and a full pass starts a 1000 pot. The ring
                        // stays active so the partner can still clear it.
                        if( result == Ring.PassedResult.NearMiss )
                        {
                            StartScoreSaving(rrc.currentCheckpoint, (int)(100));
                        }
                        else
                        {
                            StartScoreSaving(rrc.currentCheckpoint, (int)(COOP_CHECKPOINT_POINTS));
                        }

                        currentRing.Active = true;
                    }

                    if (result == Ring.PassedResult.Passed)
                    {
                        // No time is added for the final checkpoint. For example, with 3
                        // checkpoints, clearing index 2 adds none.
                        if (rrc.currentCheckpoint < rrc.checkpointRingIndices.Length - 1)
                        {
                            AddTimeToBank(COOP_CHECKPOINT_TIME_ADDED);
                        }
                    }

                    // Advances only this player's progress. InProgress copies it back into
                    // currentCheckpoints.
                    rrc.previousCheckpoint = rrc.currentCheckpoint;
                    rrc.currentCheckpoint++;

                    // Set up the next ring flash
                    if (rrc.currentCheckpoint < rrc.checkpointRingIndices.Length)
                    {
                        FlashCompass(player);

                        // Activates the non-checkpoint rings of the newly entered section that
                        // nobody has touched (flag 0).
                        for (int j = rrc.checkpointRingIndices[rrc.previousCheckpoint];
                             j < rrc.checkpointRingIndices[rrc.currentCheckpoint]; j++)
                        {
                            if (!rrc.rings[j].CheckpointRing && (passedRingsFlags[j] == 0) )
                            {
                                rrc.rings[j].Active = true;
                            }
                        }
                    }

                    // On the final section there is no following checkpoint, so the reveal loop
                    // below would index past the array. The loop stops here instead.
                    if ( rrc.currentCheckpoint+1 >= rrc.checkpointRingIndices.Length )
                    {
                        // The last one passed! Quit now.
                        break;
                    }

                    // Reveals the section after the new current checkpoint, restoring each
                    // untouched ring's instance transform.
                    for (int j = rrc.checkpointRingIndices[rrc.currentCheckpoint];
                         j < rrc.checkpointRingIndices[rrc.currentCheckpoint + 1]; j++)
                    {
                        // Only show rings of the next section that nobody has passed yet
                        if (passedRingsFlags[j] == 0)
                        {
                            rrc.rings[j].Visible = true;
                            InstanceManager.Instance.ContainerList[rrc.rings[j].InstanceContainerIndex].transforms[rrc.rings[j].InstanceIndex] = rrc.rings[j].Transform;
                        }
                    }

                    break;
                }
                else
                {
                    // The value just under 1 also makes the Scale < 1 check above skip this ring
                    // from now on, for both players.
                    currentRing.Scale = 0.9999f; //Multiplayer remote glider doesn't go by time and physics and shit, just updates directly based on " being scale == 1

                    // Bonus rings get the player's low bit even on a near miss. The flag is then
                    // non-zero, so the section loops never reactivate or reshow the ring.
                    passedRingsFlags[i] = (byte)(passedRingsFlags[i] | (0x1 << player));

                    if( result == Ring.PassedResult.Passed )
                    {
                        SoundManager.Instance.PlayCue("StarCollected");
                        // Only a full pass through a bonus ring scores.
                        AddScoreToBank(COOP_BONUS_RING_POINTS);
                        AddTimeToBank(0f);
                    }

                    break; // we can only go through one at a time as they are all packed together in the line
                }
            }

            return passedAnyRings;
        }

        private void StartScoreSaving(int checkpointIndex, int score)
        {
            // The HUD display time is score / 100 seconds plus the fades. For example, 1000 shows
            // for 10 seconds plus fade-in and fade-out, roughly the 9 seconds the pot takes to
            // drain.
            scoreSavings[checkpointIndex] = score;
            float time = (float)score / MINIMUM_SCORE_PER_RING
                    + hudScoreSaved.FADE_IN_TIME + hudScoreSaved.FADE_OUT_TIME;
            hudScoreSaved.Show(score, checkpointIndex, time);
        }

        //Subtract ScoreSavings.
        private void UpdateScoreSaving(GameTime gameTime)
        {
            // The loss this frame. At 60 frames per second it is about 1.67 points.
            float dtScore = (float)gameTime.ElapsedGameTime.TotalSeconds * SCORE_SAVED_LOSS_PER_SECOND;
            for (int i = 0; i < scoreSavings.Length; i++)
            {

                // Savings at or below the floor, such as 0 or a banked near-miss 100, are never drained.
                if (scoreSavings[i] > MINIMUM_SCORE_PER_RING)
                {
                    scoreSavings[i] -= dtScore;

                    // Clamps at the floor, so a pot never drops below 100 once drained.
                    if (scoreSavings[i] < MINIMUM_SCORE_PER_RING)
                    {
                        scoreSavings[i] = MINIMUM_SCORE_PER_RING;
                    }
                    hudScoreSaved.SetValue((int)scoreSavings[i], i);

                    // If the pot's HUD entry has faded out while the pot still drains, its display
                    // time is re-armed from the current value with the same formula as
                    // StartScoreSaving.
                    if (!hudScoreSaved.IsVisible(i))
                    {
                        float time = (float)scoreSavings[i] / MINIMUM_SCORE_PER_RING
                            + hudScoreSaved.FADE_IN_TIME + hudScoreSaved.FADE_OUT_TIME;
                        hudScoreSaved.SetDisplayTime(time, i);
                    }
                }
            }
        }

        private void FlashCompass(int player)
        {
            // Flashes only the compass of the player who just cleared a checkpoint.
            compasses[player].AutoShow(0.25f, 1.5f, 0.25f);
        }

        protected override void ShowFlyingHUD(bool show)
        {
            ringRushHUD.Visible = show;
            hudScoreSaved.Visible = show;
            base.ShowFlyingHUD(show);
        }

        public override void UpdateHUDInfo(HUDUpdateInfo[] updateInfos, BaseCamera[] cameras)
        {
            base.UpdateHUDInfo(updateInfos, cameras);

            // no target available by default
            for (int pi = 0; pi < 2; pi++)
            {
                for (int tp = 0; tp < numPlayers; tp++)
                {
                    updateInfos[pi].targetAvailable[tp] = false;
                }
            }

            HUDUpdateInfo p1update = updateInfos[0];
            // Team progress is the lower of the two checkpoint counts, so the HUD only counts
            // checkpoints the slower player has reached.
            int currentRingCount = Math.Min(currentCheckpoints[0], currentCheckpoints[1]);
            // Before LoadContent has populated the course, the HUD shows zeros instead of reading
            // the checkpoint arrays.
            if (rrc.rings == null)
            {
                p1update.challengeRingsTotal = 0;
                p1update.challengeRingsCleared = 0;
                p1update.challengeScore = 0;
                return;
            }

            p1update.challengeRingsTotal = rrc.checkpointRingIndices.Length;
            p1update.challengeRingsCleared = currentRingCount;
            p1update.challengeScore = challengeScore;
            p1update.trueChallengeScore = challengeScore + ChallengeScoreBank;
            // The time bonus is 100 points per remaining second. For example, 12.5 seconds shows
            // 1250.
            p1update.bonusScore = (long)(this.TimeRemaining * 100);
            
            for (int pi = 0; pi < numPlayers; pi++)
            {
                if (currentCheckpoints[pi] >= 0 && currentCheckpoints[pi] < rrc.checkpointRingIndices.Length)
                {
                    // Overwrites rrc's current checkpoint to look up this player's compass target.
                    // InProgress reloads it from currentCheckpoints before each use.
                    rrc.currentCheckpoint = currentCheckpoints[pi];
                    UpdateNearestCompassTarget(updateInfos[pi], rrc.CurrentCheckpointPosition, 0, cameras[pi]);
                }
            }
        }

        public override float GetMaxDuration()
        {
            // The longest possible run is the starting limit plus the most time rrc reports can be
            // added.
            return originalTimeLimit + rrc.GetMaxTimeAdded();
        }


        public override void ShowObjectsForPlayer(int player, bool show)
        {
            // The entry is null after ClearFromRender, and the player's request is then ignored.
            if (challengeSceneObjects[player] == null) return;

            if (show)
            {                
                challengeSceneObjects[player].Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.RenderedAndCastsShadows;
            }
            else
            {
                challengeSceneObjects[player].Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.None;
            }
        }

        public override void SubmitToRender()
        {
            rrc.SubmitToRender();

            // submit a checkpoint ring for each player. This would be tough to clean up if the player quit
            // rather than finished the challenge. But that's okay. We don't want them to quit this one anyway.
            for (int pi = 0; pi < numPlayers; pi++)
            {
                if (challengeSceneObjects[pi] != null)
                {
                    // Each player's highlight is submitted separately from rrc's own ring
                    // submission.
                    RenderManager.Instance.Submit(challengeSceneObjects[pi]);
                }
            }
        }

        public override void ClearFromRender()
        {
            for (int i = 0; i < numPlayers; i++)
            {
                if (challengeSceneObjects[i] != null)
                {
                    RenderManager.Instance.Remove(challengeSceneObjects[i]);
                    // Nulling the entries makes Show and Submit skip them. LoadContent and Reset
                    // would then fail until LoadRenderContent recreates them.
                    challengeSceneObjects[i] = null;
                }
            }
        }
    }
}
