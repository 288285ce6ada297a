// Stands in for Jitter Physics 1 (Jitter.Dynamics.Material) over Jitter2 2.13.0, whose bodies have one
// friction coefficient and a restitution: a body in a world takes DynamicFriction as its friction.

namespace Jitter.Dynamics
{
    /// <summary>
    /// The surface of a body: its friction and bounciness.
    /// </summary>
    public class Material
    {
        private readonly RigidBody owner;
        private float staticFriction = 0.2f;
        private float dynamicFriction = 0.2f;
        private float restitution = 0.0f;

        /// <summary>
        /// Creates the material of a body.
        /// </summary>
        internal Material(RigidBody owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Gets or sets the friction of a body at rest.
        /// </summary>
        public float StaticFriction
        {
            get { return staticFriction; }
            set { staticFriction = value; owner.MaterialChanged(); }
        }

        /// <summary>
        /// Gets or sets the friction of a sliding body.
        /// </summary>
        public float DynamicFriction
        {
            get { return dynamicFriction; }
            set { dynamicFriction = value; owner.MaterialChanged(); }
        }

        /// <summary>
        /// Gets or sets the bounciness, from 0 (none) to 1.
        /// </summary>
        public float Restitution
        {
            get { return restitution; }
            set { restitution = value; owner.MaterialChanged(); }
        }
    }
}
