/*
 * Checks contacts, terrain rays and point constraints in the engine's shared collision world.
 * Every body goes through Add, which records it so that Dispose can remove it after each test. The
 * constructor returns to the main menu so that the world's terrain is there to hit. Bodies are
 * tagged Crate, so the contact handler can tell terrain apart by its tag alone.
 */
using System;
using System.Collections.Generic;

using Fentato.Engine;
using Jitter.Dynamics;
using Jitter.Dynamics.Constraints;
using Jitter.LinearMath;
using Microsoft.Xna.Framework;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Physics through the engine's CollisionManager: contacts with the terrain, rays
    /// down to it, and a crate body held to another by a point constraint. Uses the terrain of the
    /// world behind the main menu, in collision units.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class PhysicsRuleTests : IDisposable
    {
        /// <summary>
        /// At 1/30 s a step, 90 steps are three seconds and 60 steps are two.
        /// </summary>
        const float Step = 1f / 30;
        readonly List<RigidBody> bodies = new List<RigidBody>();

        public PhysicsRuleTests(GameDriver game)
        {
            game.ReturnToMainMenu();
        }

        /// <summary>
        /// Takes every body recorded by Add back out of the shared world, so none carries over into
        /// the next test.
        /// </summary>
        public void Dispose()
        {
            foreach (RigidBody body in bodies)
                CollisionManager.Instance.RemoveRigidBody(body);
        }

        /// <summary>
        /// Only converts the position, tags the body and records it for Dispose.
        /// </summary>
        RigidBody Add(RigidBody body, Vector3 position)
        {
            body.Position = Conversion.ToJitterVector(position);
            body.Tag = CollisionTag.Crate;
            bodies.Add(body);
            return body;
        }

        [Fact]
        public void DroppedBodyHitsTheTerrainWhereTheRayFindsIt()
        {
            Vector3 start = new Vector3(60, 25, -200);
            float distance = CollisionManager.Instance.GetVerticalDistanceToTerrain(start);
            Assert.InRange(distance, 1, 30);
            // The ray's result is multiplied by its length of 100, so a return of 0.12 means 12
            // units, and that must match the vertical distance to two decimals.
            Assert.Equal(distance, CollisionManager.Instance.RayCast(start, Vector3.Down, 100, null) * 100, 2);
            float ground = start.Y - distance;

            RigidBody sphere = Add(CollisionManager.Instance.CreateSphereRigidBody(0.5f), start);
            List<JVector[]> contacts = new List<JVector[]>();
            // Reorders each sphere–terrain contact so that index 0 is the point on the sphere,
            // index 1 the point on the terrain and index 2 the normal, whichever order the bodies
            // arrive in.
            Jitter.Collision.CollisionDetectedHandler handler = (body1, body2, point1, point2, normal, penetration) =>
            {
                if ((body1 == sphere && (int)body2.Tag == CollisionTag.Terrain) || (body2 == sphere && (int)body1.Tag == CollisionTag.Terrain))
                    contacts.Add(new[] { body1 == sphere ? point1 : point2, body1 == sphere ? point2 : point1, normal });
            };
            CollisionManager.Instance.Collision.CollisionDetected += handler;
            // The handler is removed in finally so that a failing step does not leave it on the
            // shared world.
            try
            {
                // The world has no gravity: the game pushes its bodies down itself.
                for (int i = 0; i < 90; i++)
                {
                    // A force of mass times 9.81 gives an acceleration of 9.81 whatever the mass,
                    // and it is added again on every step.
                    sphere.AddForce(new JVector(0, -9.81f * sphere.Mass, 0));
                    CollisionManager.Instance.Update(Step);
                }
            }
            finally
            {
                CollisionManager.Instance.Collision.CollisionDetected -= handler;
            }

            Assert.NotEmpty(contacts);
            JVector onSphere = contacts[0][0], onTerrain = contacts[0][1], contactNormal = contacts[0][2];
            Assert.InRange(onTerrain.Y, ground - 0.3f, ground + 0.3f);
            Assert.InRange(onSphere.Y, ground - 0.5f, ground + 0.3f);
            // The horizontal drift, summed over X and Z, stays under half a unit, so the sphere
            // fell straight down.
            Assert.InRange(Math.Abs(onSphere.X - start.X) + Math.Abs(onSphere.Z - start.Z), 0, 0.5f);
            // Abs is taken because the normal's sign depends on which body came first.
            Assert.InRange(Math.Abs(contactNormal.Y), 0.7f, 1.01f);
            // It rests on the ground rather than sinking through.
            Assert.InRange(sphere.Position.Y, ground + 0.3f, ground + 0.7f);
        }

        [Fact]
        public void CrateHeldByAPointConstraintFollowsTheOtherBody()
        {
            Vector3 above = new Vector3(0, 150, 40);
            RigidBody glider = Add(CollisionManager.Instance.CreateCubeRigidBody(1f), above);
            RigidBody crate = Add(CollisionManager.Instance.CreateCubeRigidBody(Crate.CRATE_SIZE * AvaGlide.COLLISION_SCALE * AvaGlide.COLLISION_SCALE), above + new Vector3(0, -1.5f, 0));
            RigidBody other = Add(CollisionManager.Instance.CreateCubeRigidBody(1f), above + new Vector3(5, 0, 0));
            // The anchor is halfway between the two centres, 0.75 below the glider and 0.75 above
            // the crate, which is what the check further down measures.
            PointOnPoint hold = new PointOnPoint(glider, crate, Conversion.ToJitterVector(above + new Vector3(0, -0.75f, 0)));

            CollisionManager.Instance.AddConstraint(hold);
            // The query must hold in both argument orders.
            Assert.True(CollisionManager.Instance.AreBodiesConstrained(glider, crate));
            Assert.True(CollisionManager.Instance.AreBodiesConstrained(crate, glider));
            Assert.False(CollisionManager.Instance.AreBodiesConstrained(glider, other));

            for (int i = 0; i < 60; i++)
            {
                // Velocity is set again on every step, so 60 steps at 10 units a second give about
                // 20 units, hence 18 to 22.
                glider.LinearVelocity = new JVector(10, 0, 0);
                CollisionManager.Instance.Update(Step);
            }
            Vector3 moved = Conversion.ToXNAVector(glider.Position) - above;
            Assert.InRange(moved.X, 18, 22);
            // The crate was dragged along, its anchor still on the glider's.
            Assert.InRange(crate.Position.X - above.X, moved.X - 2, moved.X + 2);
            Vector3 anchorOnGlider = Conversion.ToXNAVector(glider.Position) + Vector3.Transform(new Vector3(0, -0.75f, 0), Conversion.ToXNAMatrix(glider.Orientation));
            Vector3 anchorOnCrate = Conversion.ToXNAVector(crate.Position) + Vector3.Transform(new Vector3(0, 0.75f, 0), Conversion.ToXNAMatrix(crate.Orientation));
            Assert.InRange(Vector3.Distance(anchorOnGlider, anchorOnCrate), 0, 0.1f);

            Assert.True(CollisionManager.Instance.RemoveConstraint(hold));
            Assert.False(CollisionManager.Instance.AreBodiesConstrained(glider, crate));
            // A second removal of the same constraint returns false.
            Assert.False(CollisionManager.Instance.RemoveConstraint(hold));
        }
    }
}
