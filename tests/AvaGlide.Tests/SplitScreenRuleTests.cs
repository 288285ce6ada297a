using System;
using System.Collections.Generic;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

using AvaGlide.Gameplay;
using AvaGlide.HUD;

namespace AvaGlide.Tests
{
    /// <summary>
    /// What split-screen runs share: the players' gliders, the challenge's per-player states and
    /// the post-game summary.
    /// </summary>
    static class SplitRuns
    {
        public static ChallengeState PlayerState(RuleRun run, int player)
        {
            return GameDriver.Field<ChallengeState[]>(run.Challenge, "playerStates")[player];
        }

        /// <summary>
        /// Runs a player's clock out, as 45 s (or 240 s) of flying would.
        /// </summary>
        public static void TimeOut(RuleRun run, int player)
        {
            GameDriver.Field<float[]>(run.Challenge, "timeLimits")[player] = GameDriver.Field<float>(run.Challenge, "elapsedTime");
        }

        /// <summary>
        /// Whether a cue of that name is playing, fire-and-forget ones included (the audio
        /// engine's own list).
        /// </summary>
        public static bool CuePlaying(string name)
        {
            Microsoft.Xna.Framework.Audio.AudioEngine engine = GameDriver.Field<Microsoft.Xna.Framework.Audio.AudioEngine>(SoundManager.Instance, "audioEngine");
            List<Microsoft.Xna.Framework.Audio.Cue> active = GameDriver.Field<List<Microsoft.Xna.Framework.Audio.Cue>>(engine, "ActiveCues");
            return active.Exists(cue => cue.Name == name && cue.IsPlaying);
        }

        public static string Summary(RuleRun run)
        {
            HUDPostGame postGame = GameDriver.Field<HUDPostGame>(run.Challenge, "hudPostGame");
            return GameDriver.Field<HUDTitleText>(postGame, "summaryMessage").Text;
        }

        /// <summary>
        /// Flies a player's glider straight through a ring, offset along the ring's normal, until
        /// well past it.
        /// </summary>
        public static void FlyThrough(GameDriver game, RuleRun run, int player, Ring ring, Vector3 offset, Vector3 heading)
        {
            RuleRun.Aim(run.Gliders[player], ring.Position + offset, heading, 20, 60);
            RuleRun.Play(game, 20);
        }
    }

    /// <summary>
    /// Versus Ring Rush (RingRushSplitCompetitiveB): each player's own course, score and clock;
    /// who wins when one runs out of time.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class VersusRingRushRuleTests
    {
        readonly GameDriver game;
        readonly RuleRun run;
        readonly RingRushCommon[] rrc;

        public VersusRingRushRuleTests(GameDriver game)
        {
            this.game = game;
            run = RuleRun.SplitScreen(game, "Red Rock Ravine", "Nov Ring Rush", false);
            rrc = GameDriver.Field<RingRushCommon[]>(run.Challenge, "rrc");
        }

        long Score(int player)
        {
            return GameDriver.Field<long[]>(run.Challenge, "challengeScores")[player] + GameDriver.Field<long[]>(run.Challenge, "challengeScoreBanks")[player];
        }

        [Fact]
        public void CheckpointTimeIsBankedForThatPlayerOnlyAndARestartClearsIt()
        {
            float[] limits = GameDriver.Field<float[]>(run.Challenge, "timeLimits");
            float[] banks = GameDriver.Field<float[]>(run.Challenge, "timeAddedBanks");
            Ring first = rrc[0].rings[rrc[0].checkpointRingIndices[0]];
            RuleRun.Aim(run.Gliders[0], first.Position, first.Plane.Normal, 20, 60);
            Assert.True(RuleRun.PlayUntil(game, () => rrc[0].currentCheckpoint == 1, 20));

            Assert.Equal(55f, limits[0] + banks[0], 3);
            Assert.Equal(45f, limits[1] + banks[1], 3);
            Assert.True(banks[0] > 5, "Still draining");

            RuleRun.SplitScreen(game, "Red Rock Ravine", "Nov Ring Rush", false);
            RuleRun.Play(game, GameDriver.Seconds(1));
            Assert.Equal(new[] { 45f, 45f }, limits);
            Assert.Equal(new[] { 0f, 0f }, banks);
        }

        [Fact]
        public void LeaderWinsAtOnceWhenTheOtherPlayerTimesOut()
        {
            Ring first = rrc[1].rings[rrc[1].checkpointRingIndices[0]];
            SplitRuns.FlyThrough(game, run, 1, first, Vector3.Zero, first.Plane.Normal);
            Assert.Equal(1, rrc[1].currentCheckpoint);
            Assert.Equal(0, rrc[0].currentCheckpoint);
            Assert.Equal(0, Score(0));
            Assert.Equal(500, Score(1));

            SplitRuns.TimeOut(run, 0);
            RuleRun.Play(game, 2);

            Assert.Equal(ChallengeState.Failed, SplitRuns.PlayerState(run, 0));
            Assert.Equal(ChallengeState.Completed, SplitRuns.PlayerState(run, 1));
            Assert.Equal(ChallengeState.Completed, run.Challenge.CurrentState);
            HUDUpdateInfo results = GameDriver.Field<HUDUpdateInfo[]>(run.Challenge, "updateInfos")[0];
            Assert.Equal(new long[] { 0, 500 }, new[] { results.multiPlayerScores[0], results.multiPlayerScores[1] });
            Assert.Equal(0, results.multiPlayerBonusScores[0]);
            Assert.True(results.multiPlayerBonusScores[1] > 0, "The winner's time left pays a bonus");
            Assert.Equal("Congratulations " + GamerManager.Instance.NameFromPlayer(1) + ", you are the winner!", SplitRuns.Summary(run));
        }

        [Fact]
        public void WhileScoresAreLevelTheOtherPlayerFliesOn()
        {
            SplitRuns.TimeOut(run, 0);
            RuleRun.Play(game, 2);

            Assert.Equal(ChallengeState.Failed, SplitRuns.PlayerState(run, 0));
            Assert.Equal(ChallengeState.InProgress, SplitRuns.PlayerState(run, 1));
            Assert.Equal(ChallengeState.InProgress, run.Challenge.CurrentState);

            SplitRuns.TimeOut(run, 1);
            RuleRun.Play(game, 2);

            Assert.Equal(ChallengeState.Failed, run.Challenge.CurrentState);
            Assert.Equal("No score", SplitRuns.Summary(run));
            // Below every medal, so no medal's cue.
            Assert.False(SplitRuns.CuePlaying("Bronze"));
        }
    }

    /// <summary>
    /// Versus Delivery (DeliverySplitCompetitiveB, BattlePlatform): king of the hill, decided at
    /// the time-out by who holds more platforms, in sudden death while level.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class VersusDeliveryRuleTests
    {
        readonly GameDriver game;
        readonly RuleRun run;

        public VersusDeliveryRuleTests(GameDriver game)
        {
            this.game = game;
            run = RuleRun.SplitScreen(game, "Red Rock Ravine", "Delivery", false);
        }

        [Fact]
        public void LevelAtTheTimeOutIsSuddenDeathUntilAPlatformIsHeld()
        {
            SplitRuns.TimeOut(run, 0);
            SplitRuns.TimeOut(run, 1);
            RuleRun.Play(game, GameDriver.Seconds(1));
            Assert.Equal(ChallengeState.InProgress, run.Challenge.CurrentState);
            Assert.Equal(ChallengeState.InProgress, SplitRuns.PlayerState(run, 0));

            // The first player drops a crate on a platform.
            DeliveryBattleCommon dbc = GameDriver.Field<DeliveryBattleCommon>(run.Challenge, "dbc");
            Platform platform = GameDriver.Field<List<Platform>>(dbc, "platforms")[0];
            float above = 0.2f * platform.Transform.M22 + 30;
            RuleRun.Aim(run.Gliders[0], platform.Position + new Vector3(0, above, 0), Vector3.Backward, 36, 60);
            RuleRun.Play(game, 3);
            game.PressButton(Buttons.A);
            Assert.True(RuleRun.PlayUntil(game, () => run.Challenge.CurrentState != ChallengeState.InProgress, GameDriver.Seconds(5)));

            Assert.Equal(1, dbc.GetDeliveryCountForPlayer(0));
            Assert.Equal(ChallengeState.Completed, SplitRuns.PlayerState(run, 0));
            Assert.Equal(ChallengeState.Failed, SplitRuns.PlayerState(run, 1));
            Assert.Equal(ChallengeState.Completed, run.Challenge.CurrentState);
        }

        /// <summary>
        /// Holding the right trigger zooms a player's view onto their falling crate; letting go
        /// zooms back out before that player's chase camera returns.
        /// </summary>
        [Fact]
        public void TriggerZoomsOntoTheCrateAndLettingGoZoomsBackOut()
        {
            RuleRun.Aim(run.Gliders[0], new Vector3(0, 900, 0), Vector3.Backward, 36, 60);
            RuleRun.Play(game, 3);
            game.PressButton(Buttons.A);
            BaseCamera chase = CameraManager.Instance.CurrentCameras[0];
            game.HoldTriggers(0, 1);
            RuleRun.Play(game, 5);
            Assert.IsType<ZoomCamera>(CameraManager.Instance.CurrentCameras[0]);

            game.HoldTriggers(0, 0);
            RuleRun.Play(game, 1);
            Assert.IsType<ZoomCamera>(CameraManager.Instance.CurrentCameras[0]);
            Assert.True(RuleRun.PlayUntil(game, () => CameraManager.Instance.CurrentCameras[0] == chase, GameDriver.Seconds(3)));
        }
    }

    /// <summary>
    /// Co-op Ring Rush (RingRushSplitCooperativeB): one shared score, paid for a checkpoint only
    /// when both players have cleared it; a ring flown past is not cleared.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class CoopRingRushRuleTests
    {
        readonly GameDriver game;
        readonly RuleRun run;
        readonly RingRushCommon rrc;

        public CoopRingRushRuleTests(GameDriver game)
        {
            this.game = game;
            run = RuleRun.SplitScreen(game, "Red Rock Ravine", "Co-op Ring Rush", true);
            rrc = GameDriver.Field<RingRushCommon>(run.Challenge, "rrc");
        }

        long SharedScore { get { return GameDriver.Field<long>(run.Challenge, "challengeScore") + GameDriver.Field<long>(run.Challenge, "challengeScoreBank"); } }
        int[] Cursors { get { return GameDriver.Field<int[]>(run.Challenge, "currentCheckpoints"); } }
        float TimeAdded { get { return GameDriver.Field<float>(run.Challenge, "timeLimit") + GameDriver.Field<float>(run.Challenge, "timeAddedBank") - 60; } }

        [Fact]
        public void CheckpointPaysTheSharedScoreOnceBothPlayersHavePassed()
        {
            Ring first = rrc.rings[rrc.checkpointRingIndices[0]];
            SplitRuns.FlyThrough(game, run, 0, first, Vector3.Zero, first.Plane.Normal);
            Assert.Equal(new[] { 1, 0 }, Cursors);
            Assert.Equal(0, SharedScore);
            Assert.Equal(5f, TimeAdded, 3);

            SplitRuns.FlyThrough(game, run, 1, first, Vector3.Zero, first.Plane.Normal);
            Assert.Equal(new[] { 1, 1 }, Cursors);
            // The thousand saved for the checkpoint drains at 100 a second until the second pass.
            Assert.InRange(SharedScore, 800, 1000);
            Assert.Equal(10f, TimeAdded, 3);
            // Once paid, the saving is spent and is not drained or shown again.
            RuleRun.Play(game, GameDriver.Seconds(1));
            Assert.Equal(0f, GameDriver.Field<float[]>(run.Challenge, "scoreSavings")[0]);
        }

        [Fact]
        public void RingFlownPastIsNotCleared()
        {
            Ring first = rrc.rings[rrc.checkpointRingIndices[0]];
            Vector3 normal = first.Plane.Normal;
            Vector3 side = Vector3.Normalize(Vector3.Cross(normal, Vector3.Up));

            // Across the ring's face a few units in front of it, never through it...
            SplitRuns.FlyThrough(game, run, 0, first, normal * -6, side);
            // ...and past it beside the near-miss zone.
            SplitRuns.FlyThrough(game, run, 0, first, side * first.Radius * 8, normal);

            Assert.Equal(new[] { 0, 0 }, Cursors);
            Assert.All(GameDriver.Field<byte[]>(run.Challenge, "passedRingsFlags"), flags => Assert.Equal(0, flags));
            Assert.Equal(0, SharedScore);
            Assert.Equal(0f, TimeAdded, 3);
        }
    }
}
