// Stands in for Jitter Physics 1 (Jitter.Dynamics.Constraint) over Jitter2 2.13.0: a constraint made
// for two bodies acts through a Jitter2 constraint while it and both bodies are in a world.

namespace Jitter.Dynamics
{
    /// <summary>
    /// A constraint between two bodies.
    /// </summary>
    public abstract class Constraint
    {
        private readonly RigidBody body1, body2;

        /// <summary>
        /// Creates a constraint between two bodies.
        /// </summary>
        protected Constraint(RigidBody body1, RigidBody body2)
        {
            this.body1 = body1;
            this.body2 = body2;
        }

        /// <summary>Gets the first body.</summary>
        public RigidBody Body1
        {
            get { return body1; }
        }

        /// <summary>Gets the second body.</summary>
        public RigidBody Body2
        {
            get { return body2; }
        }

        /// <summary>Whether the Jitter2 constraint exists.</summary>
        internal abstract bool IsCreated { get; }

        /// <summary>Creates the Jitter2 constraint between the bodies' Jitter2 bodies.</summary>
        internal abstract void Create(Jitter2.World physics);

        /// <summary>Removes the Jitter2 constraint.</summary>
        internal abstract void Destroy(Jitter2.World physics);
    }
}
