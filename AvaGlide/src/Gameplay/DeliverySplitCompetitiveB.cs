using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Jitter;
using Jitter.LinearMath;
using Jitter.Dynamics;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
	/// <summary>
	/// Split-screen, competitive mode for delivery-based challenges.
	/// </summary>
	class DeliverySplitCompetitiveB: TimedSplitCompetitiveChallenge
	{
		/// <summary>
		/// Shared platforms and per-player delivery counts for both players.
		/// </summary>
		DeliveryBattleCommon dbc;
		
		// Crate management is specific to each player, so we need to be able to
		// find the crate manager for the player.
		CrateManager[] cm;

		// The HUD required to display the 2 dropping points per player challenge mode.
		HUD.HUDChallengeDelivery[] challengeData;
		int[] previousDeliveryCount;
		int[] currentDeliveryCount;

		/// <summary>
		/// Constructor.
		/// </summary>
		public DeliverySplitCompetitiveB(ChallengeManager challengeManager, string name,
			string worldName, float timeLimit) :
			base(challengeManager, name, worldName, timeLimit)
		{
			this.eventBits = ChallengeTypesPlayedFlags.VsDelivery;

			// The delivery battle.
			dbc = new DeliveryBattleCommon();

			// Retains the states of any attached crates per player.
			cm = new CrateManager[2];

			previousDeliveryCount = new int[2];
			currentDeliveryCount = new int[2];
			
			for (int i = 0; i < 2; i++)
			{
				previousDeliveryCount[i] = 0;
				currentDeliveryCount[i] = 0;
			}
		}

		public override void LoadRenderContent(ContentManager content)
		{
			dbc.LoadRenderContent(content);

			// Pass in 'platforms + 1' crates. We add an extra crate so that the crate
			// clamper can alternate between choices, recycling previously used platforms.
			cm[0] = new CrateManager(false, dbc.PlatformCount + 1, 0);
			// One extra crate beyond the platform count lets the crate manager alternate while
			// recycling used platforms.
			cm[1] = new CrateManager(false, dbc.PlatformCount + 1, 1);

			// Blue crate for Player 1.
			cm[0].LoadRenderContent(content, "Models/Common/blue_crate");

			// Red crate for Player 2.
			cm[1].LoadRenderContent(content, "Models/Common/red_crate");
		}

		public override void LoadContent(ContentManager content)
		{	
			dbc.LoadContent();
			cm[0].LoadContent();
			cm[1].LoadContent();

			base.LoadContent(content);
		}

		public override void LoadHUDContent()
		{
			// Shared components.
			this.challengeData = new HUD.HUDChallengeDelivery[2];
			this.challengeData[0] = new HUD.HUDChallengeDelivery(ViewportLocation.SplitScreenTopRight);
			this.challengeData[1] = new HUD.HUDChallengeDelivery(ViewportLocation.SplitScreenBottomRight);
			HUD.HUDManager.Instance.AddElement(this.challengeData[0]);
			HUD.HUDManager.Instance.AddElement(this.challengeData[1]);

			// As the challengeData is now fully initialized - create split score banked messages
			// that are positioned relative to it.
			base.LoadHUDContent();

			for (int i = 0; i < 2; i++)
			{
			   if (HUD.HUDManager.Instance.Graphics.Viewport.Width <= 800)
				{
					// Placed to the left of the delivery panel; this must follow
					// base.LoadHUDContent, which creates hudScoresAdded.
					this.hudScoresAdded[i].SetStartPosition(this.challengeData[i].Rect.Left - this.challengeData[i].Rect.Width,
						this.challengeData[i].Rect.Bottom - 36, HUD.HUDBase.HAlignment.Left);
				}
				else
				{
					this.hudScoresAdded[i].SetStartPosition(challengeData[i].Rect.Left - this.challengeData[i].Rect.Width,
						this.challengeData[i].Rect.Top);
				}
			}
		}

		/// <summary>
		/// Load challenge 'game world' collision data.
		/// </summary>
		public override void LoadCollisionContent(ContentManager content, RigidBody[] gliderBodies)
		{
			dbc.LoadCollisionContent();
			cm[0].LoadCollisionContent(gliderBodies[0]);
			cm[1].LoadCollisionContent(gliderBodies[1]);
		}
		
		/// <summary>
		/// Submit the challenge to render this frame.
		/// </summary>
		public override void SubmitToRender()
		{
			dbc.SubmitToRender();
			cm[0].SubmitToRender();
			cm[1].SubmitToRender();
			
			base.SubmitToRender();
		}

		/// <summary>
		/// Reset the game from scratch.
		/// </summary>
		public override void Reset(bool quickReset)
		{
			dbc.Reset();
			cm[0].Reset();
			cm[1].Reset();

			for (int i = 0; i < 2; i++)
			{
				previousDeliveryCount[i] = 0;
				currentDeliveryCount[i] = 0;
			}

			base.Reset(quickReset);
		}

		/// <summary>
		/// Remove any resources from HUD.
		/// </summary>
		public override void Unload()
		{
			dbc.Unload();
			cm[0].Unload();
			cm[1].Unload();

			HUD.HUDManager.Instance.RemoveElement(this.challengeData[0]);
			HUD.HUDManager.Instance.RemoveElement(this.challengeData[1]);
			this.challengeData = null;

			base.Unload();
		}

		protected override void PreGame(GameTime gameTime, Vector3[] gliderVelocities,
			Matrix[] gliderTransforms, RigidBody[] gliderBodies)
		{
			// Handle the case where the player starts out not colliding with a crate.
			for (int i = 0; i < 2; i++)
			{
				cm[i].EnsureCrateAttached(gameTime, gliderTransforms[i], gliderBodies[i]);
				// Update the crates every frame - this handles cases where a crate may be in the process
				// of being attached/detached and the button isnt' being held down by the user. Rotate them slowly
				// in sync with the physics/update sycle for that crate/gravskate.
				cm[i].UpdateCrates(gameTime, gliderTransforms[i]);
			}

			base.PreGame(gameTime, gliderVelocities, gliderTransforms, gliderBodies);
		}

		/// <summary>
		/// The logic we execute during the 'in-progress' state.
		/// </summary>
		protected override void InProgress(GameTime gameTime, Vector3[] gliderVelocities,
			Matrix[] gliderTransforms, Vector3[] previousGliderPositions, RigidBody[] gliderBodies,
			bool[] actionsPressed)
		{
			// Check for delivered crates, record latest 'physic state update' if triggered.
			for (int i = 0; i < 2; i++)
			{
				// The counts are sampled before any deliveries this frame, so the difference below
				// counts only this frame's deliveries.
				previousDeliveryCount[i] = dbc.GetDeliveryCountForPlayer(i);
				cm[i].UpdateCrates(gameTime, gliderTransforms[i]);

			}
			for (int i = 0; i < 2; i++)
			{
				int sectionDelivered = 0;
				if (cm[i].UpdateCrateDelivery(gameTime, dbc, out sectionDelivered))
				{
					// Unlike other challenges, the score is boiled down to
					// how many platforms you took out of your opponent, not just
					// if you took them out.
					UpdateLatestPhysicState(gameTime, i, gliderTransforms[i], gliderVelocities[i]);
				}
			}
			for (int i = 0; i < 2; i++)
			{
				currentDeliveryCount[i] = dbc.GetDeliveryCountForPlayer(i);
			}

			// When a player gets a 'delivered point', bank this into score.
			for (int i = 0; i < 2; i++)
			{
				// Each delivery is worth one point.
				int newDeliveries = currentDeliveryCount[i] - previousDeliveryCount[i];
				if (newDeliveries != 0)
				{
					AddScoreToBank(i, newDeliveries);
				}
			}

			base.InProgress(gameTime, gliderVelocities, gliderTransforms, 
				previousGliderPositions, gliderBodies, actionsPressed);

			// Make sure crates are actually detached at the end of the frame, if the player has released the button.
			// That is, we don't want to update the displayed crates this frame manually in the function above, so that
			// we don't see scores added and lose the crates, etc.
			for (int i = 0; i < 2; i++)
			{
				if (this.playerStates[i] == ChallengeState.InProgress)
				{
					// Runs after the base so a crate released this frame is still counted and
					// shown, and is skipped once a player has finished.
					cm[i].AttachAndReleaseCrates(gameTime, gliderVelocities[i],
						gliderTransforms[i], gliderBodies[i], actionsPressed[i]);
				}
			}
		}

		protected override void CheckTimeout(float actualTimeRemaining, int player)
		{
			// The player who has delivered more wins. On a tie neither state changes, so the game
			// goes on past zero until someone gets ahead.
			if (actualTimeRemaining <= 0)
			{
				if (currentDeliveryCount[0] > currentDeliveryCount[1])
				{
					playerStates[0] = ChallengeState.Completed;
					playerStates[1] = ChallengeState.Failed;
					UpdateCompletionState();
				}
				else if (currentDeliveryCount[1] > currentDeliveryCount[0])
				{
					playerStates[1] = ChallengeState.Completed;
					playerStates[0] = ChallengeState.Failed;
					UpdateCompletionState();
				}
			}
		}

		protected override void Failed(GameTime gameTime, bool[] actionsPressed,
			Matrix[] gliderTransforms)
		{
			// Fail should allow the player to continue accelerating from their starting
			// position; but during the failed state - we should not let the player hold on
			// to a crate they are using - so that they don't end up with 2 crates.
			cm[0].UpdateCrates(gameTime, gliderTransforms[0]);
			cm[1].UpdateCrates(gameTime, gliderTransforms[1]);

			base.Failed(gameTime, actionsPressed, gliderTransforms);
		}

		protected override void Completed(PlayerIndex[] controllingPlayers, GameTime gameTime,
			bool[] actionsPressed, Matrix[] gliderTransforms)
		{
			// Same code as above, for setting up crates.
			cm[0].UpdateCrates(gameTime, gliderTransforms[0]);
			cm[1].UpdateCrates(gameTime, gliderTransforms[1]);

			base.Completed(controllingPlayers, gameTime, actionsPressed, gliderTransforms);
		}

		/// <summary>
		/// Update any information required for the 2D 'in-game' HUD.
		/// </summary>
		public override void UpdateHUDInfo(HUD.HUDUpdateInfo[] updateInfos,
			BaseCamera[] cameras)
		{
			base.UpdateHUDInfo(updateInfos, cameras);

			// Both players see the combined delivery count against the same shared platform total.
			updateInfos[0].challengeTargetsCleared = (currentDeliveryCount[0] + currentDeliveryCount[1]);
			updateInfos[0].challengeTargetsTotal = dbc.PlatformCount;
			updateInfos[0].challengeScore = this.challengeScores[0];
			updateInfos[0].trueChallengeScore = this.challengeScores[0] + this.challengeScoreBanks[0];
			updateInfos[0].bonusScore = 0;
			updateInfos[1].challengeTargetsCleared = (currentDeliveryCount[0] + currentDeliveryCount[1]);
			updateInfos[1].challengeTargetsTotal = dbc.PlatformCount;
			updateInfos[1].challengeScore = this.challengeScores[1];
			updateInfos[1].trueChallengeScore = this.challengeScores[1] + this.challengeScoreBanks[1];
			updateInfos[1].bonusScore = 0;

			for (int i = 0; i < 2; i++)
			{
				updateInfos[i].targetAvailable[0] = false;
				updateInfos[i].targetAvailable[1] = false;
			}

			// Handle the oddball case of setting compass, target postions if we for some reason
			// don't have any platforms.
			if (dbc.PlatformCount == 0)
			{
				// With no platforms there is no compass target, so both targets stay unavailable.
				return;
			}

			for (int i = 0; i < 2; i++)
			{
				Vector3 platformPosition;

				// We use the camera position for nearest target detection because
				// if the player is facing away, we need the closest - not the last
				// closest platform.
				bool s = dbc.GetNearestPlatformPosition(cameras[i].Position, i,
					out platformPosition);

				if (s)
				{
					Challenge.UpdateNearestCompassTarget(updateInfos[i], platformPosition,
						0, cameras[i]);
				}
			}
		}

		/// <summary>
		/// Pass the camera a method to get the focus position for it. We have one
		/// focus target per player. The player they're associated with is passed
		/// to help work this out.
		/// </summary>
		public override GetFocusPositionCallback GetFocusPositionDelegate(int player)
		{
			return cm[player].GetFocusPositionDelegate();
		}

		protected override void ShowFlyingHUD(bool show)
		{
			this.challengeData[0].Visible = show;
			this.challengeData[1].Visible = show;

			base.ShowFlyingHUD(show);
		}

		public override bool OnGliderCrashed(GameTime gameTime, int player,
				out Matrix? reInitTransform, out Vector3? reinitVelocity)
		{
			// A crash drops the carried crate before the base handles the respawn.
			cm[player].DetachCurrentCrate();
			return base.OnGliderCrashed(gameTime, player, out reInitTransform, out reinitVelocity);
		}
	}
}
