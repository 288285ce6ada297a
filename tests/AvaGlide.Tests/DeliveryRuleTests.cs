/*
 * Checks the Delivery challenge in a solo Red Rock Ravine run. It covers the crate's constraint to
 * the glider, its release with pad A, the cooldown before the next crate, scoring by landing
 * distance from a platform's centre, and a clock's 30 seconds. The constructor opens the run and
 * pulls the CrateManager and the platform list out of private fields. The tests then either fly
 * the glider with RuleRun, or place a crate's physics body directly and call
 * Platform.CheckCrateDelivery.
 */
using System;
using System.Collections.Generic;

using Fentato.Engine;
using Jitter.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Delivery rules (CrateManager, Crate, Platform, DeliveryCommon, ClockCollection): the crate
    /// hung from the glider and let go, deliveries scored by their distance from the platform's
    /// centre, and clocks adding 30 seconds, in a solo Delivery run.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class DeliveryRuleTests
    {
        readonly GameDriver game;
        readonly RuleRun run;
        readonly CrateManager cm;
        readonly List<Platform> platforms;

        public DeliveryRuleTests(GameDriver game)
        {
            this.game = game;
            run = RuleRun.Solo(game, "Red Rock Ravine", "Delivery");
            cm = GameDriver.Field<CrateManager>(run.Challenge, "cm");
            platforms = GameDriver.Field<List<Platform>>(GameDriver.Field<DeliveryCommon>(run.Challenge, "dc"), "platforms");
        }

        Crate Attached
        {
            get
            {
                // A negative currentCrateIndex means no crate hangs from the glider; the property
                // then returns null.
                int index = GameDriver.Field<int>(cm, "currentCrateIndex");
                return index < 0 ? null : GameDriver.Field<List<Crate>>(cm, "crates")[index];
            }
        }

        static RigidBody Body(Crate crate)
        {
            return GameDriver.Field<RigidBody>(crate, "body");
        }

        long Score { get { return GameDriver.Field<long>(run.Challenge, "challengeScore") + GameDriver.Field<long>(run.Challenge, "challengeScoreBank"); } }

        [Fact]
        public void CrateHangsUnderTheGliderUntilReleasedThenTheNextWaitsOutTheCooldown()
        {
            Glider glider = run.Glider;
            Crate crate = Attached;
            Assert.NotNull(crate);
            // The first crate starts joined to the glider by a physics constraint between the two
            // Jitter bodies.
            Assert.True(CollisionManager.Instance.AreBodiesConstrained(glider.Body, Body(crate)));

            RuleRun.Play(game, 10);
            Assert.True(crate.AttachedToGlider);
            Assert.InRange(Vector3.Distance(crate.GetPosition(), glider.Position), 1, 5);

            // PressButton holds A for one frame and lets go for one, so the release has already
            // happened when the asserts below run.
            game.PressButton(Buttons.A);
            Assert.False(crate.AttachedToGlider);
            Assert.False(CollisionManager.Instance.AreBodiesConstrained(glider.Body, Body(crate)));
            Assert.Null(Attached);
            RuleRun.Play(game, GameDriver.Seconds(0.5));
            Assert.True(glider.Position.Y - crate.GetPosition().Y > 10, "The released crate falls away");

            // No new crate until 1.5 s after the release.
            RuleRun.Play(game, GameDriver.Seconds(0.8));
            // With the 0.5 s above, about 1.3 s have passed since the release, short of the 1.5 s
            // cooldown. The next 0.3 s takes it to about 1.6 s, past it.
            Assert.Null(Attached);
            RuleRun.Play(game, GameDriver.Seconds(0.3));
            Assert.NotNull(Attached);
            // The new crate must be a different object from the released one.
            Assert.NotSame(crate, Attached);
            Assert.True(CollisionManager.Instance.AreBodiesConstrained(glider.Body, Body(Attached)));
        }

        [Fact]
        public void CrateDroppedOnAPlatformsCentreIsDeliveredForTheTopScore()
        {
            Platform platform = platforms[0];
            // The platform's top is taken as 0.2 times the transform's M22 above its position. The
            // glider is aimed 30 units above that top.
            float top = platform.Position.Y + 0.2f * platform.Transform.M22;
            RuleRun.Aim(run.Glider, platform.Position + new Vector3(0, top - platform.Position.Y + 30, 0), Vector3.Backward, 36, 60);
            RuleRun.Play(game, 3);
            game.PressButton(Buttons.A);

            // Waits at most five seconds of frames for the CrateManager to count its first
            // delivery.
            Assert.True(RuleRun.PlayUntil(game, () => cm.CratesDeliveredCount == 1, GameDriver.Seconds(5)));
            Assert.True(platform.ReceivedCrate);
            Assert.InRange(Score, Platform.FIRST_AREA_MIN_SCORE, Platform.FIRST_AREA_MAX_SCORE);

            // The platform takes that crate out of sight with it.
            RuleRun.Play(game, GameDriver.Seconds(1));
            Assert.True(platform.LowerOutOfSightOffset < -50);
        }

        [Fact]
        public void DeliveryScoresFallBandByBandAwayFromTheCentre()
        {
            // Each case places a crate at a fraction of a platform's radius from its centre and
            // expects a matching score band. For example, 0.24 of the radius must score 1500 to
            // 2000, and 0.8 of it 50 to 500.
            float[] portions = { 0.08f, 0.24f, 0.45f, 0.8f };
            int[][] bands = { new[] { 3000, 4000 }, new[] { 1500, 2000 }, new[] { 750, 1000 }, new[] { 50, 500 } };
            List<Crate> crates = GameDriver.Field<List<Crate>>(cm, "crates");
            for (int i = 0; i < portions.Length; i++)
            {
                Platform platform = platforms[i];
                // Crates from index 1 on are used, one per platform, so every check starts with an
                // undelivered crate on a platform that has received nothing.
                Crate crate = crates[i + 1];
                float radius = platform.Transform.M11;
                // Transform.M11 is used as the radius. The crate is set at that fraction along X,
                // 0.4 above the platform's top height (0.2 × M22).
                Vector3 onTop = platform.Position + new Vector3(radius * portions[i], 0.2f * platform.Transform.M22 + 0.4f, 0);
                // The crate's body is moved directly in physics space: the world position is
                // scaled by COLLISION_SCALE and converted to a Jitter vector.
                Body(crate).Position = Conversion.ToJitterVector(onTop * AvaGlide.COLLISION_SCALE);

                int score = platform.CheckCrateDelivery(RuleRun.Time(100), crate);

                Assert.InRange(score, bands[i][0], bands[i][1]);
                Assert.True(crate.Delivered);
                // A crate already delivered scores 0 on a second check, so each delivery counts
                // once.
                Assert.Equal(0, platform.CheckCrateDelivery(RuleRun.Time(100), crate));
            }
        }

        [Fact]
        public void ClockAddsThirtySeconds()
        {
            Clock clock = GameDriver.Field<List<Clock>>(GameDriver.Field<ClockCollection>(run.Challenge, "clocks"), "clocks")[0];
            float limit = GameDriver.Field<float>(run.Challenge, "timeLimit");

            RuleRun.Aim(run.Glider, clock.Position, Vector3.Backward, 20, 60);
            Assert.True(RuleRun.PlayUntil(game, () => clock.Scale < 1, 20));

            // Right after pickup, the 30 seconds may be counted in timeAddedBank, in timeLimit, or
            // split between them. Their sum minus the old limit is 30 in every case.
            Assert.Equal(30f, GameDriver.Field<float>(run.Challenge, "timeAddedBank") + GameDriver.Field<float>(run.Challenge, "timeLimit") - limit, 3);
            // After 1.6 s, all 30 seconds must have reached timeLimit.
            RuleRun.Play(game, GameDriver.Seconds(1.6));
            Assert.Equal(limit + 30, GameDriver.Field<float>(run.Challenge, "timeLimit"), 3);
        }
    }
}
