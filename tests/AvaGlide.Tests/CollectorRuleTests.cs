/*
 * Drives a solo Collector run in Red Rock Ravine and checks star scoring by flying the glider into
 * stars, reading the challenge's private fields through GameDriver.Field. Each test gets a fresh
 * run from the constructor, which also takes the star list held by the challenge's
 * CollectorCommon. Collect uses that list to pick an uncollected star of a given value, aim the
 * glider at it and play until the star shrinks.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Star Smash rules (Collector, CollectorCommon, Star): bronze, silver and gold stars scored
    /// times a multiplier that rises with each star and starts again on a restart, in a solo
    /// Collector run.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class CollectorRuleTests
    {
        readonly GameDriver game;
        readonly RuleRun run;
        readonly List<Star> stars;

        public CollectorRuleTests(GameDriver game)
        {
            this.game = game;
            run = RuleRun.Solo(game, "Red Rock Ravine", "Collector");
            stars = GameDriver.Field<List<Star>>(GameDriver.Field<CollectorCommon>(run.Challenge, "cc"), "stars");
        }

        float Multiplier { get { return GameDriver.Field<float>(run.Challenge, "multiplier"); } }

        /// <summary>
        /// Adds the two score fields, so the total counts points held in either one.
        /// </summary>
        long Score { get { return GameDriver.Field<long>(run.Challenge, "challengeScore") + GameDriver.Field<long>(run.Challenge, "challengeScoreBank"); } }

        Star Collect(int value)
        {
            // A visible star at full scale has not been collected yet. If none matches, Find
            // returns null and the next line throws.
            Star star = stars.Find(s => s.ScoreValue == value && s.Visible && s.Scale >= 1);
            RuleRun.Aim(run.Glider, star.Position, Vector3.Backward, 20, 60);
            Assert.True(RuleRun.PlayUntil(game, () => star.Scale < 1, 20), "The star was not collected");
            return star;
        }

        [Fact]
        public void EachKindOfStarScoresTimesAMultiplierRisingByTwoPercentAStar()
        {
            Collect(50);
            Assert.Equal(50, Score);
            Collect(200);
            // The second star scores at multiplier 1.02: 200 × 1.02 = 204. The third scores at
            // 1.04: 1000 × 1.04 = 1040. After three stars the multiplier stands at 1.06.
            Assert.Equal(50 + 204, Score);
            Collect(1000);
            Assert.Equal(50 + 204 + 1040, Score);

            Assert.Equal(1.06f, Multiplier, 4);
            Assert.Equal(3, GameDriver.Field<int>(run.Challenge, "starsCollectedCount"));
        }

        [Fact]
        public void RestartPutsTheMultiplierAndTheStarsBack()
        {
            Star star = Collect(1000);
            Assert.Equal(1.02f, Multiplier, 4);

            RuleRun again = RuleRun.Solo(game, "Red Rock Ravine", "Collector");

            // The restart keeps the same screen. The asserts below read the first run's challenge
            // and star list, which must now be back at their start.
            Assert.Same(run.Screen, again.Screen);
            Assert.Equal(1f, Multiplier);
            Assert.Equal(0, GameDriver.Field<int>(run.Challenge, "starsCollectedCount"));
            Assert.True(star.Visible);
            Assert.Equal(1f, star.Scale);
            Collect(1000);
            // A plain 1000 shows that both the score and the multiplier started again.
            Assert.Equal(1000, Score);
        }
    }
}
