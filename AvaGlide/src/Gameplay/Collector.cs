/*
 * A timed challenge in which the glider flies through stars and clocks. The star and clock
 * handling belongs to a CollectorCommon instance, and each lifecycle call forwards to it before
 * the TimedChallenge base. Every InProgress frame tests the glider's movement segment against
 * stars and clocks, banking score for stars and extra time for clocks. The star count and
 * multiplier live here and return to 0 and 1.0 on load and on reset. UpdateHUDInfo publishes these
 * values with the scores and points compass targets at the nearest visible star and clock.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Jitter.Dynamics;
using AvaGlide.HUD;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
	class Collector : TimedChallenge
	{
		CollectorCommon cc;

		/// <summary>
		/// Both values are passed by ref to CheckStarsAndClocksPassed, which may change them during
		/// a run.
		/// </summary>
		int starsCollectedCount;
		float multiplier = 1.0f;

		HUDChallengeStars challengeData;

		public Collector(ChallengeManager challengeManager, String name, string worldName, float timeLimit) :
			base(challengeManager, name, worldName, timeLimit)
		{
			eventBits = ChallengeTypesPlayedFlags.Collector;

			cc = new CollectorCommon();
		}

		public override void LoadRenderContent(ContentManager content)
		{
			cc.LoadRenderContent(content);
		}

		public override void LoadContent(ContentManager content)
		{
			cc.LoadContent(content);

			starsCollectedCount = 0;
			multiplier = 1.0f;

			base.LoadContent(content);
		}

		public override void LoadHUDContent()
		{
			challengeData = new HUDChallengeStars();

			HUDManager.Instance.AddElement(challengeData);

			// After this call, hudScoreAdded is placed one panel width left of challengeData's
			// left edge, level with its top; for example, Left 900 and Width 200 give X 700.
			base.LoadHUDContent();
			
			// scores etc above the stars
			hudScoreAdded.SetStartPosition(challengeData.Rect.Left - challengeData.Rect.Width, challengeData.Rect.Top);
		}

		public override void SubmitToRender()
		{
			cc.SubmitToRender();

			base.SubmitToRender();
		}

		public override void Unload()
		{
			cc.Unload();

			// Removed from the HUD and nulled so the stars panel stops being drawn after unload.
			HUDManager.Instance.RemoveElement(challengeData);
			challengeData = null;

			base.Unload();
		}

		public override void Reset(bool quickReset)
		{
			cc.Reset();

			starsCollectedCount = 0;
			multiplier = 1.0f;

			base.Reset(quickReset);
		}

		protected override void InProgress(GameTime gameTime, Vector3 gliderVelocity, Matrix gliderTransform, Vector3 previousGliderPosition, RigidBody gliderBody, bool actionPressed)
		{
			cc.UpdateScalesAndRotations(gameTime, gliderTransform);

			Vector3 currentGliderPosition = gliderTransform.Translation;
			// Both the current and previous positions are adjusted by ref before the segment
			// between them is tested.
			Challenge.AdjustGliderPositionsForIntersections(ref currentGliderPosition, ref previousGliderPosition, gliderTransform.Up);

			int numStars;
			float timeFromClocks;
			cc.CheckStarsAndClocksPassed(previousGliderPosition, currentGliderPosition, ref multiplier, ref starsCollectedCount, out numStars, out timeFromClocks);

			// Only positive results are banked; zero stars or zero clock time this frame leaves
			// the banks unchanged.
			if (numStars > 0)
			{
				AddScoreToBank(numStars);
			}

			if (timeFromClocks > 0.0f)
			{
				AddTimeToBank(timeFromClocks);
			}

			base.InProgress(gameTime, gliderVelocity, gliderTransform, previousGliderPosition, gliderBody, actionPressed);
		}
		
		public override void UpdateHUDInfo(HUDUpdateInfo info, BaseCamera camera, Matrix projection, float screenWidth, float screenHeight)
		{
			base.UpdateHUDInfo(info, camera, projection, screenWidth, screenHeight);

			// reset targets
			for (int i=0;i<2;i++)
			{
				// The two target slots are cleared after the base call, so only the star and clock
				// targets set below can appear.
				info.targetAvailable[i] = false;
			}

			// Without valid stars, the star fields and challenge score are zeroed and the method
			// returns before setting any compass targets.
			if (!cc.ValidStars)
			{
				info.challengeStarsCollected = 0;
				info.challengeStarsMultiplier = 1.0f;
				info.challengeScore = 0;
				return;
			}

			// update score etc
			info.challengeStarsCollected = starsCollectedCount;
			info.challengeStarsMultiplier = multiplier;
			info.challengeScore = challengeScore;
			info.trueChallengeScore = challengeScore + ChallengeScoreBank;
			// Remaining time is turned into bonus points at 100 per second, truncated; 12.345
			// seconds gives 1234.
			info.bonusScore = (long)(TimeRemaining * 100);

			// update nearest target to the star
			{
				Star nearestStar = cc.NearestVisibleStar(camera.Position);
				if (nearestStar != null)
				{
					// The nearest star goes to the NEXT_CHALLENGE indicator and the nearest clock
					// to BONUS1.
					Challenge.UpdateNearestCompassTarget(info, nearestStar.Position, (int)HUDUpdateInfo.TargetIndicators.NEXT_CHALLENGE, camera);
				}
			}

			// also including a special pointer to a clock too
			Clock nearestClock = cc.NearestVisibleClock(camera.Position);
			if (nearestClock != null)
			{
				Challenge.UpdateNearestCompassTarget(info, nearestClock.Position, (int)HUDUpdateInfo.TargetIndicators.BONUS1, camera);
			}
		}

		protected override void ShowFlyingHUD(bool show)
		{
			challengeData.Visible = show;

			base.ShowFlyingHUD(show);
		}

		public override float GetMaxDuration()
		{
			// The original limit plus GetMaxTimeAdded; for example, 60 seconds plus 30 gives 90.
			return originalTimeLimit + cc.GetMaxTimeAdded();
		}
	}
}
