/*
 * Free flight is a challenge with no setup phase: PreGame moves straight to InProgress. The HUD
 * override clears the pre-game pause, targetAvailable entries 0 and 1 and post-game scores, then
 * calls the base method to fill in the rest.
 */
using Microsoft.Xna.Framework;
using Jitter.Dynamics;
using AvaGlide.HUD;

namespace AvaGlide.Gameplay
{
    class FreeFlight : BaseChallenge
    {
        public FreeFlight(ChallengeManager challengeManager, string name, string worldName)
            : base(challengeManager, name, worldName)
        {
        }

        protected override void PreGame(GameTime gameTime, Matrix gliderTransform, RigidBody gliderBody)
        {
            CurrentState = ChallengeState.InProgress;
        }

        public override void UpdateHUDInfo(HUDUpdateInfo updateInfo, Fentato.Engine.BaseCamera camera, Matrix projection, float screenWidth, float screenHeight)
        {
            updateInfo.preGamePauseTime = -1;
            for (int i = 0; i < 2; i++)
                updateInfo.targetAvailable[i] = false;
            updateInfo.showPostGameScores = false;
            // Called after the overrides above are written.
            base.UpdateHUDInfo(updateInfo, camera, projection, screenWidth, screenHeight);
        }
    }
}
