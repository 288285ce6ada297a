using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Jitter;
using Jitter.Dynamics;
using Jitter.LinearMath;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
	/// <summary>
	/// Gives each player a separate time limit that grows as banked time drains in; a player times
	/// out when that limit falls below the shared elapsed time.
	/// </summary>
	internal abstract class TimedSplitCompetitiveChallenge : BaseSplitCompetitiveChallenge
	{
		#region Data members

		private float[] timesAddedBank = new float[2];

		protected float[] timeLimits = new float[2];
		private float[] timeAddedBanks = new float[2];

		protected HUD.HUDCompass[] compasses;
		private HUD.HUDTimerRemainingElapsed[] timers;
		protected HUD.HUDPreGame hudPreGame;
		private HUD.HUDValueAdded[] hudTimesAdded;

		protected float originalTimeLimit;

		private float preGamePause;

		#endregion

		protected float GetTimeRemaining(int player)
		{
			// Clamped at zero, so the HUD and the bonus never see a negative time.
			return Math.Max(0.0f, timeLimits[player] - elapsedTime);
		}

		public override void AddTimeToBank(float time)
		{
			AddTimeToBank(currentPlayer, time);
		}

		protected void AddTimeToBank(int player, float time)
		{
			// Only positive amounts show a message, and the time-bank drain in UpdateTimeBank also
			// acts only on a positive bank.
			if (time > 0)
			{
				hudTimesAdded[player].Show((int)time);
			}

			timeAddedBanks[player] += time;
		}

		/// <summary>
		/// Starts at -1 so the first pregame message counts as new and plays its sound.
		/// </summary>
		private int previousMessageNumber = -1;

		public TimedSplitCompetitiveChallenge(ChallengeManager challengeManager, string name,
			string worldName, float timeLimit) :
			base(challengeManager, name, worldName)
		{
			this.originalTimeLimit = timeLimit;
			for (int i = 0; i < 2; i++)
			{
				this.timeLimits[i] = timeLimit;
			}

			this.preGamePause = TimedSplitCompetitiveChallenge.PREGAME_PAUSE_DURATION;
		}

		public override void LoadHUDContent()
		{
			this.compasses = new HUD.HUDCompass[2];
			this.timers = new HUD.HUDTimerRemainingElapsed[2];
			this.hudTimesAdded = new HUD.HUDValueAdded[2];

			for (int i = 0; i < 2; i++)
			{
				ViewportLocation viewport = (i == 0) ? ViewportLocation.SplitScreenTopRight :
					ViewportLocation.SplitScreenBottomRight;

				compasses[i] = new HUD.HUDCompass(viewport);
				timers[i] = new HUD.HUDTimerRemainingElapsed(viewport);

				// On narrow screens the added time sits below the timer, right-aligned; otherwise
				// it sits on the timer line, left-aligned.
				if (HUD.HUDManager.Instance.Graphics.Viewport.Width <= 800)
				{
					// We want to display below the timer.
					hudTimesAdded[i] = new HUD.HUDValueAdded(timers[i].Rect.Right,
						timers[i].Rect.Bottom - 36, HUD.HUDBase.HAlignment.Right,
						new Color(90, 160, 230), viewport, false);
				}
				else
				{
					// We want to display on the same line as the timer, to the right side of it.
					hudTimesAdded[i] = new HUD.HUDValueAdded(timers[i].Rect.Right,
						timers[i].Rect.Top, HUD.HUDBase.HAlignment.Left,
						new Color(90, 160, 230), viewport, true);
				}

				HUD.HUDManager.Instance.AddElement(compasses[i]);
				HUD.HUDManager.Instance.AddElement(timers[i]); 
				HUD.HUDManager.Instance.AddElement(hudTimesAdded[i]); 
			}

			this.hudPreGame = new HUD.HUDPreGame();

			base.LoadHUDContent();
		}

		/// <summary>
		/// Remove any resources from HUD.
		/// </summary>
		public override void Unload()
		{
			// For some reason, sounds tend to stay in memory unless
			// we explicitly stop them today.
			for (int i = 0; i < Challenge.spawnSounds.Length; i++)
			{
				SoundManager.Instance.StopCueNow(Challenge.spawnSounds[i]);
			}

			for (int i = 0; i < 2; i++)
			{
				HUD.HUDManager.Instance.RemoveElement(compasses[i]);
				HUD.HUDManager.Instance.RemoveElement(timers[i]);
				HUD.HUDManager.Instance.RemoveElement(hudTimesAdded[i]);
			}

			// hudPreGame is added on entering the pregame and removed on leaving it; removing it
			// here as well covers an unload during the pregame.
			HUD.HUDManager.Instance.RemoveElement(hudPreGame);

			this.compasses = null;
			this.timers = null;
			this.hudTimesAdded = null;
			this.hudPreGame = null;

			base.Unload();
		}

		public override void Reset(bool quickReset)
		{
			this.preGamePause = TimedSplitCompetitiveChallenge.PREGAME_PAUSE_DURATION;
			previousMessageNumber = -1;
			for (int i = 0; i < 2; i++)
			{
				timeAddedBanks[i] = 0.0f;
				timeLimits[i] = originalTimeLimit;
			}

			base.Reset(quickReset);
		}

		protected override void OnEnterPreGame()
		{
			this.hudPreGame.ClearText();
			HUD.HUDManager.Instance.AddElement(this.hudPreGame);

			this.ShowFlyingHUD(true);

			for (int i = 0; i < 2; i++)
			{
				hudTimesAdded[i].Clear();
			}

			base.OnEnterPreGame();
		}

		protected override void PreGame(GameTime gameTime, Vector3[] gliderVelocities,
			Matrix[] gliderTransforms, RigidBody[] gliderBodies)
		{
			// On the frame this goes negative, the whole challenge and both players switch to
			// InProgress together.
			this.preGamePause -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			if (this.preGamePause < 0)
			{
				this.CurrentState = ChallengeState.InProgress;

				for (int i = 0; i < 2; i++)
				{
					this.playerStates[i] = ChallengeState.InProgress;
				}
			}

			base.PreGame(gameTime, gliderVelocities, gliderTransforms, gliderBodies);
		}

		protected override void OnExitPreGame()
		{
			HUD.HUDManager.Instance.RemoveElement(this.hudPreGame);

			base.OnExitPreGame();
		}

		/// <summary>
		/// The logic we execute during the 'in-progress' state.
		/// </summary>
		protected override void InProgress(GameTime gameTime, Vector3[] gliderVelocities,
			Matrix[] gliderTransforms, Vector3[] previousGliderPositions, RigidBody[] gliderBodies,
			bool[] actionsPressed)
		{
			// Check the playerStates state to see if we should be timing out or not.
			for (int i = 0; i < 2; i++)
			{
				// A player who has finished or timed out stops draining time and stops the
				// countdown, while the other player keeps playing.
				if (this.playerStates[i] == ChallengeState.InProgress)
				{
					this.UpdateTimeBank(i, gameTime);
					this.UpdateTimeRemaining(i, gameTime);
				}
			}

			base.InProgress(gameTime, gliderVelocities, gliderTransforms,
				previousGliderPositions, gliderBodies, actionsPressed);
		}

		private void UpdateTimeBank(int player, GameTime gameTime)
		{
			if (timeAddedBanks[player] > 0)
			{
				// Take the amount of time we want to banks.
				// Stop when the time is all banked.

				// "20 seconds worth of time / second" is the maximum rate we're
				// allowing time banking at.
				float timeToBank = 20.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (timeAddedBanks[player] < timeToBank)
				{
					timeLimits[player] += timeAddedBanks[player];
					timeAddedBanks[player] = 0.0f;
				}
				else
				{
					timeLimits[player] += timeToBank;
					timeAddedBanks[player] -= timeToBank;
				}
			}
		}

		private void UpdateTimeRemaining(int player, GameTime gameTime)
		{
			// Note, this is the amount of time right now - not simply the
			// timeLimit - elapsedTime because we have potential banked
			// time added that we haven't shown yet.
			float oldTimeRemaining = this.GetTimeRemaining(player) + timeAddedBanks[player];
			// The new time is larger than the old, so the crossing tests fire when the time would
			// pass a mark on its way down; this matches a countdown run backwards by one frame.
			float newTimeRemaining = oldTimeRemaining + (float)gameTime.ElapsedGameTime.TotalSeconds;

			if (oldTimeRemaining <= TIMEOUT_SOUND_DURATION)
			{
				if (newTimeRemaining > TIMEOUT_SOUND_DURATION)
				{
					SoundManager.Instance.PlayCue("TimeOut");
				}
			}
			else if (oldTimeRemaining <= Challenge.COUNTDOWN_TIMES[0])
			{
				for (int i = 0; i < Challenge.COUNTDOWN_TIMES.Length; i++)
				{
					if ((oldTimeRemaining <= Challenge.COUNTDOWN_TIMES[i]) &&
						(newTimeRemaining > Challenge.COUNTDOWN_TIMES[i]))
					{
						// Cue indices assume each COUNTDOWN_TIMES entry is a whole number of
						// seconds starting at 1.
						SoundManager.Instance.PlayCue(Challenge.countDownSounds[
							(int)Challenge.COUNTDOWN_TIMES[i] - 1]);
					}
				}
			}

			// The check uses the time including the bank, so draining bonus time cannot cause a
			// time-out.
			CheckTimeout(oldTimeRemaining, player);
		}

		/// <summary>
		/// We don't want to tell someone they failed when they have .5 seconds
		/// of "banked" time remaining, which while they are continually
		/// accruing reaction dialog - stays the same as what they start with.
		/// </summary>
		protected virtual void CheckTimeout(float actualTimeRemaining, int player)
		{
			// The state check makes the time-out fire only once per player.
			if ((actualTimeRemaining <= 0) && (this.playerStates[player] == ChallengeState.InProgress))
			{
				this.playerStates[player] = ChallengeState.Failed;
				this.UpdateCompletionState();
			}
		}

		#region State Change Methods

		protected override void OnExitInProgress()
		{
			for (int i = 0; i < 2; i++)
			{
				if (timeAddedBanks[i] > 0)
				{
					this.timeLimits[i] += timeAddedBanks[i];
					this.timeAddedBanks[i] = 0.0f;
				}
			}

			base.OnExitInProgress();
		}

		protected override void OnEnterFailed()
		{
			ShowFlyingHUD(false);

			string key = ChallengeManager.Instance.ShortChallengeNameList[challengeName] +
				WorldManager.Instance.ShortWorldNameList[worldName];

			// The medal cue plays once per game, for the better of the two players.
			int bestMedal = -1;
			for (int i=0; i<2; i++)
			{
				HUD.HUDUpdateInfo info = this.updateInfos[i];
				// Fills both players' infos from the landed scores; the base then copies them into
				// player 0's info for the results screen, so this must run first.
				info.previousScore = 0;
				info.challengeScore = challengeScores[i];
				info.bonusScore = 0;

				int currentMedal = HighscoreComponent.Instance.GetCurrentMedal(key, challengeScores[i]);
				if (currentMedal > bestMedal)
				{
					bestMedal = currentMedal;
				}
			}

			if (bestMedal == 3)
			{
				SoundManager.Instance.PlayCue("Platinum");
			}
			else if (bestMedal == 2)
			{
				SoundManager.Instance.PlayCue("Gold");
			}
			else if (bestMedal == 1)
			{
				SoundManager.Instance.PlayCue("Silver");
			}
			else if (bestMedal == 0)
			{
				SoundManager.Instance.PlayCue("Bronze");
			}

			base.OnEnterFailed();
		}

		protected override void OnEnterCompleted()
		{
			ShowFlyingHUD(false);

			string key = ChallengeManager.Instance.ShortChallengeNameList[challengeName] +
				WorldManager.Instance.ShortWorldNameList[worldName];

			int bestMedal = -1;
			for (int i = 0; i < 2; i++)
			{
				HUD.HUDUpdateInfo info = updateInfos[i];
				info.previousScore = 0;
				info.challengeScore = challengeScores[i];
				if (playerStates[i] == ChallengeState.Completed)
				{
					// Only a player who completed gets the bonus, worth 100 points per remaining
					// second; e.g. 12.5 s left gives 1250.
					info.bonusScore = (long)(GetTimeRemaining(i) * 100);
				}
				else
				{
					info.bonusScore = 0;
				}

				// The medal is judged on score plus bonus.
				int currentMedal = HighscoreComponent.Instance.GetCurrentMedal(key, challengeScores[i] + info.bonusScore);
				if (currentMedal > bestMedal)
				{
					bestMedal = currentMedal;
				}
			}

			if (bestMedal == 3)
			{
				SoundManager.Instance.PlayCue("Platinum");
			}
			else if (bestMedal == 2)
			{
				SoundManager.Instance.PlayCue("Gold");
			}
			else if (bestMedal == 1)
			{
				SoundManager.Instance.PlayCue("Silver");
			}
			else if (bestMedal == 0)
			{
				SoundManager.Instance.PlayCue("Bronze");
			}

			base.OnEnterCompleted();
		}

		#endregion

		/// <summary>
		/// Show the compass - we're about to attempt to use a portal.
		/// </summary>
		public override void FlashCompass()
		{
			compasses[0].AutoShow(0.25f, 1.5f, 0.25f);
			compasses[1].AutoShow(0.25f, 1.5f, 0.25f);
		}

		#region Flying HUD Members

		protected override void ShowFlyingHUD(bool show, int player)
		{
			this.compasses[player].Visible = show;
			// Alpha is reset to zero so the compass stays hidden until FlashCompass fades it in.
			this.compasses[player].Alpha = 0.0f;

			base.ShowFlyingHUD(show, player);
		}

		protected override void ShowFlyingHUD(bool show)
		{
			for (int i = 0; i < 2; i++)
			{
				this.compasses[i].Visible = show;
				this.compasses[i].Alpha = 0.0f;

				this.timers[i].Visible = show;

				this.hudTimesAdded[i].Visible = show;
			}

			base.ShowFlyingHUD(show);
		}

		#endregion

		/// <summary>
		/// Update any information required for the 2D 'in-game' HUD.
		/// </summary>
		public override void UpdateHUDInfo(HUD.HUDUpdateInfo[] updateInfos,
			BaseCamera[] cameras)
		{
			HUD.HUDUpdateInfo info = updateInfos[0];
			info.preGamePauseTime = this.preGamePause;

			// Display challenge gameplay messages here.
			if (this.preGamePause > 0.0f)
			{
				int messageNumber = previousMessageNumber;
				bool playSound = false;
				
				// Handle the case where we have 1 extra message given
				// everything is something like a 3 message challenge.
				messageNumber = (int)((TimedSplitCompetitiveChallenge.PREGAME_PAUSE_DURATION - preGamePause) / TIME_PER_MESSAGE);
				if (messageNumber >= Challenge.spawnMessages.Length)
				{
					messageNumber = Challenge.spawnMessages.Length - 1;
				}

				// Display the message number. The sprite font size is a little large without fonts,
				// so we're going to damp the size changes per message 'flip' of TimedChallenge::PREGAME_PAUSE_DURATION
				float timeSinceMessage = TimedSplitCompetitiveChallenge.PREGAME_PAUSE_DURATION - preGamePause - (messageNumber * TIME_PER_MESSAGE);
				// Grows from 0 to 1 over each message slot to drive the message's size animation.
				timeSinceMessage = MathHelper.Clamp(timeSinceMessage, 0.0f, TIME_PER_MESSAGE);
				info.spawnMessageSize = timeSinceMessage / TIME_PER_MESSAGE;

				info.spawnMessage = Challenge.spawnMessages[messageNumber];

				playSound = (messageNumber != previousMessageNumber);
				previousMessageNumber = messageNumber;

				// If this is a new message play the sound.
				if (playSound)
				{
					SoundManager.Instance.PlayCue(Challenge.spawnSounds[messageNumber]);
				}
			}

			info.timeElapsed = elapsedTime;
			// Each player's remaining time comes from their own limit; the elapsed time is shared.
			updateInfos[0].timeRemaining = this.GetTimeRemaining(0);
			updateInfos[1].timeRemaining = this.GetTimeRemaining(1);
			updateInfos[1].timeElapsed = elapsedTime;

			base.UpdateHUDInfo(updateInfos, cameras);
		}

		/// <summary>
		/// Set the player score, after a level completion screen or new challenge.
		/// This is very weird for a SplitScreen Competitive mode.... overwritten here
		/// to do nothing at present. 
		/// </summary>
		public override void SetPlayerScore(int player, Fentato.Engine.Highscore highscore)
		{
		}

		/// <summary>
		/// Returns the original time limit passed in.
		/// </summary>
		public override float GetMaxDuration()
		{
			return originalTimeLimit;
		}
	}
}
