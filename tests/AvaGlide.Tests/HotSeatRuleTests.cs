/*
 * Plays a two-player hot-seat Ring Rush and checks that the ghost raced in later turns stays the
 * recording of the best run so far. The constructor turns trial mode off and Dispose turns it back
 * on, so multiplayer is reachable only for this test's lifetime. EndTurn steers the glider
 * downward until the challenge fails, keeps that turn's recording, then presses A and waits until
 * another player holds an in-progress turn. The test scores a checkpoint on the first turn, then
 * checks that the same recording is the ghost on both later turns.
 */
using System;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Hot-seat (GameplayScreen, BaseChallenge): the ghost raced in later turns is the best run
    /// so far.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class HotSeatRuleTests : IDisposable
    {
        readonly GameDriver game;

        public HotSeatRuleTests(GameDriver game)
        {
            this.game = game;
            // Multiplayer is behind the trial check.
            Guide.SimulateTrialMode = false;
        }

        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
        }

        /// <summary>
        /// Ends the turn in the water, then the next player takes over with A.
        /// </summary>
        static GhostRecording EndTurn(GameDriver game, RuleRun run)
        {
            RuleRun.Aim(run.Glider, new Vector3(-738, 0, 0), Vector3.Normalize(new Vector3(0, -1, 2)), 40, 60);
            Assert.True(RuleRun.PlayUntil(game, () => run.Challenge.CurrentState == ChallengeState.Failed, GameDriver.Seconds(3)));
            GhostRecording flown = ((BaseChallenge)run.Challenge).Recording;
            // Read before A is pressed so the wait below can tell that the turn has passed to
            // someone else.
            int player = GamerManager.Instance.CurrentPlayer;
            game.PressButton(Buttons.A);
            Assert.True(RuleRun.PlayUntil(game, () => GamerManager.Instance.CurrentPlayer != player && run.Challenge.CurrentState == ChallengeState.InProgress, GameDriver.Seconds(10)));
            return flown;
        }

        [Fact]
        public void GhostIsTheBestRunSoFar()
        {
            RuleRun run = RuleRun.HotSeat(game, "Red Rock Ravine", "Nov Ring Rush", 2);
            RingRushCommon rrc = GameDriver.Field<RingRushCommon>(run.Challenge, "rrc");
            Ring first = rrc.rings[rrc.checkpointRingIndices[0]];

            // The first player scores a checkpoint, the second nothing.
            RuleRun.Aim(run.Glider, first.Position, first.Plane.Normal, 20, 60);
            Assert.True(RuleRun.PlayUntil(game, () => rrc.currentCheckpoint == 1, 20));
            GhostRecording best = EndTurn(game, run);
            Assert.Equal(1, GamerManager.Instance.CurrentPlayer);
            GhostGlider ghost = GameDriver.Field<GhostGlider>(run.Screen, "ghost");
            Assert.NotNull(ghost);
            // Same checks reference identity, so the screen's ghost must use that very recording
            // object.
            Assert.Same(best, GameDriver.Field<GhostRecording>(ghost, "recording"));

            EndTurn(game, run);

            // With two players the turn wraps from player 1 back to player 0.
            Assert.Equal(0, GamerManager.Instance.CurrentPlayer);
            // The second turn scored nothing, so its run must not replace the ghost.
            Assert.Same(best, GameDriver.Field<GhostRecording>(ghost, "recording"));
            Assert.True(best.Length > 3, "The best run's recording is kept whole");
        }
    }
}
