using System;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Xunit;

using AvaGlide.Gameplay;
using AvaGlide.HUD;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Ring Rush rules (RingRushCommon, Ring, TimedChallenge): checkpoints, near misses, bonus
    /// rings, the time bank and the finish, flown through in a solo Nov Ring Rush run.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class RingRushRuleTests
    {
        readonly GameDriver game;
        readonly RuleRun run;
        readonly RingRushCommon rrc;

        public RingRushRuleTests(GameDriver game)
        {
            this.game = game;
            run = RuleRun.Solo(game, "Red Rock Ravine", "Nov Ring Rush");
            rrc = GameDriver.Field<RingRushCommon>(run.Challenge, "rrc");
        }

        Ring Checkpoint(int checkpoint)
        {
            return rrc.rings[rrc.checkpointRingIndices[checkpoint]];
        }

        long Score { get { return GameDriver.Field<long>(run.Challenge, "challengeScore") + GameDriver.Field<long>(run.Challenge, "challengeScoreBank"); } }
        float TimeLimit { get { return GameDriver.Field<float>(run.Challenge, "timeLimit"); } }
        float TimeBank { get { return GameDriver.Field<float>(run.Challenge, "timeAddedBank"); } }

        /// <summary>
        /// Flies the glider through a ring, offset sideways in its plane, until the course moves on
        /// or it is well past.
        /// </summary>
        void FlyThrough(Ring ring, float sideways)
        {
            Vector3 heading = ring.Plane.Normal;
            Vector3 side = Vector3.Normalize(Vector3.Cross(heading, Vector3.Up));
            int checkpoint = rrc.currentCheckpoint;
            RuleRun.Aim(run.Glider, ring.Position + side * sideways, heading, 20, 60);
            RuleRun.PlayUntil(game, () => rrc.currentCheckpoint != checkpoint || ring.Scale < 1, 25);
        }

        [Fact]
        public void CheckpointPassScoresAndBanksTenSecondsThatDrainIntoTheClock()
        {
            FlyThrough(Checkpoint(0), 0);

            Assert.Equal(1, rrc.currentCheckpoint);
            Assert.Equal(500, Score);
            Assert.Equal(25f, TimeLimit + TimeBank, 3);

            // The bank drains at 20 s a second: half a second moves all ten.
            RuleRun.Play(game, GameDriver.Seconds(0.5) + 1);
            Assert.Equal(0f, TimeBank);
            Assert.Equal(25f, TimeLimit, 3);
            Assert.Equal(ChallengeState.InProgress, run.Challenge.CurrentState);
        }

        /// <summary>
        /// The compass arrow points at the next checkpoint also when it lies behind the glider:
        /// behind and to the right is between a quarter and a half turn right of straight up.
        /// </summary>
        [Fact]
        public void CompassPointsToACheckpointBehindTheGlider()
        {
            Ring ring = Checkpoint(0);
            Vector3 heading = ring.Plane.Normal;
            Vector3 right = Vector3.Normalize(Vector3.Cross(heading, Vector3.Up));
            RuleRun.Aim(run.Glider, ring.Position + heading * 200 - right * 100, heading, 0, 30);
            RuleRun.Play(game, GameDriver.Seconds(2));

            HUDUpdateInfo info = GameDriver.Field<HUDUpdateInfo>(run.Screen, "hudUpdateInfo");
            Assert.True(info.targetAvailable[0]);
            Assert.InRange(info.nearestTargetAngle[0], MathHelper.PiOver2, MathHelper.Pi);
        }

        [Fact]
        public void NearMissMovesTheCourseOnWithoutPointsOrTime()
        {
            Ring ring = Checkpoint(0);
            float passRadius = ring.Radius * (float)Math.Sqrt(1.2);
            float nearMissRadius = passRadius * GameDriver.Field<float>(ring, "nearMissScale");
            Assert.True(nearMissRadius > passRadius + 4);

            FlyThrough(ring, (passRadius + nearMissRadius) / 2);

            Assert.Equal(1, rrc.currentCheckpoint);
            Assert.False(ring.Visible);
            Assert.Equal(0, Score);
            Assert.Equal(15f, TimeLimit + TimeBank);
        }

        [Fact]
        public void BonusRingScoresWithoutTimeOnceItsStretchIsOpen()
        {
            Ring bonus = rrc.rings[rrc.checkpointRingIndices[0] + 1];
            Assert.False(bonus.CheckpointRing);

            // Before its checkpoint is passed the bonus ring is not in play.
            FlyThrough(bonus, 0);
            Assert.Equal(0, Score);
            Assert.Equal(1f, bonus.Scale);

            FlyThrough(Checkpoint(0), 0);
            FlyThrough(bonus, 0);

            Assert.True(bonus.Scale < 1);
            Assert.Equal(1000, Score);
            Assert.Equal(25f, TimeLimit + TimeBank, 3);
        }

        [Fact]
        public void FinalCheckpointAddsNoTimeAndCompletesWithTheTimeBonus()
        {
            // The course as it stands once every checkpoint but the last is passed.
            int last = rrc.checkpointRingIndices.Length - 1;
            rrc.previousCheckpoint = last - 1;
            rrc.currentCheckpoint = last;
            Assert.Equal(1f, GameDriver.Field<float>(Checkpoint(last), "nearMissScale"));

            FlyThrough(Checkpoint(last), 0);
            RuleRun.PlayUntil(game, () => run.Challenge.CurrentState != ChallengeState.InProgress, 5);

            Assert.Equal(ChallengeState.Completed, run.Challenge.CurrentState);
            Assert.Equal(15f, TimeLimit);
            HUDUpdateInfo info = GameDriver.Field<HUDUpdateInfo>(run.Challenge, "updateInfo");
            float timeLeft = TimeLimit - GameDriver.Field<float>(run.Challenge, "elapsedTime");
            Assert.Equal(500, info.challengeScore);
            Assert.Equal((long)(timeLeft * 250), info.bonusScore);
            Assert.True(info.bonusScore > 0);
        }
    }
}
