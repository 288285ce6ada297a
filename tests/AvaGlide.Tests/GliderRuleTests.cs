using System;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Crashes (Glider): by the damage of hitting the ground, and by touching the water, each of
    /// which fails a solo run.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class GliderRuleTests
    {
        readonly GameDriver game;
        readonly RuleRun run;

        public GliderRuleTests(GameDriver game)
        {
            this.game = game;
            run = RuleRun.Solo(game, "Red Rock Ravine", "Nov Ring Rush");
        }

        /// <summary>
        /// The ground's height below a point, by the engine's ray down the collision terrain.
        /// </summary>
        static float GroundBelow(float x, float z)
        {
            Vector3 above = new Vector3(x, 2000, z);
            return above.Y - CollisionManager.Instance.GetVerticalDistanceToTerrain(above * AvaGlide.COLLISION_SCALE) * AvaGlide.INV_COLLISION_SCALE;
        }

        [Fact]
        public void HittingTheGroundHardCrashesByDamageWhereTheGroundIs()
        {
            Glider glider = run.Glider;
            float ground = GroundBelow(300, -1000);
            RuleRun.Aim(glider, new Vector3(300, ground, -1000), Vector3.Down, 60, 120);

            Assert.True(RuleRun.PlayUntil(game, () => glider.Crashed, GameDriver.Seconds(10)));

            Assert.True(GameDriver.Field<float>(glider, "health") <= 0);
            Assert.InRange(glider.Position.Y, ground - 20, ground + 20);
            RuleRun.Play(game, 1);
            Assert.Equal(ChallengeState.Failed, run.Challenge.CurrentState);
        }

        [Fact]
        public void TouchingTheWaterCrashes()
        {
            Glider glider = run.Glider;
            Assert.True(GroundBelow(-738, 0) < 0, "Water lies over the ground here");
            RuleRun.Aim(glider, new Vector3(-738, 0, 0), Vector3.Normalize(new Vector3(0, -1, 2)), 40, 60);

            Assert.True(RuleRun.PlayUntil(game, () => glider.Crashed, GameDriver.Seconds(3)));

            Assert.Equal(0, glider.Position.Y);
            Assert.True(GameDriver.Field<float>(glider, "health") > 0, "Not crashed by damage");
            RuleRun.Play(game, 1);
            Assert.Equal(ChallengeState.Failed, run.Challenge.CurrentState);
        }
    }
}
