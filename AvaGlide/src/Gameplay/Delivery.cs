/*
 * Runs a timed delivery challenge in which the glider carries crates to platforms and flies
 * through clocks for extra time. It owns three helpers, the platform set (dc), the clock set and
 * the crate manager, and forwards each lifecycle call (content loading, rendering, reset, unload)
 * to all three, mostly before the base class. During play, crate deliveries feed the score bank
 * and passed clocks feed the time bank. The run ends when time runs out or the delivered count
 * reaches the platform count. The HUD update reports progress, a time bonus and compass targets
 * for the nearest platform and the nearest visible clock.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Jitter.DataStructures;
using Jitter.Collision;
using Jitter.Dynamics;
using Jitter.Collision.Shapes;
using Jitter.LinearMath;
using AvaGlide.HUD;
using Fentato.Engine;
using Microsoft.Xna.Framework.GamerServices;

namespace AvaGlide.Gameplay
{
    class Delivery : TimedChallenge
    {
        DeliveryCommon dc;
        ClockCollection clocks;
        CrateManager cm;

        HUDChallengeDelivery challengeData;

        public Delivery( ChallengeManager challengeManager, string name, string worldName, float timeLimit )
            : base(challengeManager, name, worldName, timeLimit)
        {
            eventBits = ChallengeTypesPlayedFlags.Delivery;

            dc = new DeliveryCommon();
            clocks = new ClockCollection();
            cm = new CrateManager();
        }

        public override void LoadRenderContent(ContentManager content)
        {
            dc.LoadRenderContent(content);
            clocks.LoadRenderContent(content);
            cm.LoadRenderContent(content);
        }

        public override void SubmitToRender()
        {
            dc.SubmitToRender();
            clocks.SubmitToRender();
            cm.SubmitToRender();
            base.SubmitToRender();
        }

        public override void LoadContent(ContentManager content)
        {
            dc.LoadContent();
            clocks.LoadContent(content);
            cm.LoadContent();

            base.LoadContent(content);
        }

        public override void LoadHUDContent()
        {
            challengeData = new HUDChallengeDelivery();
            HUDManager.Instance.AddElement(challengeData);

// base stuff last - otherwise 'score' text Rectangle is at an awkward place
            
            base.LoadHUDContent();

            // Places the added-score text one panel width to the left of the delivery panel, level
            // with its top. For example, a panel at Left 900 with Width 200 puts it at x 700. The
            // panel must already exist, so this follows AddElement.
            hudScoreAdded.SetStartPosition(challengeData.Rect.Left - challengeData.Rect.Width, challengeData.Rect.Top);
        }

        public override void LoadCollisionContent(ContentManager content, RigidBody gliderBody)
        {
            dc.LoadCollisionContent();
            cm.LoadCollisionContent(gliderBody);
        }

        public override void Reset(bool quickReset)
        {
            dc.Reset();
            clocks.Reset();
            cm.Reset();
            base.Reset(quickReset);
        }

        public override void Unload()
        {
            dc.Unload();
            clocks.Unload();
            cm.Unload();

                    // After this the panel is null, so ShowFlyingHUD needs LoadHUDContent to run
                    // again first.
                    HUDManager.Instance.RemoveElement(challengeData);
                    challengeData = null;

            base.Unload();
        }

        protected override void PreGame(GameTime gameTime, Matrix gliderTransform, RigidBody gliderBody)
        {
            // Makes sure a crate is attached to the glider body before play starts, then updates
            // crates against the glider transform.
            cm.EnsureCrateAttached(gameTime, gliderTransform, gliderBody);
            cm.UpdateCrates(gameTime, gliderTransform);
            base.PreGame(gameTime, gliderTransform, gliderBody);
        }

        protected override void InProgress(GameTime gameTime, Vector3 gliderVelocity, Matrix gliderTransform, Vector3 previousGliderPosition, RigidBody gliderBody, bool actionPressed)
        {
            // Platforms and clocks animate first, then crates move with the glider before delivery
            // is tested, so delivery is checked against this frame's crate positions.
            dc.UpdatePlatformLowerOutOfSight(gameTime);
            clocks.UpdateScalesAndRotations(gameTime, gliderTransform);

            int scoreHit = 0;
            cm.UpdateCrates(gameTime, gliderTransform);
            // UpdateCrateDelivery returns true when it reports a delivery, and scoreHit then holds
            // the points passed to AddScoreToBank.
            if (cm.UpdateCrateDelivery(gameTime, dc, out scoreHit) == true)
            {
                AddScoreToBank(scoreHit);
            }

            Vector3 gliderPosition = gliderTransform.Translation;
            // Both positions go by ref and may be moved here, so the clock test and
            // base.InProgress below both see the adjusted previous position.
            AdjustGliderPositionsForIntersections(ref gliderPosition, ref previousGliderPosition, gliderTransform.Up);

            float addedTime = 0.0f;
            // The clock test covers the segment from the previous to the current position, and
            // only a positive addedTime is banked.
            clocks.CheckClocksPassed(previousGliderPosition, gliderPosition, out addedTime);
            if (addedTime > 0)
            {
                AddTimeToBank(addedTime);
            }

            // The run ends when time is up or every platform has a delivered crate, and one
            // delivery is enough to complete. With 3 platforms and 2 delivered when the timer
            // reaches 0, the state becomes Completed. With none delivered, elapsedTime is set to
            // the full limit and the run fails.
            if (TimeRemaining <= 0.0f || cm.CratesDeliveredCount >= dc.PlatformCount)
            {
                if (cm.CratesDeliveredCount >= 1)
                    CurrentState = ChallengeState.Completed;
                else
                {
                    elapsedTime = timeLimit;
                    CurrentState = ChallengeState.Failed;
                }
            }

            base.InProgress(gameTime, gliderVelocity, gliderTransform, previousGliderPosition, gliderBody, actionPressed);

            // Pickup and release run after the delivery test and use actionPressed, so a crate
            // released this frame is first tested for delivery on the next frame.
            cm.AttachAndReleaseCrates(gameTime, gliderVelocity, gliderTransform, gliderBody, actionPressed);
        }

        protected override void Failed(GameTime gameTime, bool actionPressed, Matrix gliderTransform)
        {
            dc.UpdatePlatformLowerOutOfSight(gameTime);
            cm.UpdateCrates(gameTime, gliderTransform);
            base.Failed(gameTime, actionPressed, gliderTransform);
        }

        protected override void Completed(PlayerIndex? controllingPlayer, GameTime gameTime, bool actionPressed, Matrix gliderTransform)
        {
            dc.UpdatePlatformLowerOutOfSight(gameTime);
            cm.UpdateCrates(gameTime, gliderTransform);
            base.Completed(controllingPlayer, gameTime, actionPressed, gliderTransform);
        }

        public override void UpdateHUDInfo(HUDUpdateInfo updateInfo, BaseCamera camera, Matrix projection, float screenWidth, float screenHeight)
        {
            base.UpdateHUDInfo(updateInfo, camera, projection, screenWidth, screenHeight);

            // Progress is delivered crates out of the platform count. bonusScore gives 100 points
            // per remaining second, truncated by the cast, so 12.345 s gives 1234.
            updateInfo.challengeTargetsCleared = cm.CratesDeliveredCount;
            updateInfo.challengeTargetsTotal = dc.PlatformCount;
            updateInfo.challengeScore = challengeScore;
            updateInfo.trueChallengeScore = challengeScore + ChallengeScoreBank;
            updateInfo.bonusScore = (Int64)(TimeRemaining * 100);

            // Slot 0 is the platform target and slot 1 the clock target. Both are cleared each
            // frame, so with no platforms both stay cleared even if a clock is visible.
            for (int i = 0; i < 2; ++i)
            {
                updateInfo.targetAvailable[i] = false;
            }

            if( dc.PlatformCount == 0 )
                return;

            Vector3 nearestPlatformPosition;
            bool platformFound = dc.GetNearestPlatformPosition(camera.Position, out nearestPlatformPosition);
            if (platformFound)
            {
                Challenge.UpdateNearestCompassTarget(updateInfo, nearestPlatformPosition, 0, camera);
            }

            Clock c = clocks.NearestVisibleClock(camera.Position);
            if (c != null)
            {
                Challenge.UpdateNearestCompassTarget(updateInfo, c.Position, 1, camera);
            }
        }

        public override GetFocusPositionCallback GetFocusPositionDelegate()
        {
            return cm.GetFocusPositionDelegate();
        }

        protected override void ShowFlyingHUD( bool show )
        {
            challengeData.Visible = show;
            base.ShowFlyingHUD(show);
        }

        public override bool OnGliderCrashed(out Matrix? reInitTransform, out Vector3? reinitVelocity)
        {
            // Any carried crate is detached before the base class handles the crash and fills the
            // re-init transform and velocity.
            cm.DetachCurrentCrate();
            return base.OnGliderCrashed(out reInitTransform, out reinitVelocity);
        }
    }
}
