/*
 * Runs a two-player timed star-collecting match. A shared CollectorCommon places, animates, tests
 * and renders the stars and clocks, while this class keeps each player's star count and multiplier
 * in two-slot arrays indexed by player. On each in-progress update, both gliders' movement
 * segments are tested for pickups. Star scores go to the bank of the player who collected them,
 * and clock time from both players is pooled so each player gains the same amount. LoadContent and
 * Reset clear the counts and set multipliers to 1 before the base class runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using HUD = AvaGlide.HUD;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
	class CollectorSplitCompetitive: TimedSplitCompetitiveChallenge
	{
		CollectorCommon cc;

		/// <summary>
		/// Slot 0 is the primary player and slot 1 the secondary. Both arrays are passed by ref
		/// into CheckStarsAndClocksPassed, which can change them during play.
		/// </summary>
		int[] starsCollectedCounts = new int[ 2 ];
		float[] multipliers = new float[ 2 ];

		HUD.HUDChallengeStars[] challengeData = new HUD.HUDChallengeStars[ 2 ];

		public CollectorSplitCompetitive( ChallengeManager challengeManager, string name, string worldName, float timeLimit )
			: base( challengeManager, name, worldName, timeLimit )
		{
			eventBits = ChallengeTypesPlayedFlags.VsCollector;
			cc = new CollectorCommon();
		}

		public override void LoadRenderContent( ContentManager content )
		{
			cc.LoadRenderContent( content );
		}

		public override void SubmitToRender()
		{
			cc.SubmitToRender();
			base.SubmitToRender();
		}

		public override void LoadContent( ContentManager content )
		{
			cc.LoadContent( content );

			for( int i = 0; i < 2; i++ ) {
				starsCollectedCounts[ i ] = 0;
				multipliers[ i ] = 1.0f;
			}

			base.LoadContent( content );
		}

		public override void LoadHUDContent()
		{
			challengeData[ 0 ] = new HUD.HUDChallengeStars( ViewportLocation.Primary );
			challengeData[ 1 ] = new HUD.HUDChallengeStars( ViewportLocation.Secondary );

			HUD.HUDManager.Instance.AddElement( challengeData[0] );
			HUD.HUDManager.Instance.AddElement( challengeData[1] );

			base.LoadHUDContent();

			for( int i = 0; i < 2; i++ ) {
				// On viewports 800 pixels wide or less, the score popup is aligned left, 36 pixels
				// above the star panel's bottom. Wider screens align it to the panel's top. In
				// both cases it starts one panel width to the left: a panel with Left 600 and
				// Width 100 gives x = 500.
				if( HUD.HUDManager.Instance.Graphics.Viewport.Width <= 800 ) {
					hudScoresAdded[ i ].SetStartPosition( challengeData[ i ].Rect.Left - challengeData[ i ].Rect.Width, challengeData[ i ].Rect.Bottom - 36, HUD.HUDBase.HAlignment.Left );
				} else {
					hudScoresAdded[ i ].SetStartPosition( challengeData[ i ].Rect.Left - challengeData[ i ].Rect.Width, challengeData[ i ].Rect.Top );
				}
			}
		}

		public override void Unload()
		{
			cc.Unload();

			HUD.HUDManager.Instance.RemoveElement( challengeData[ 0 ] );
			HUD.HUDManager.Instance.RemoveElement( challengeData[ 1 ] );
			challengeData = null;
			base.Unload();
		}

		public override void Reset( bool quickReset )
		{
			cc.Reset();

			for( int i = 0; i < 2; i++ ) {
				starsCollectedCounts[ i ] = 0;
				multipliers[ i ] = 1.0f;
			}

			base.Reset( quickReset );
		}

		protected override void InProgress(GameTime gameTime, Vector3[] gliderVelocities, Matrix[] gliderTransforms, Vector3[] previousGliderPositions, Jitter.Dynamics.RigidBody[] gliderBodies, bool[] actionsPressed)
		{
			cc.UpdateScalesAndRotations( gameTime, gliderTransforms );

			float clockTimeToAdd = 0;
			for( int g = 0; g < 2; g++ ) {
				Vector3 newPosition = gliderTransforms[ g ].Translation;
				// Both positions are adjusted by ref before the pickup test, so the segment
				// checked for stars and clocks is the adjusted one.
				Challenge.AdjustGliderPositionsForIntersections( ref newPosition, ref previousGliderPositions[ g ], gliderTransforms[ g ].Up );

				int starsCount;
				float clockTime;
				cc.CheckStarsAndClocksPassed( previousGliderPositions[ g ], newPosition, ref multipliers[ g ], ref starsCollectedCounts[ g ], out starsCount, out clockTime );

				if( starsCount > 0 ) {
					AddScoreToBank( g, starsCount );
				}

				// The physics state is recorded only for a glider that picked up a star or clock
				// on this update.
				if( starsCount > 0 || clockTime > 0 ) {
					UpdateLatestPhysicState( gameTime, g, gliderTransforms[ g ], gliderVelocities[ g ] );
				}

				// Clock time is summed over both gliders and added to both banks. If player 0 gets
				// 5 s and player 1 gets 3 s, each bank receives 8 s.
				clockTimeToAdd += clockTime;
			}

			if( clockTimeToAdd > 0 ) {
				AddTimeToBank( 0, clockTimeToAdd );
				AddTimeToBank( 1, clockTimeToAdd );
			}

			base.InProgress(gameTime, gliderVelocities, gliderTransforms, previousGliderPositions, gliderBodies, actionsPressed);
		}

		public override void UpdateHUDInfo( HUD.HUDUpdateInfo[] updateInfos, BaseCamera[] cameras )
		{
			// The base update runs first. Compass slots 0 (star) and 1 (clock) are then cleared,
			// so a slot shows only if a visible target is found below.
			base.UpdateHUDInfo( updateInfos, cameras );
			for( int i = 0; i < 2; i++ ) {
				for( int j = 0; j < 2; j++ ) {
					updateInfos[ i ].targetAvailable[ j ] = false;
				}

				// Until the collector has valid stars, each HUD shows zero stars, a multiplier of
				// 1 and a zero score.
				if( cc.ValidStars == false ) {
					updateInfos[ i ].challengeStarsCollected = 0;
					updateInfos[ i ].challengeStarsMultiplier = 1.0f;
					updateInfos[ i ].challengeScore = 0;
				} else {
					updateInfos[ i ].challengeStarsCollected = starsCollectedCounts[ i ];
					updateInfos[ i ].challengeStarsMultiplier = multipliers[ i ];

					updateInfos[ i ].challengeScore = challengeScores[ i ];
					updateInfos[ i ].trueChallengeScore = challengeScores[ i ] + challengeScoreBanks[ i ];
					// The bonus is the remaining seconds times 100, truncated: 12.57 s gives 1257.
					updateInfos[ i ].bonusScore = (long)( GetTimeRemaining( i ) * 100 );

					Star star = cc.NearestVisibleStar( cameras[ i ].Position );
					if( star != null ) {
						Challenge.UpdateNearestCompassTarget( updateInfos[ i ], star.Position, 0, cameras[ i ] );
					}

					Clock clock = cc.NearestVisibleClock( cameras[ i ].Position );
					if( clock != null ) {
						Challenge.UpdateNearestCompassTarget( updateInfos[ i ], clock.Position, 1, cameras[ i ] );
					}
				}
			}
		}

		protected override void ShowFlyingHUD( bool show )
		{
			challengeData[ 0 ].Visible = show;
			challengeData[ 1 ].Visible = show;
			base.ShowFlyingHUD( show );
		}

		public override float GetMaxDuration()
		{
			// The longest possible match is the starting limit plus the most time the clocks can
			// add.
			return originalTimeLimit + cc.GetMaxTimeAdded();
		}
	}
}
