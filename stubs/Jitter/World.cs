// Stands in for Jitter Physics 1 (Jitter.World) over Jitter2 2.13.0: the bodies and constraints added
// here get Jitter2 counterparts in a Jitter2 world, which Step advances.

using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jitter.Collision;
using Jitter.DataStructures;
using Jitter.Dynamics;
using Jitter.LinearMath;

namespace Jitter
{
    /// <summary>
    /// A physics world: rigid bodies, the constraints between them and their collision system.
    /// </summary>
    public class World
    {
        #region Fields
        /// <summary>The Jitter2 world that simulates the bodies.</summary>
        internal readonly Jitter2.World physics = new Jitter2.World();
        /// <summary>Whether Step is under way.</summary>
        internal bool stepping;
        /// <summary>Bodies changed during the step under way.</summary>
        internal readonly List<RigidBody> deferredBodies = new List<RigidBody>();
        /// <summary>Bodies told to wake, which Jitter2 does at its next step.</summary>
        internal readonly List<RigidBody> activatingBodies = new List<RigidBody>();

        private readonly CollisionSystem collisionSystem;
        private readonly List<RigidBody> rigidBodies = new List<RigidBody>();
        private readonly List<Constraint> constraints = new List<Constraint>();
        private readonly ReadOnlyCollection<Constraint> readOnlyConstraints;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a world with a collision system. The three counts and the flag set up Jitter 1's
        /// own buffers and threads; Jitter2 sizes itself and Step takes the threading choice, so
        /// they are not used.
        /// </summary>
        public World(CollisionSystem collision, int count1, int count2, int count3, bool flag)
        {
            collisionSystem = collision;
            collisionSystem.physics = physics;
            physics.BroadPhaseFilter = collisionSystem.filter;
            physics.NarrowPhaseFilter = collisionSystem.filter;
            readOnlyConstraints = new ReadOnlyCollection<Constraint>(constraints);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets whether bodies at rest may fall asleep.
        /// </summary>
        public bool AllowDeactivation
        {
            get { return physics.AllowDeactivation; }
            set { physics.AllowDeactivation = value; }
        }

        /// <summary>
        /// Gets or sets the gravity acting on every dynamic body.
        /// </summary>
        public JVector Gravity
        {
            get { return Jitter2Conversion.FromJitter2(physics.Gravity); }
            set { physics.Gravity = Jitter2Conversion.ToJitter2(value); }
        }

        /// <summary>
        /// Gets a live read-only view of the constraints in the world.
        /// </summary>
        public ReadOnlyCollection<Constraint> Constraints
        {
            get { return readOnlyConstraints; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets how many times the solver goes over the contacts and constraints in a step.
        /// </summary>
        /// <param name="iterations">The solver iterations.</param>
        /// <param name="smallIterations">The further relaxation iterations.</param>
        public void SetIterations(int iterations, int smallIterations)
        {
            physics.SolverIterations = (iterations, smallIterations);
        }

        /// <summary>
        /// Adds a body. A body already in the world stays as it is.
        /// </summary>
        public void AddBody(RigidBody body)
        {
            if (body.world == this) return;

            body.Attach(this);
            rigidBodies.Add(body);

            // Constraints added while one of their bodies was out of the world start acting now.
            foreach (Constraint constraint in constraints)
            {
                if (!constraint.IsCreated && constraint.Body1.world == this && constraint.Body2.world == this)
                    constraint.Create(physics);
            }
        }

        /// <summary>
        /// Removes a body, and the constraints on it.
        /// </summary>
        /// <returns>Whether the body was in the world.</returns>
        public bool RemoveBody(RigidBody body)
        {
            if (body.world != this) return false;

            for (int i = constraints.Count - 1; i >= 0; --i)
            {
                if (constraints[i].Body1 == body || constraints[i].Body2 == body)
                    RemoveConstraint(constraints[i]);
            }

            body.Detach(true);
            rigidBodies.Remove(body);
            return true;
        }

        /// <summary>
        /// Adds a constraint. It acts while both its bodies are in the world.
        /// </summary>
        public void AddConstraint(Constraint constraint)
        {
            if (constraints.Contains(constraint)) return;

            constraints.Add(constraint);
            if (constraint.Body1.world == this && constraint.Body2.world == this)
                constraint.Create(physics);
        }

        /// <summary>
        /// Removes a constraint.
        /// </summary>
        /// <returns>Whether the constraint was in the world.</returns>
        public bool RemoveConstraint(Constraint constraint)
        {
            if (!constraints.Remove(constraint)) return false;

            if (constraint.IsCreated) constraint.Destroy(physics);
            return true;
        }

        /// <summary>
        /// Removes every body and constraint.
        /// </summary>
        public void Clear()
        {
            foreach (Constraint constraint in constraints)
            {
                if (constraint.IsCreated) constraint.Destroy(physics);
            }
            constraints.Clear();

            foreach (RigidBody body in rigidBodies)
                body.Detach(false);
            rigidBodies.Clear();
            deferredBodies.Clear();
            activatingBodies.Clear();

            physics.Clear();
        }

        /// <summary>
        /// Advances the world. CollisionDetected is raised during the step, for each pair of
        /// touching shapes, before the contacts are resolved.
        /// </summary>
        /// <param name="timestep">The time to advance, in seconds.</param>
        /// <param name="multithread">Whether Jitter2 may use its worker threads (its filters, and
        /// so the collision events, then run on them).</param>
        public void Step(float timestep, bool multithread)
        {
            if (timestep < float.Epsilon) return;

            foreach (RigidBody body in rigidBodies)
                body.ApplyForce(timestep);

            stepping = true;
            try
            {
                physics.Step(timestep, multithread);
            }
            finally
            {
                stepping = false;
            }

            foreach (RigidBody body in activatingBodies)
                body.activationPending = false;
            activatingBodies.Clear();

            // Passing the changes on may wake bodies again, so the list is taken first.
            RigidBody[] changed = deferredBodies.ToArray();
            deferredBodies.Clear();
            foreach (RigidBody body in changed)
                body.PushDeferred();
        }
        #endregion
    }
}
