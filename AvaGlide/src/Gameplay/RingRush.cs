/*
 * Runs a single-player timed ring course. A RingRushCommon holds the rings, checkpoint progress,
 * animation and rendering, and this class feeds it the glider's movement each update. The
 * challenge completes once the current checkpoint index leaves the range of checkpointRingIndices,
 * and on that update the base in-progress logic is skipped. The challenge scene object is taken
 * from the common helper after its render content loads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Jitter.Dynamics;

using HUD = AvaGlide.HUD;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
	class RingRush :TimedChallenge
	{
		RingRushCommon rrc;

		protected HUD.HUDChallengeRingRush ringRushHUD;

		public RingRush( ChallengeManager challengeManager, string name, string worldName, float timeLimit )
			: base( challengeManager, name, worldName, timeLimit )
		{
			eventBits = ChallengeTypesPlayedFlags.RingRush;
			rrc = new RingRushCommon();
		}

		public override void LoadRenderContent( ContentManager content )
		{
			rrc.LoadRenderContent( content );
			challengeSceneObject = rrc.challengeSceneObject;
		}

		public override void LoadContent( ContentManager content )
		{
			rrc.LoadContent( content );
			base.LoadContent( content );
		}

		public override void LoadHUDContent()
		{
			ringRushHUD = new HUD.HUDChallengeRingRush();
			HUD.HUDManager.Instance.AddElement( ringRushHUD );

			base.LoadHUDContent();

			hudScoreAdded.SetStartPosition( ringRushHUD.Rect.Left - ringRushHUD.Rect.Width, ringRushHUD.Rect.Top );
		}

		public override void SubmitToRender()
		{
			rrc.SubmitToRender();
			base.SubmitToRender();
		}

		public override void Unload()
		{
			rrc.Unload();
			HUD.HUDManager.Instance.RemoveElement( ringRushHUD );
			ringRushHUD = null;
			base.Unload();
		}

		public override void Reset( bool quickReset )
		{
			rrc.Reset();
			base.Reset( quickReset );
		}

		protected override void InProgress(GameTime gameTime, Vector3 gliderVelocity, Matrix gliderTransform, Vector3 previousGliderPosition, RigidBody gliderBody, bool actionPressed)
		{
			// Once the checkpoint index is outside 0 to Length-1, the state becomes Completed and
			// the base update does not run this frame.
			if( rrc.currentCheckpoint < 0 || rrc.currentCheckpoint >= rrc.checkpointRingIndices.Length ) {
				CurrentState = ChallengeState.Completed;
				return;
			}

			int indexStart = 0;
			// Ring testing starts just after the previous checkpoint's ring, and animation starts
			// one ring earlier. If the previous checkpoint is ring 4, rings from 5 are tested and
			// rings from 4 are animated.
			if( rrc.previousCheckpoint >= 0 ) {
				indexStart = rrc.checkpointRingIndices[ rrc.previousCheckpoint ] + 1;
			}

			rrc.RotateAndScaleRings( gameTime, indexStart > 0 ? indexStart - 1 : indexStart, gliderTransform );

			Vector3 newPosition = gliderTransform.Translation;
			Challenge.AdjustGliderPositionsForIntersections( ref newPosition, ref previousGliderPosition, gliderTransform.Up );

			rrc.CheckRingsPassed( this, gameTime, indexStart, previousGliderPosition, newPosition, true );

			rrc.RotateAndScaleRingHighlight( gameTime );
			base.InProgress(gameTime, gliderVelocity, gliderTransform, previousGliderPosition, gliderBody, actionPressed);
		}

		protected override void ShowFlyingHUD( bool show )
		{
			ringRushHUD.Visible = show;
			base.ShowFlyingHUD( show );
		}

		public override void UpdateHUDInfo(HUD.HUDUpdateInfo info, BaseCamera camera, Matrix projection, float screenWidth, float screenHeight)
		{
			base.UpdateHUDInfo( info, camera, projection, screenWidth, screenHeight );
			for( int i = 0; i < 2; i++ ) {
				updateInfo.targetAvailable[ i ] = false;
			}

			// Without loaded rings, the HUD shows zero totals and score, and no compass target is
			// set.
			if( rrc.rings == null ) {
				info.challengeRingsTotal = 0;
				info.challengeRingsCleared = 0;
				info.challengeScore = 0;
				return;
			}

			info.challengeRingsTotal = rrc.checkpointRingIndices.Length;
			// The current checkpoint index is shown as the number of checkpoints cleared.
			info.challengeRingsCleared = rrc.currentCheckpoint;
			info.challengeScore = challengeScore;
			info.trueChallengeScore = challengeScore + ChallengeScoreBank;
			// The bonus is 250 points per remaining second, truncated: 10.2 s gives 2550.
			info.bonusScore = (long)( TimeRemaining * 250 );

			// The compass points at the current checkpoint only while that index is within the
			// checkpoint list.
			if( rrc.currentCheckpoint < 0 || rrc.currentCheckpoint >= rrc.checkpointRingIndices.Length ) {
				return;
			}

			Challenge.UpdateNearestCompassTarget( info, rrc.CurrentCheckpointPosition, 0, camera );
		}

		public override float GetMaxDuration()
		{
			// The longest possible run is the starting limit plus the most time the rings can add.
			return originalTimeLimit + rrc.GetMaxTimeAdded();
		}
	}
}
