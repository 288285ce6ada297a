using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Jitter;
using Jitter.Dynamics;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
	/// <summary>
	///  The base class for Split Screen, Competitive Challenges.
	/// </summary>
	class BaseSplitCompetitiveChallenge : BaseSplitChallenge
	{
		/// <summary>
		/// Per-player rate at which the bank drains into the score; starts at 500 and is recomputed
		/// whenever points are banked.
		/// </summary>
		private float[] scoresBankedPerSecond = new float[2];

		/// <summary>
		/// The scores landed so far this challenge.
		/// </summary>
		protected long[] challengeScores = new long[2];

		/// <summary>
		/// Points that have been awarded and will be banked into the challengeScores over time.
		/// </summary>
		protected long[] challengeScoreBanks = new long[2];

		/// <summary>
		/// The banked and already applied 'score added' HUD stats.
		/// </summary>
		protected HUD.HUDValueAdded[] hudScoresAdded;

		/// <summary>
		/// The current player. This is used by AddScore() that doesn't carry any indication as
		/// to who gained the score.
		/// </summary>
		protected int currentPlayer;

		/// <summary>
		/// Add score to the bank of the current player.
		/// </summary>
		public override void AddScoreToBank(long score)
		{
			// Credits whoever currentPlayer names, so a caller must set currentPlayer before
			// calling this overload.
			AddScoreToBank(currentPlayer, score);
		}

		/// <summary>
		/// Add score to the bank of the given player, adjusting the banking rate so the
		/// bank empties while the 'score added' message is displayed.
		/// </summary>
		protected void AddScoreToBank(int player, long score)
		{
			// Zero is not shown, but hudScoresAdded is indexed without a null check, so this must
			// not run before LoadHUDContent or after Unload.
			if (score != 0)
			{
				hudScoresAdded[player].Show((int)score);
			}

			challengeScoreBanks[player] += score;

			if ((hudScoresAdded != null) && (hudScoresAdded[0] != null))
			{
				// The rate is the whole bank over the display time, so the count-up ends as the
				// message fades; e.g. a bank of 3 over a 1.5 s display gives 2 points per second.
				scoresBankedPerSecond[player] = Math.Abs(challengeScoreBanks[player]) /
					hudScoresAdded[0].TOTAL_DISPLAY_TIME;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public BaseSplitCompetitiveChallenge(ChallengeManager challengeManager, string name,
			string worldName):
			base(challengeManager, name, worldName)
		{
			for (int i = 0; i < 2; i++)
			{
				// Default rate used until the first AddScoreToBank recomputes it.
				scoresBankedPerSecond[i] = 500;
			}
		}

		public override void LoadContent(ContentManager content)
		{
			for (int i = 0; i < 2; i++)
			{
				challengeScores[i] = 0;
			}
		}

		/// <summary>
		/// Load challenge 'game world' collision data.
		/// Note: We pass the instances of our body to our
		/// components so they can sort out their specific
		/// needs.
		/// </summary>
		public override void LoadCollisionContent(ContentManager content, RigidBody[] gliderBodies)
		{
		}

		/// <summary>
		/// Both players share the same right-hand layout and differ only in their top or bottom
		/// viewport.
		/// </summary>
		public override void LoadHUDContent()
		{
			hudScoresAdded = new HUD.HUDValueAdded[2];

			for (int i = 0; i < 2; i++)
			{
				ViewportLocation viewport = (i == 0) ? ViewportLocation.SplitScreenTopRight :
					ViewportLocation.SplitScreenBottomRight;

				// Narrow screens (800 pixels wide or less) get the compact form of the 'score
				// added' message.
				if (HUD.HUDManager.Instance.Graphics.Viewport.Width <= 800)
				{
					hudScoresAdded[i] = new HUD.HUDValueAdded(0, 0, HUD.HUDBase.HAlignment.Right,
						Color.Gold, viewport, false);
				}
				else
				{
					hudScoresAdded[i] = new HUD.HUDValueAdded(0, 0, HUD.HUDBase.HAlignment.Right,
						Color.Gold, viewport, true);
				}

				HUD.HUDManager.Instance.AddElement(hudScoresAdded[i]); 
			}

			// The base is loaded after the score messages exist, so subclasses can reposition them
			// afterwards.
			base.LoadHUDContent();
		}

		/// <summary>
		/// Remove any resources from HUD.
		/// </summary>
		public override void Unload()
		{
			for (int i = 0; i < 2; i++)
			{
				HUD.HUDManager.Instance.RemoveElement(hudScoresAdded[i]); 
			}
			// Cleared so a later AddScoreToBank skips the rate update; the Show call still indexes
			// the array, so banking must stop before this runs.
			hudScoresAdded = null;
			
			base.Unload();
		}

		/// <summary>
		/// Reset the game from scratch.
		/// </summary>
		public override void Reset(bool quickReset)
		{
			for (int i = 0; i < 2; i++)
			{
				challengeScores[i] = 0;
				challengeScoreBanks[i] = 0;
			}

			// Banks are cleared before the base reset so no points carry into the next run.
			base.Reset(quickReset);
		}

		/// <summary>
		/// The logic we execute during the 'in-progress' state.
		/// </summary>
		protected override void InProgress(GameTime gameTime, Vector3[] gliderVelocities,
			Matrix[] gliderTransforms, Vector3[] previousGliderPositions, RigidBody[] gliderBodies,
			bool[] actionsPressed)
		{
			// Update the challenge score banks, should only be banking positive scores.
			for (int i = 0; i < 2; i++)
			{
				// A bank may be negative, so it is drained toward zero from either side.
				if (challengeScoreBanks[i] != 0)
				{
					// The amount of points to record from the bank for this frame.
					int pointsToRecord = (int)(scoresBankedPerSecond[i] * (float)gameTime.ElapsedGameTime.TotalSeconds);
					// However, if the per-frame number of points is less than 1 point for this frame,
					// record at least 1 point. This is done so that we may still bank in huge quantities
					// when points are added.
					pointsToRecord = Math.Max(pointsToRecord, 1);

					// If the number of points in the bank is less than the point value for this frame, we should
					// just give the player the points in the bank.
					if (Math.Abs(challengeScoreBanks[i]) < pointsToRecord)
					{
						// The remainder is smaller than one frame's step, so it is moved whole to
						// stop the bank overshooting zero; e.g. a bank of 2 with a step of 8 adds
						// 2.
						challengeScores[i] += challengeScoreBanks[i];
						challengeScoreBanks[i] = 0;
					}
					else
					{
						// Update the challengeScores by pointsToRecord. Adjusting sign as appropriate.
						if (challengeScoreBanks[i] < 0)
						{
							// A negative bank drains by subtracting, which moves both score and
							// bank toward zero.
							pointsToRecord = -pointsToRecord;
						}

						challengeScores[i] += pointsToRecord;
						challengeScoreBanks[i] -= pointsToRecord;
					}

					// Bounds checking to make sure score doesn't fall below zero.
					if (challengeScores[i] < 0)
					{
						// The clamp applies only to the landed score, so a negative bank can still
						// be drained against a score of zero.
						challengeScores[i] = 0;
					}
				}
			}

			// The base runs after banking, so it sees this frame's updated scores.
			base.InProgress(gameTime, gliderVelocities, gliderTransforms,
				previousGliderPositions, gliderBodies, actionsPressed);
		}

		protected override void ShowFlyingHUD(bool show, int player)
		{
			this.hudScoresAdded[player].Visible = show;

			base.ShowFlyingHUD(show, player);
		}

		protected override void ShowFlyingHUD(bool show)
		{
			for (int i = 0; i < 2; i++)
			{
				this.hudScoresAdded[i].Visible = show;
			}

			base.ShowFlyingHUD(show);
		}

		#region State Change Methods

		/// <summary>
		/// Anything left in the banks is added in full, so the end-of-game results never miss
		/// points that were still counting up.
		/// </summary>
		protected override void OnExitInProgress()
		{
			// Dump banked scores upon exiting the InProgress state.
			for (int i = 0; i < 2; i++)
			{
				if (challengeScoreBanks[i] != 0)
				{
					challengeScores[i] += challengeScoreBanks[i];
					challengeScoreBanks[i] = 0;
				}

				// Bounds checking to make sure score doesn't fall below zero.
				if (challengeScores[i] < 0)
				{
					challengeScores[i] = 0;
				}
			}

			base.OnExitInProgress();
		}

		protected override void OnEnterFailed()
		{
			// The results screen reads both players' scores from player 0's update info.
			this.updateInfos[0].multiPlayerScores[0] = this.updateInfos[0].challengeScore;
			this.updateInfos[0].multiPlayerScores[1] = this.updateInfos[1].challengeScore;

			// A failed run earns no bonus for either player.
			this.updateInfos[0].multiPlayerBonusScores[0] = 0;
			this.updateInfos[0].multiPlayerBonusScores[1] = 0;

			for (int i = 0; i < GamerManager.Instance.NumberOfPlayers; i++)
			{
				this.updateInfos[0].multiPlayerNames[i] = GamerManager.Instance.NameFromPlayer(i);
			}

			string key = null;

			// With no short name the key stays null, and the results screen is shown without a
			// highscore key.
			if (ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName))
			{
				key = ChallengeManager.Instance.ShortChallengeNameList[challengeName] +
					WorldManager.Instance.ShortWorldNameList[worldName];
			}

			this.updateInfos[0].drawHUD = true;
			this.updateInfos[1].drawHUD = true;

			this.hudPostGame.Show(this.updateInfos[0], key);

			base.OnEnterFailed();
		}

		protected override void OnEnterCompleted()
		{
			this.updateInfos[0].multiPlayerScores[0] = this.updateInfos[0].challengeScore;
			this.updateInfos[0].multiPlayerScores[1] = this.updateInfos[1].challengeScore;

			this.updateInfos[0].multiPlayerBonusScores[0] = this.updateInfos[0].bonusScore;
			this.updateInfos[0].multiPlayerBonusScores[1] = this.updateInfos[1].bonusScore;

			for (int i = 0; i < GamerManager.Instance.NumberOfPlayers; i++)
			{
				this.updateInfos[0].multiPlayerNames[i] = GamerManager.Instance.NameFromPlayer(i);
			}

			string key = null;

			if (ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName))
			{
				key = ChallengeManager.Instance.ShortChallengeNameList[challengeName] +
					WorldManager.Instance.ShortWorldNameList[worldName];
			}

			this.updateInfos[0].drawHUD = true;
			this.updateInfos[1].drawHUD = true;

			this.hudPostGame.Show(this.updateInfos[0], key);

			base.OnEnterCompleted();
		}

		#endregion
	}
}
