using System;
using System.Collections.Generic;

using Fentato.Engine;
using Jitter.Collision.Shapes;
using Jitter.Dynamics;
using Microsoft.Xna.Framework;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Crashes (Glider): by the damage of hitting the ground or a rock, and by touching the water,
    /// each of which fails a solo run.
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
            // Straight down, the glider keeps the up it was given (its yaw read from the right axis).
            Assert.True(Vector3.Dot(glider.Orientation.Up, Vector3.Backward) > 0.99f);

            Assert.True(RuleRun.PlayUntil(game, () => glider.Crashed, GameDriver.Seconds(10)));

            Assert.True(GameDriver.Field<float>(glider, "health") <= 0);
            Assert.InRange(glider.Position.Y, ground - 20, ground + 20);
            RuleRun.Play(game, 1);
            Assert.Equal(ChallengeState.Failed, run.Challenge.CurrentState);
        }

        /// <summary>
        /// World.LoadCollisionContent hands each rock's Rock_Collision tag to CreateTerrainCollision,
        /// which stands every rock instance as a hull and a triangle mesh, both static terrain.
        /// </summary>
        [Fact]
        public void FlyingIntoARockHitsItsBodies()
        {
            Glider glider = run.Glider;
            Jitter.World world = GameDriver.Field<Jitter.World>(CollisionManager.Instance, "world");
            RigidBody terrain = GameDriver.Field<RigidBody>(CollisionManager.Instance, "terrain");
            List<RigidBody> hulls = new List<RigidBody>(), meshes = new List<RigidBody>();
            foreach (RigidBody body in GameDriver.Field<List<RigidBody>>(world, "rigidBodies"))
            {
                if (body != terrain && body.IsStatic && (int)body.Tag == CollisionTag.Terrain)
                    (GameDriver.Field<Shape>(body, "shape") is ConvexHullShape ? hulls : meshes).Add(body);
            }
            Assert.Equal(6, hulls.Count);
            Assert.Equal(6, meshes.Count);

            // The first rock (Rock01, drawn 64 x 40 x 48, its top 36 above its origin), flown into
            // from the west below its top; a ray down finds its top.
            Vector3 rock = Conversion.ToXNAVector(hulls[0].Position) * AvaGlide.INV_COLLISION_SCALE;
            Assert.InRange(GroundBelow(rock.X, rock.Z), rock.Y + 30, rock.Y + 40);
            RuleRun.Aim(glider, rock + new Vector3(0, 16, 0), Vector3.Right, 60, 60);
            float health = GameDriver.Field<float>(glider, "health");
            List<RigidBody> hit = new List<RigidBody>();
            Jitter.Collision.CollisionDetectedHandler handler = (body1, body2, point1, point2, normal, penetration) =>
            {
                if (body1 == glider.Body || body2 == glider.Body)
                    hit.Add(body1 == glider.Body ? body2 : body1);
            };
            CollisionManager.Instance.Collision.CollisionDetected += handler;
            try
            {
                Assert.True(RuleRun.PlayUntil(game, () => hit.Count > 0, GameDriver.Seconds(3)));
                RuleRun.Play(game, 3);
            }
            finally
            {
                CollisionManager.Instance.Collision.CollisionDetected -= handler;
            }

            Assert.True(hit.TrueForAll(body => hulls.Contains(body) || meshes.Contains(body)), "Only the rock was hit");
            Assert.True(GameDriver.Field<float>(glider, "health") < health || glider.Crashed);
            Assert.True(glider.Position.X < rock.X - 20, "Stopped at the rock's face");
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
