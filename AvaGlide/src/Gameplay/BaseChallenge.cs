using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;
using Jitter;
using Jitter.Dynamics;
using Jitter.Collision;
using SpriteSheetRuntime;
using AvaGlide.HUD;
using AvaGlide.Gameplay;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// Base for delivery challenges. Runs the state update, counts banked score into the challenge
    /// score over time, records a ghost flight, and fills multiplayer results when the challenge
    /// ends.
    /// </summary>
    class BaseChallenge : Challenge
    {
        float scoreBankedPerSecond = 500.0f;
        HUDSpeed hudSpeed;
        protected HUDValueAdded hudScoreAdded;

        // challenge score for this challenge. will be autoupdated in the update function
        // according to challenge rules. Different challenges will starti with 0 score or
        // could be some negative start score
        protected long challengeScore;
        public override void AddScoreToBank(long score)
        {
            if (score > 0)
            {
                // Shows the popup only for positive scores. hudScoreAdded must already exist here,
                // because LoadHUDContent has to run before any score is banked.
                hudScoreAdded.Show((int)score);
            }

            challengeScoreBank += score;

            if (hudScoreAdded != null)
            {
                // Sets the drain rate so the whole bank empties over the popup's display time. For
                // example, 1500 banked with a display time of 3 gives 500 per second.
                scoreBankedPerSecond = challengeScoreBank / hudScoreAdded.TOTAL_DISPLAY_TIME;
            }
        }
        long challengeScoreBank;
        protected long ChallengeScoreBank { get { return challengeScoreBank; } }

        protected HUDUpdateInfo updateInfo;

        public BaseChallenge(ChallengeManager challengeManager, string name, string worldName)
            : base(challengeManager, name, worldName)
        {
        }

        // specific challenge load content
        public override void LoadContent(ContentManager content)
        {
            challengeScore = 0;
        }

        /// <summary>
        /// Load collision content for any collision specific items the challenge has
        /// id any glider tracking bits are required, such as the ring drade in DeliveryICE. gliderBody is not null and provides a reference to the glider's rigidBody
        /// </summary>
        public virtual void LoadCollisionContent(ContentManager content, RigidBody gliderBody)
        {
        }

        public override void LoadHUDContent()
        {
            hudSpeed = new HUDSpeed();
            hudScoreAdded = new HUDValueAdded(0, 0, HUDBase.HAlignment.Right, Color.Gold);
            HUDManager.Instance.AddElement(hudSpeed);
            HUDManager.Instance.AddElement(hudScoreAdded);

            // add hud items in base challenge. so they can be inherited in all deliver challenges
            base.LoadHUDContent();
        }

        /// <summary>
        /// Initializes a ghost recording for the challenge after world records have been loaded (used or remote play/track ing games)
        /// </summary>
        public void InitialiseRecording()
        {
            float maxDuration = GetMaxDuration();

            if (maxDuration > 0)
            {
                // A ghost is recorded only when the challenge has a positive maximum duration.
                recording = new GhostRecording(maxDuration);
            }
            else
            {
                recording = null;
            }
        }

        protected GhostRecording recording;
        public GhostRecording Recording { get { return recording; } }

        public override void Unload()
        {
            HUDManager.Instance.RemoveElement(hudSpeed);
            HUDManager.Instance.RemoveElement(hudScoreAdded);
            hudSpeed = null;
            hudScoreAdded = null;

            base.Unload();
        }

        public override void Reset(bool quickReset)
        {
            challengeScore = 0;
            challengeScoreBank = 0;

            if (recording != null)
            {
                // A new recording of the same length replaces the old one, so a reset keeps the
                // capacity but drops the recorded frames.
                int recordLength = recording.Length;
                recording = null;
                recording = new GhostRecording(recordLength);
            }

            base.Reset(quickReset);
        }

        public void Update(PlayerIndex? controllingPlayer, 
                           GameTime gameTime, 
                           Vector3 gliderVelocity,
                           Matrix gliderTransform,
                           Vector3 previousGliderPosition,
                           RigidBody gliderBody,
                           bool actionPressed)
        {
            switch (currentState)
            {
                case ChallengeState.PreGame:
                    PreGame(gameTime, gliderTransform, gliderBody);
                    break;
                case ChallengeState.InProgress:
                    // Elapsed time only accumulates while the challenge is in progress.
                    elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    InProgress(gameTime, gliderVelocity, gliderTransform, previousGliderPosition, gliderBody, actionPressed);
                    break;
                case ChallengeState.Failed:
                    Failed(gameTime, actionPressed, gliderTransform);
                    break;
                case ChallengeState.Completed:
                    Completed(controllingPlayer, gameTime, actionPressed, gliderTransform);
                    break;
            }
        }

        public void UpdateRecording(Matrix gliderDrawTransform)
        {
            if (recording != null)
            {
                recording.Add(gliderDrawTransform);
            }
        }

        /// <summary>
        /// Glider has crashed out of the stage. Do any specific logic here.
        /// </summary>
        /// <param name="reInitTransform">If the glider is to be reinit somewhere else, specify the transform here. Otherwise set to null.</param>
        /// <returns>Return true if the crash was handled. Return false to continue with default handling</returns>
        virtual public bool OnGliderCrashed(out Matrix? reInitTransform, out Vector3? reinitVelocity)
        {
            reInitTransform = null;
            reinitVelocity = null;

            // default glider crash behaviour in a challenge is to fail it. (if it's still in progress)
            if (currentState == ChallengeState.InProgress) 
            {
                CurrentState = ChallengeState.Failed;
            }

            return false;
        }

        virtual public void UpdateHUDInfo(HUDUpdateInfo updateInfo, BaseCamera camera, Matrix projection, float screenWidth, float screenHeight)
        {
            this.updateInfo = updateInfo;
        }

        public virtual void SetPlayerScore(int player, Highscore highscore)
        {
        }

        // update functions for each challenge state
        virtual protected void PreGame(GameTime gameTime, Matrix gliderTransform, RigidBody gliderBody)
        {
            // clear the ghost right at the start of a challenge. As opposed to
            // resetting it at the end.
            if (recording != null)
            {
                recording.Clear();
            }
        }

        virtual protected void InProgress(GameTime gameTime, 
                                          Vector3 gliderVelocity, 
                                          Matrix gliderTransform, 
                                          Vector3 previousGliderPosition, 
                                          RigidBody gliderBody, 
                                          bool actionPressed)
        {
            if (challengeScoreBank > 0)
            {
                // Counts the bank into the score at the current rate, moving at least 1 point a
                // frame so a low rate still empties the bank.
                int scoreThisFrame = (int)((float)scoreBankedPerSecond * (float)gameTime.ElapsedGameTime.TotalSeconds);
                scoreThisFrame = Math.Max(scoreThisFrame, 1);

                // some problem with blank HUDNumbers that had their graphics scaled to 0 as we dialed down to
                // zero. Letting scoreBanked drift into negatives caused the count down bar to continue counting
                // and then reset, but at a speed that was wild. Also resulted in the count down visibly into
                // the negative numbers
                if (challengeScoreBank < scoreThisFrame)
                {
                    challengeScore += challengeScoreBank;
                    challengeScoreBank = 0;
                }
                else
                {
                    challengeScore += scoreThisFrame;
                    challengeScoreBank -= scoreThisFrame;
                }            
            }
        }

        virtual protected void Failed(GameTime gameTime, bool actionPressed, Matrix gliderTransform)
        {
            if (actionPressed)
            {
                // Pressing action after a fail or completion moves to the next hot-seat player.
                GamerManager.Instance.CurrentPlayer++;
            }
        }

        virtual protected void Completed(PlayerIndex? controllingPlayer, GameTime gameTime, bool actionPressed, Matrix gliderTransform)
        {
            if (actionPressed)
            {
                GamerManager.Instance.CurrentPlayer++;
            }
        }

        // handle inherited HUD items
        protected override void ShowFlyingHUD(bool show)
        {
            hudSpeed.Visible = hudScoreAdded.Visible = show;
        }

        protected override void OnEnterPreGame()
        {
            hudScoreAdded.Clear();
            base.OnEnterPreGame();
        }

        protected override void OnExitInProgress()
        {
            // any remaining score will be counted up in playing field if challenge is successful
            if (challengeScoreBank > 0)
            {
                // Moves any bank left on leaving InProgress into the score at once, so the final
                // result includes it.
                challengeScore += challengeScoreBank;
                challengeScoreBank = 0; //quickly empty the bank so we don't get any weird timing issues
            }

            base.OnExitInProgress();
        }
        
        protected override void OnEnterFailed()
        {
            // multiplayer logic only. Add score to buffer for all players, even "hotseat" players who
            // are currently available from the menu
            updateInfo.multiPlayerScores[GamerManager.Instance.CurrentPlayer] = updateInfo.challengeScore;
            updateInfo.multiPlayerBonusScores[GamerManager.Instance.CurrentPlayer] = 0;

            for (int playerIndex = 0; playerIndex < GamerManager.Instance.NumberOfPlayers; ++playerIndex)
            {
                updateInfo.multiPlayerNames[playerIndex] = GamerManager.Instance.NameFromPlayer(playerIndex);
            }

            string shortName = null;
            if (ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName))
            {
                // The short name is built only when the challenge has one listed, and it assumes
                // the world also has a short name entry. Otherwise it stays null.
                shortName = ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[worldName];
            }

            updateInfo.drawHUD = true;
            hudPostGame.Show(updateInfo, shortName);
            base.OnEnterFailed();
        }

        protected override void OnEnterCompleted()
        {
            // multiplayer logic only. Add score to buffer for all players, even "hotseat" players who
            // are currently available from the menu
            updateInfo.multiPlayerScores[GamerManager.Instance.CurrentPlayer] = updateInfo.challengeScore;
            // Same as the failed path except that a completed run keeps its bonus score.
            updateInfo.multiPlayerBonusScores[GamerManager.Instance.CurrentPlayer] = updateInfo.bonusScore;

            for (int playerIndex = 0; playerIndex < GamerManager.Instance.NumberOfPlayers; ++playerIndex)
            {
                updateInfo.multiPlayerNames[playerIndex] = GamerManager.Instance.NameFromPlayer(playerIndex);
            }

            string shortName = null;
            if (ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName))
            {
                shortName = ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[worldName];
            }

            updateInfo.drawHUD = true;
            hudPostGame.Show(updateInfo, shortName);
            base.OnEnterCompleted();
        }

        /// <summary>
        /// Returns the pointer to a camera delegate function that lets the camera track the players screen position as it moves.
        /// Return NULL if no stracking function is required.
        /// </summary>
        /// <returns></returns>
        public virtual GetFocusPositionCallback GetFocusPositionDelegate()
        {
            return null;
        }

    }
}
