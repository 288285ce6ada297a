using System;
using Microsoft.Xna.Framework;
using AvaGlide.HUD;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// The base challenge class for all split timed cooperative challenges. 
	/// For quick reference, a split cooperative challenge is one in which 
	/// both players are playing the same challenge on the same level/grid 
	/// at the same time, and each player gets their own camera/screen.
    /// </summary>
    abstract class TimedSplitCooperativeChallenge : BaseSplitCooperativeChallenge
    {
        /// <summary>
        /// Shorter pre-game countdown used when Reset is called with quickReset, in place of
        /// PREGAME_PAUSE_DURATION.
        /// </summary>
        const float PREGAME_QUICKPAUSE_DURATION = 1.25f;

        private HUDTargetScores targetScores;
        protected HUDTimerRemainingElapsed timer;
        private HUDValueAdded hudTimeAdded;
        protected HUDCompass[] compasses;
        protected HUDPreGame hudPreGame;

        protected float timeLimit = 60.0f;
        /// <summary>
        /// Bonus time waiting to be moved into timeLimit; InProgress drains it gradually rather
        /// than all at once.
        /// </summary>
        private float timeAddedBank = 0.0f;

        protected float originalTimeLimit = 0.0f;
        private float preGamePause = 0.0f;

        private int previousMessageNumber = -1;

        protected float TimeAddedBank
        {
            get { return timeAddedBank; }
        }

        /// <summary>
        /// Negative time is banked without showing the HUD popup, and it reduces the bank directly.
        /// </summary>
        public override void AddTimeToBank(float time)
        {
            if (time > 0)
            {
                // The popup shows whole seconds only, so 4.7 seconds is displayed as 4.
                hudTimeAdded.Show((int)time);
            }

            timeAddedBank += time;
        }

        protected float TimeRemaining
        {
            // Goes negative once elapsedTime passes timeLimit, and only counts bonus time already
            // drained from the bank.
            get { return timeLimit - elapsedTime; }
        }

        public TimedSplitCooperativeChallenge(ChallengeManager challengeManager, string name, string worldName, float timeLimit)
            : base(challengeManager, name, worldName)
        {
            // originalTimeLimit keeps the starting value so Reset can undo clock bonuses added to
            // timeLimit.
            this.timeLimit = timeLimit;

            //Grab the original time considered
            originalTimeLimit = timeLimit;

            //Initialize class variables
            preGamePause = PREGAME_PAUSE_DURATION;
        }

        public override void LoadHUDContent()
        {
            var challengeNameShort = ChallengeManager.Instance.ShortChallengeNameList[challengeName];
            var worldNameShort = WorldManager.Instance.ShortWorldNameList[worldName];
            // The target score is read for player index 0 under the key of short challenge name
            // plus short world name.
            targetScores = new HUDTargetScores(HighscoreComponent.Instance.GetPlayerScore(challengeNameShort + worldNameShort, 0), 0);
            timer = new HUDTimerRemainingElapsed();
            // Anchored to the timer's right edge, so the timer must be created first.
            hudTimeAdded = new HUDValueAdded(timer.Rect.Right, timer.Rect.Top, HUDBase.HAlignment.Left, new Color(90, 160, 230));

            //Create the compasses, one for each player's camera
            compasses = new HUDCompass[2];
            for (int p = 0; p < 2; p++)
            {
                var location = p == 0 ? ViewportLocation.LeftMostScreen : ViewportLocation.RightMostScreen;
                compasses[p] = new HUDCompass(location);

                //Add the compass to the HUDManager, we'll be making it visible/invisible...
                HUDManager.Instance.AddElement(compasses[p]);
            }

            HUDManager.Instance.AddElement(targetScores);
            HUDManager.Instance.AddElement(timer);
            HUDManager.Instance.AddElement(hudTimeAdded);
            // hudPreGame is only created here; OnEnterPreGame adds it to the HUD manager and
            // OnExitPreGame removes it.
            hudPreGame = new HUDPreGame();

            //Add all the remaining HUD elements once the inheriting classes
            //have requested the elements they need
            base.LoadHUDContent();
        }

        public override void Unload()
        {
            //Stop looping sounds
            for (int i = 0; i < Challenge.spawnSounds.Length; i++)
            {
                // Spawn announcement cues started in UpdateHUDInfo could still be playing, so they
                // are cut off here.
                SoundManager.Instance.StopCueNow(Challenge.spawnSounds[i]);
            }

            //Remove all the HUD elements from the HUD manager
            //for this challenge only
            for (int p = 0; p < 2; p++)
            {
                HUDManager.Instance.RemoveElement(compasses[p]);
            }

            // targetScores is unloaded before removal, and the fields are nulled after it, so
            // calling Unload twice would fail.
            targetScores.Unload();
            HUDManager.Instance.RemoveElement(targetScores);
            HUDManager.Instance.RemoveElement(hudTimeAdded);
            HUDManager.Instance.RemoveElement(timer);
            HUDManager.Instance.RemoveElement(hudPreGame);

            //Now clear out the HUD elements as well, so they can be GC'ed
            targetScores = null;
            compasses = null;
            timer = null;
            hudTimeAdded = null;
            hudPreGame = null;

            //Let the BaseSplitCooperativeChallenge and BaseCooperativeChallenge know that we're
            //unloading as well
            base.Unload();
        }

        public override void Reset(bool quickReset)
        {
            if (quickReset)
            {
                // A quick reset shortens the countdown to PREGAME_QUICKPAUSE_DURATION (1.25 s).
                preGamePause = PREGAME_QUICKPAUSE_DURATION;
            }
            else
            {
                preGamePause = PREGAME_PAUSE_DURATION;
            }
            // Setting -1 makes the first message of the new countdown count as changed, so its
            // sound plays again.
            previousMessageNumber = -1;
            timeAddedBank = 0.0f;
            // Restores the limit because clock bonuses raised timeLimit during the last run.
            timeLimit = originalTimeLimit;

            // Local fields are reset before the base Reset runs.
            base.Reset(quickReset);
        }

        protected override void OnEnterPreGame()
        {
            //Show the messages
            hudPreGame.ClearText();

            //Add the hud to the list to update/draw
            HUDManager.Instance.AddElement(hudPreGame);

            //Make the regions visible
            ShowFlyingHUD(true);

            //Clear out the time added HUD region
            hudTimeAdded.Clear();

            //Call the base's OnEnterPreGame - this will ensure both
            //players are in the pre-game state before transitioning
            //into the real pre-game phase
            base.OnEnterPreGame();
        }

        protected override void PreGame(GameTime gameTime, Vector3[] gliderVelocities, Matrix[] gliderTransforms, Jitter.Dynamics.RigidBody[] gliderBodies)
        {
            //Update the pre-game timer...
            preGamePause -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            //If we're past the pre-game phase, we can now transition into
            //playing state
            if (preGamePause < 0)
            {
                // Both the challenge and each player's state are switched, so the base update
                // drives both gliders.
                CurrentState = ChallengeState.InProgress;

                //Set both players into the 'InProgress' state, so the base
                //challenge with update both gliders
                for (int p = 0; p < 2; p++)
                {
                    playerStates[p] = ChallengeState.InProgress;
                }
            }

            // The base runs even on the frame the countdown ends, after the states have been
            // switched.
            base.PreGame(gameTime, gliderVelocities, gliderTransforms, gliderBodies);
        }

        protected override void OnExitPreGame()
        {
            //Remove ourselves from the HUD element collection
            HUDManager.Instance.RemoveElement(hudPreGame);

            base.OnExitPreGame();
        }

        /// <summary>
        /// The bank is drained before the timeout check, so time still waiting in the bank also
        /// delays failure.
        /// </summary>
        protected override void InProgress(GameTime gameTime, Vector3[] gliderVelocities, Matrix[] gliderTransforms, Vector3[] previousGliderPositions, Jitter.Dynamics.RigidBody[] gliderBodies, bool[] actionsPressed)
        {
            //First, see if we have any extra bonus time to add...
            if (timeAddedBank > 0.0f)
            {
                //We want to add the bonus time over time, and not immediately - 
                //so add at most 20 seconds of it per second
                float timeToAdd = 20.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;

                //Don't add more than you have
                if (timeAddedBank < timeToAdd)
                {
                    timeLimit += timeAddedBank;
                    timeAddedBank = 0.0f;
                }
                else
                {
                    timeLimit += timeToAdd;
                    timeAddedBank -= timeToAdd;
                }
            }

            // Play sound effects every second that there's only 10 seconds left, plus a note 
		    // if time has run out entirely
	        float previousTime = TimeRemaining + timeAddedBank;
            // newTime is one frame later on the remaining-time axis, so a threshold counts as
            // crossed when previousTime <= T < newTime.
            float newTime = previousTime + (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Inside the final window only the TimeOut cue is checked; the numbered countdown
            // sounds are skipped there.
            if (previousTime <= TIMEOUT_SOUND_DURATION)
            {
                if (newTime > TIMEOUT_SOUND_DURATION)
                {
                    SoundManager.Instance.PlayCue("TimeOut");
                }
            }
            else if (previousTime <= Challenge.COUNTDOWN_TIMES[0])
            {
                // With COUNTDOWN_TIMES[0] the largest, any threshold crossed this frame plays its
                // own cue; a threshold of N uses countDownSounds[N - 1].
                for (int i = 0; i < Challenge.COUNTDOWN_TIMES.Length; i++)
                {
                    if (previousTime <= Challenge.COUNTDOWN_TIMES[i] && newTime > Challenge.COUNTDOWN_TIMES[i])
                    {
                        // Casting to int assumes whole-number thresholds of 1 or more; a threshold
                        // below 1 would index -1.
                        SoundManager.Instance.PlayCue(Challenge.countDownSounds[(int)Challenge.COUNTDOWN_TIMES[i] - 1]);
                    }
                }
            }

            //See if we need to fail
            if (previousTime <= 0 && CurrentState == ChallengeState.InProgress)
            {
                // Only players still in progress become Failed; players already Completed or
                // Failed keep their state.
                for (int p = 0; p < 2; p++)
                {
                    if (playerStates[p] == ChallengeState.InProgress)
                    {
                        playerStates[p] = ChallengeState.Failed;
                    }
                }

                //Determines the new challenge completion state
                UpdateCompletionState();
            }

            //And continue...
            base.InProgress(gameTime, gliderVelocities, gliderTransforms, previousGliderPositions, gliderBodies, actionsPressed);
        }

        protected override void OnExitInProgress()
        {
            //Add any time left in the bank to the time limit
            if (timeAddedBank > 0)
            {
                // Bank time not yet drained still counts toward the final TimeRemaining used for
                // the completion bonus.
                timeLimit += timeAddedBank;
            }

            base.OnExitInProgress();
        }

        protected override void OnEnterFailed()
        {
            ShowFlyingHUD(false);
            // A failed run still records a score, with challengeScore taken as-is and no time
            // bonus.
            SetNewScore(0);

            base.OnEnterFailed();
        }

        protected override void OnEnterCompleted()
        {
            ShowFlyingHUD(false);
            // The bonus is 100 points per remaining second, for example 12.34 s becomes 1234, with
            // the fraction truncated.
            SetNewScore((long)(TimeRemaining * 100.0f));

            base.OnEnterCompleted();
        }

        /// <summary>
        /// Fills in the victory screen info, plays the medal cue and records the same total for
        /// both gamers.
        /// </summary>
        private void SetNewScore(long bonusScore)
        {
            var info = updateInfos[0];
            var eventName = ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[worldName];
            Highscore currentPlayerScore = HighscoreComponent.Instance.GetPlayerScore(eventName, GamerManager.Instance.CurrentPlayer);
            Highscore nextPlayerScore = HighscoreComponent.Instance.GetPlayerScore(eventName, GamerManager.Instance.NextPlayer);

            //Pass in the information we need to update the victory screen
            info.previousScore = Math.Max(currentPlayerScore.Score, nextPlayerScore.Score);
            info.challengeScore = challengeScore;
            info.bonusScore = bonusScore;

            long totalScore = challengeScore + bonusScore;

            // Play scoring sounds based on current challenge score
            int currentMedal = HighscoreComponent.Instance.GetCurrentMedal(currentPlayerScore.EventName, totalScore);

            // The medal is judged against the current player's event; a return value outside 0 to
            // 3 plays no sound.
            if (currentMedal == 3)
            {
                SoundManager.Instance.PlayCue("Platinum");
            }
            else if (currentMedal == 2)
            {
                SoundManager.Instance.PlayCue("Gold");
            }
            else if (currentMedal == 1)
            {
                SoundManager.Instance.PlayCue("Silver");
            }
            else if (currentMedal == 0)
            {
                SoundManager.Instance.PlayCue("Bronze");
            }

            // Record the score for both players
            if (totalScore > 0)
            {
                HighscoreComponent.Instance.SetNewScore(GamerManager.Instance.CurrentPlayer, totalScore, eventName);
                HighscoreComponent.Instance.SetNewScore(GamerManager.Instance.NextPlayer, totalScore, eventName);
            }
        }

        /// <summary>
        /// Flashes the compasses on screen
        /// </summary>
        public override void FlashCompass()
        {
            for (int p = 0; p < 2; p++)
            {
                // Each compass fades in over 0.25 s, holds for 1.5 s, then fades out over 0.25 s.
                compasses[p].AutoShow(0.25f, 1.5f, 0.25f);
            }
        }

        protected override void ShowFlyingHUD(bool show, int player)
        {
            //In this case, the player index would actually be equal to the screen index...

            //The target scores should only follow the second player's screen
            if (player == 1)
            {
                // Only screen 1 changes targetScores visibility; screen 0 leaves it as it is.
                targetScores.Visible = show;
            }

            base.ShowFlyingHUD(show, player);
        }

        protected override void ShowFlyingHUD(bool show)
        {
            //The target scores should be shared across both screens
            targetScores.Visible = show;

            //Share the timer between both screens as well
            timer.Visible = show;

            //And the time added region should be visible in the cooperative mode
            hudTimeAdded.Visible = show;

            for (int p = 0; p < 2; p++)
            {
                compasses[p].Visible = show;
                // Alpha starts at zero so the compasses stay hidden until FlashCompass fades them
                // in.
                compasses[p].Alpha = 0.0f;
            }

            base.ShowFlyingHUD(show);
        }

        public override void UpdateHUDInfo(HUDUpdateInfo[] updateInfos, BaseCamera[] cameras)
        {
            //Cooperative mode stores the information in the primary player only...
            HUDUpdateInfo primaryInfo = updateInfos[0];

            //Pass along the current pre-game pause
            primaryInfo.preGamePauseTime = preGamePause;

            //Set the spawn message and the spawn message scale, based
            //on the current pre-game pause duration
            if (preGamePause > 0)
            {
                // previousMessageNumber persists across frames so each message's cue plays only
                // once.
                int messageToShow = previousMessageNumber;
                bool playSound = false;

                //Find the message matching the time for splitscreen mode...
                messageToShow = (int)((TimedSplitCooperativeChallenge.PREGAME_PAUSE_DURATION - preGamePause) / TIME_PER_MESSAGE);
                if (messageToShow >= Challenge.spawnMessages.Length)
                {
                    // Clamped so an elapsed time past the last slot keeps showing the final
                    // message.
                    messageToShow = Challenge.spawnMessages.Length - 1;
                }

                //Figure out the size differently for splitscreen mode
                float normalizedSize = TimedSplitCooperativeChallenge.PREGAME_PAUSE_DURATION - preGamePause - messageToShow * TIME_PER_MESSAGE;
                normalizedSize = MathHelper.Clamp(normalizedSize, 0, TIME_PER_MESSAGE);
                // Scales from 0 to 1 within each message's slot, giving a grow animation per
                // message.
                primaryInfo.spawnMessageSize = normalizedSize / TIME_PER_MESSAGE;
                primaryInfo.spawnMessage = Challenge.spawnMessages[messageToShow];

                //Determine if we should play a sound...
                playSound = (messageToShow != previousMessageNumber);
                previousMessageNumber = messageToShow;

                if (playSound)
                {
                    //Play a voice to announce the spawning & intruction
                    SoundManager.Instance.PlayCue(Challenge.spawnSounds[messageToShow]);
                }
            }

            //Update the timer values
            primaryInfo.timeElapsed = elapsedTime;
            // This can be negative once the time has expired.
            primaryInfo.timeRemaining = TimeRemaining;

            base.UpdateHUDInfo(updateInfos, cameras);
        }

        public override void SetPlayerScore(int player, Highscore highscore)
        {
            // The player index is ignored; the score always goes into slot 0 because both players
            // share one target.
            targetScores.SetPlayerScore(highscore, 0);
        }

        public override float GetMaxDuration()
        {
            // The length excludes any clock bonuses, unlike the collector mode.
            return originalTimeLimit;
        }
    }
}
