/*
 * Adds a countdown to a challenge. It runs a pre-game pause that steps through spawn messages and
 * cues, and keeps a time limit that a bank of bonus seconds feeds gradually. It plays countdown
 * and time-out cues near zero and fails the run when time runs out. On entering Completed or
 * Failed, it works out the final score with a bonus for remaining time, plays a medal cue, and
 * stores a positive score with the recording. Reset puts the limit, bank and pause back. The HUD
 * elements made in LoadHUDContent are used by Unload, ShowFlyingHUD and the pre-game hooks, so it
 * must run before them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;
using AvaGlide.HUD;
using Jitter.Dynamics;

namespace AvaGlide.Gameplay
{
    abstract class TimedChallenge : BaseChallenge
    {
        protected HUDTargetScores targetScores;
        protected HUDCompass compass;
        HUDTimerRemainingElapsed timer;
        protected HUDPreGame hudPreGame;
        HUDValueAdded hudTimeAdded;
        /// <summary>
        /// Seconds awarded but not yet moved into timeLimit; InProgress drains it.
        /// </summary>
        float timeAddedBank;
        protected float TimeAddedBank { get { return timeAddedBank; } }

        /// <summary>
        /// Only positive amounts are shown, truncated to whole seconds (2.9 shows 2). Negative
        /// amounts are still added to the bank.
        /// </summary>
        public override void AddTimeToBank(float time)
        {
            if (time > 0f)
                hudTimeAdded.Show((int)time);
            timeAddedBank += time;
        }

        protected float timeLimit = 60.0f;
        protected float originalTimeLimit;
        /// <summary>
        /// Seconds left; this goes negative once elapsedTime exceeds timeLimit.
        /// </summary>
        protected float TimeRemaining { get { return timeLimit - elapsedTime; } }

        const float SINGLEPLAYER_PREGAME_PAUSE_DURATION = 2.5f;
        const float SINGLEPLAYER_PREGAME_QUICKPAUSE_DURATION = 1.25f;
        const float MULTIPLAYER_PREGAME_PAUSE_DURATION = 3.125f;
        float preGamePause;
        /// <summary>
        /// -1 means no message has been shown yet, so the first message index always differs from
        /// it and plays its cue.
        /// </summary>
        int previousMessageNumber = -1;

        public TimedChallenge(ChallengeManager challengeManager, string name, string worldName, float timeLimit)
            : base(challengeManager, name, worldName)
        {
            this.timeLimit = timeLimit;
            this.originalTimeLimit = timeLimit;
            if (GamerManager.Instance.SinglePlayer)
            {
                preGamePause = SINGLEPLAYER_PREGAME_PAUSE_DURATION;
            }
            else
            {
                preGamePause = MULTIPLAYER_PREGAME_PAUSE_DURATION;
            }
        }

        public override void LoadHUDContent()
        {
            Highscore ghostScore = null;

            //grab ghost score if we can
            ScoreWithGhost chosenGhost = ChooseGhostScreen.GetChosenGhostWithScoreForEvent(this.challengeName, this.worldName);
            if (chosenGhost != null)
                ghostScore = chosenGhost.Score;

            // Target scores come from the player's stored score under the event key (short
            // challenge name + short world name) and, if one was chosen, from a ghost's score.
            targetScores = new HUDTargetScores(HighscoreComponent.Instance.GetPlayerScore(
                ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[worldName], 
                GamerManager.Instance.CurrentPlayer), GamerManager.Instance.CurrentPlayer, ghostScore);
            timer = new HUDTimerRemainingElapsed();
            compass = new HUDCompass();
            // hudPreGame is created here but only added to the HUD by OnEnterPreGame, and taken
            // out again by OnExitPreGame.
            hudPreGame = new HUDPreGame();
            
            // The time popup is anchored at the timer's right edge and top.
            hudTimeAdded = new HUDValueAdded(timer.Rect.Right, timer.Rect.Top, HUDBase.HAlignment.Left, new Color(90, 160, 230));
            HUDManager.Instance.AddElement(targetScores);
            HUDManager.Instance.AddElement(compass);
            HUDManager.Instance.AddElement(timer);
            HUDManager.Instance.AddElement(hudTimeAdded);
            
            base.LoadHUDContent();
        }             
        
        public override void Unload()
        {
            // Stops every spawn cue so a countdown sound does not keep playing after the challenge
            // is unloaded.
            for (int i = 0; i < Challenge.spawnSounds.Length; i++)
                SoundManager.Instance.StopCueNow(Challenge.spawnSounds[i]);
            targetScores.Unload();
            HUDManager.Instance.RemoveElement(targetScores);
            HUDManager.Instance.RemoveElement(hudTimeAdded);
            HUDManager.Instance.RemoveElement(timer);
            HUDManager.Instance.RemoveElement(compass);
            HUDManager.Instance.RemoveElement(hudPreGame);
            targetScores = null;
            compass = null;
            hudTimeAdded = null;
            timer = null;
            hudPreGame = null;
            base.Unload();
        }
        
        
        public override void Reset(bool quickReset)
        {
            // A quick reset in single player halves the pause to 1.25 s; multiplayer always waits
            // 3.125 s.
            if (GamerManager.Instance.SinglePlayer)
            {
                if (quickReset)
                    preGamePause = SINGLEPLAYER_PREGAME_QUICKPAUSE_DURATION;
                else
                    preGamePause = SINGLEPLAYER_PREGAME_PAUSE_DURATION;
            }
            else
            {
                preGamePause = MULTIPLAYER_PREGAME_PAUSE_DURATION;
            }
            this.previousMessageNumber = -1;
            this.timeAddedBank = 0f;
            // Drops any time added during the previous run.
            timeLimit = originalTimeLimit;

            base.Reset(quickReset);
        }

        protected override void OnEnterPreGame()
        {
            hudPreGame.ClearText();
            HUDManager.Instance.AddElement(hudPreGame);
            this.ShowFlyingHUD(true);
            hudTimeAdded.Clear();
            base.OnEnterPreGame();
        }

        protected override void PreGame(GameTime gameTime, Matrix gliderTransform, RigidBody gliderBody)
        {
            // Counts down in frame time. The switch to InProgress happens on the first frame the
            // pause drops below zero, and the negative value stays until Reset.
            preGamePause -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (preGamePause < 0f)
            {
                CurrentState = ChallengeState.InProgress;
            }
            base.PreGame(gameTime, gliderTransform, gliderBody);
        }

        protected override void OnExitPreGame()
        {
            HUDManager.Instance.RemoveElement(hudPreGame);
            base.OnExitPreGame();
        }

        protected override void InProgress(GameTime gameTime, Vector3 gliderVelocity, Matrix gliderTransform, Vector3 previousGliderPosition, RigidBody gliderBody, bool actionPressed)
        {
            // Moves banked time into timeLimit at 20 s per second. At 60 fps each frame moves
            // about 0.33 s, so a 3 s bank drains in 9 frames; a bank smaller than one step is
            // moved whole.
            if (timeAddedBank > 0f)
            {
                float timeAdded = 20f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (timeAddedBank < timeAdded)
                {
                    timeLimit += timeAddedBank;
                    timeAddedBank = 0f;
                }
                else
                {
                    timeLimit += timeAdded;
                    timeAddedBank -= timeAdded;
                }
            }

            // Counting the undrained bank keeps countdown cues from firing for time that is about
            // to be added. nextTimeRemaining approximates the value one frame earlier, so each
            // check below fires once, on the frame the remaining time falls through a threshold.
            float currentTimeRemaining = TimeRemaining + timeAddedBank;
            float nextTimeRemaining = currentTimeRemaining + (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (currentTimeRemaining <= TIMEOUT_SOUND_DURATION)
            {
                if (nextTimeRemaining > TIMEOUT_SOUND_DURATION)
                    SoundManager.Instance.PlayCue("TimeOut");
            }
            else if (currentTimeRemaining <= Challenge.COUNTDOWN_TIMES[0])
            {
                for (int i = 0; i < Challenge.COUNTDOWN_TIMES.Length; i++)
                {
                    if (currentTimeRemaining <= Challenge.COUNTDOWN_TIMES[i] && nextTimeRemaining > Challenge.COUNTDOWN_TIMES[i])
                    {
                        // The sound index is the threshold in whole seconds minus one, so a
                        // threshold of 3 uses countDownSounds[2].
                        SoundManager.Instance.PlayCue(Challenge.countDownSounds[(int)Challenge.COUNTDOWN_TIMES[i] - 1]);
                    }
                }
            }
            
            
            // Only a challenge still InProgress is failed, so a state already changed during this
            // frame is kept.
            if (currentTimeRemaining <= 0f && CurrentState == ChallengeState.InProgress)
            {
                CurrentState = ChallengeState.Failed;
            }
            base.InProgress(gameTime, gliderVelocity, gliderTransform, previousGliderPosition, gliderBody, actionPressed);
        }

        protected override void OnExitInProgress()
        {
            // Flushes the undrained bank into the limit, so TimeRemaining and the completion bonus
            // include it.
            if (timeAddedBank > 0f)
            {
                timeLimit += timeAddedBank;
            }
            base.OnExitInProgress();
        }
        protected override void OnEnterFailed()
        {
            ShowFlyingHUD(false);
            // A failed run gets no time bonus, but SetNewScore still records its challengeScore if
            // it is above zero.
            SetNewScore(0);
            base.OnEnterFailed();
        }

        protected override void OnEnterCompleted()
        {
            ShowFlyingHUD(false);
            // Remaining seconds times 250, truncated: 10.5 s left gives 2625 points.
            SetNewScore((long)(TimeRemaining * 250f));  // bonus for anyone who completes the challenge with time left
            base.OnEnterCompleted();
        }

        /// <summary>
        /// Fills updateInfo with the old best, the run's score and the bonus. It picks a medal cue
        /// for the total (3 platinum down to 0 bronze; any other value plays nothing). Only when
        /// the total is positive does it save the score, with the compressed recording or null if
        /// there is none; for that save, HighscoreComponent.Instance must be a
        /// GhostHighscoreComponent.
        /// </summary>
        private void SetNewScore(long bonusScore)
        {
            // Add bonus score and set new score
            string chosenEventName = ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[worldName];
            Highscore oldHighscore = HighscoreComponent.Instance.GetPlayerScore(chosenEventName, GamerManager.Instance.CurrentPlayer);

            updateInfo.previousScore = oldHighscore.Score;
            updateInfo.challengeScore = challengeScore;
            updateInfo.bonusScore = bonusScore;

            long score = challengeScore + bonusScore;

            int medal = HighscoreComponent.Instance.GetCurrentMedal(oldHighscore.EventName, score);

            if (medal == 3)
            {
                SoundManager.Instance.PlayCue("Platinum");
            }
            else if (medal == 2)
            {
                SoundManager.Instance.PlayCue("Gold");
            }
            else if (medal == 1)
            {
                SoundManager.Instance.PlayCue("Silver");
            }
            else if(medal == 0)
            {
                SoundManager.Instance.PlayCue("Bronze");
            }

            if (score > 0)
            {
                GhostHighscoreComponent ghostHighscore = HighscoreComponent.Instance as GhostHighscoreComponent;

                byte[] compressedRecording = null;
                if (recording != null)
                    compressedRecording = recording.Compress();
                ghostHighscore.SetNewScore(GamerManager.Instance.CurrentPlayer,
                    score,
                    ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[worldName],
                    compressedRecording);
            }
        }

        protected override void Completed(PlayerIndex? controllingPlayer, GameTime gameTime, bool actionPressed, Matrix gliderTransform)
        {
            base.Completed(controllingPlayer, gameTime, actionPressed, gliderTransform);
        }

        protected override void OnExitCompleted()
        {
            base.OnExitCompleted();
        }


        public override void FlashCompass()
        {
            compass.AutoShow(0.25f, 1.5f, 0.25f);
        }

        /// <summary>
        /// Toggles every timed HUD element together. The compass alpha is also written to
        /// updateInfo when one exists, so both compass alphas match.
        /// </summary>
        protected override void ShowFlyingHUD(bool show)
        {
            targetScores.Visible = show;
            compass.Visible = show;
            compass.Alpha = show ? 1f : 0f;
            timer.Visible = show;
            hudTimeAdded.Visible = show;
            if (updateInfo != null)
                updateInfo.compassAlpha = show ? 1f : 0f;
            base.ShowFlyingHUD(show);
        }

        

        public override void UpdateHUDInfo(HUDUpdateInfo updateInfo, BaseCamera camera, Matrix projection, float screenWidth, float screenHeight)
        {
            // While the pause runs, the elapsed pause divided by TIME_PER_MESSAGE picks the spawn
            // message, and messageSize is the 0 to 1 progress through that message's slot. Single
            // player measures from the full 2.5 s even after a quick reset, so a 1.25 s quick
            // pause starts 1.25 s into the sequence, past any messages that end before that point.
            updateInfo.preGamePauseTime = this.preGamePause;
            if (this.preGamePause > 0f)
            {
                int newMessageNumber = previousMessageNumber;
                bool playSound = false;
                if (GamerManager.Instance.SinglePlayer)
                {
                    newMessageNumber = (int)((SINGLEPLAYER_PREGAME_PAUSE_DURATION - this.preGamePause) / TIME_PER_MESSAGE);

                    // Clamped to the last message, so a long pause holds on it instead of indexing
                    // past the array.
                    if (newMessageNumber >= Challenge.spawnMessages.Length)
                        newMessageNumber = Challenge.spawnMessages.Length - 1;

                    float messageSize = SINGLEPLAYER_PREGAME_PAUSE_DURATION - this.preGamePause - (newMessageNumber * TIME_PER_MESSAGE);
                    messageSize = MathHelper.Clamp(messageSize, 0.0f, TIME_PER_MESSAGE);
                    updateInfo.spawnMessageSize = messageSize / TIME_PER_MESSAGE;
                    updateInfo.spawnMessage = Challenge.spawnMessages[newMessageNumber];

                    playSound = newMessageNumber != previousMessageNumber;
                    previousMessageNumber = newMessageNumber;
                }
                else
                {
                    // Multiplayer has one extra slot at the front. Index 0 shows the current
                    // player's name silently, and index n shows spawnMessages[n - 1] with
                    // spawnSounds[n - 1], which is why the clamp allows Length.
                    newMessageNumber = (int)((MULTIPLAYER_PREGAME_PAUSE_DURATION - this.preGamePause) / TIME_PER_MESSAGE);

                    if (newMessageNumber > Challenge.spawnMessages.Length)
                        newMessageNumber = Challenge.spawnMessages.Length;

                    float messageSize = MULTIPLAYER_PREGAME_PAUSE_DURATION - this.preGamePause - (newMessageNumber * TIME_PER_MESSAGE);
                    messageSize = MathHelper.Clamp(messageSize, 0.0f, TIME_PER_MESSAGE);
                    updateInfo.spawnMessageSize = messageSize / TIME_PER_MESSAGE;

                    if (newMessageNumber == 0)
                    {
                        updateInfo.spawnMessage = GamerManager.Instance.CurrentPlayerName;
                        playSound = false;

                        previousMessageNumber = 0;
                    }
                    else
                    {
                        playSound = newMessageNumber != previousMessageNumber;
                        previousMessageNumber = newMessageNumber;

                        newMessageNumber--;
                        updateInfo.spawnMessage = Challenge.spawnMessages[newMessageNumber];

                    }
                }
                if (playSound)
                    SoundManager.Instance.PlayCue(Challenge.spawnSounds[newMessageNumber]);
            }
            updateInfo.timeElapsed = elapsedTime;
            updateInfo.timeRemaining = TimeRemaining;
            base.UpdateHUDInfo(updateInfo, camera, projection, screenWidth, screenHeight);
        }

        public override void SetPlayerScore(int player, Highscore highscore)
        {
            targetScores.SetPlayerScore(highscore, player);
        }

        /// <summary>
        /// Returns the limit as configured, not one extended by banked time.
        /// </summary>
        public override float GetMaxDuration()
        {
            return originalTimeLimit;
        }
    }
}
