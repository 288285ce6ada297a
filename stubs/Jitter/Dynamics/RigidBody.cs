// Stands in for Jitter Physics 1 (Jitter.Dynamics.RigidBody) over Jitter2 2.13.0. The body keeps
// its own state while it is out of a world; in a world a Jitter2 body does the simulation and the
// properties read and write it. A change made while the world is stepping (from a
// CollisionDetected handler) reaches Jitter2 when the step is over.

using System;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using Jitter.DataStructures;
using Jitter.LinearMath;
using Jitter2.Dynamics;

namespace Jitter.Dynamics
{
    /// <summary>
    /// A rigid body with a shape.
    /// </summary>
    public class RigidBody : IBroadphaseEntity
    {
        #region Changes
        /// <summary>
        /// The parts of the body's state that are passed to its Jitter2 body.
        /// </summary>
        [Flags]
        private enum Change
        {
            None = 0,
            Position = 1,
            Orientation = 2,
            LinearVelocity = 4,
            AngularVelocity = 8,
            Motion = 16,
            Mass = 32,
            Material = 64,
            Deactivation = 128,
            Activation = 256,
            All = 511
        }
        #endregion

        #region Fields
        /// <summary>How long a body is at rest before it may sleep (Jitter2's default).</summary>
        private static readonly TimeSpan DeactivationTime = TimeSpan.FromSeconds(1.0);

        private readonly Shape shape;
        private readonly Material material;

        /// <summary>The world the body is in, or null.</summary>
        internal World world;
        /// <summary>The Jitter2 body while the body is in a world, or null.</summary>
        internal Jitter2.Dynamics.RigidBody physicsBody;

        private JVector position;
        private JMatrix orientation = JMatrix.Identity;
        private JVector linearVelocity;
        private JVector angularVelocity;
        private JVector force;
        private JMatrix inertia;
        private float mass;
        private bool isStatic;
        private bool isActive = true;
        private bool allowDeactivation = true;

        /// <summary>Changes made during a step, passed on when it is over.</summary>
        private Change deferred;
        /// <summary>Jitter2 wakes a body at its next step; until then the set value is reported.</summary>
        internal bool activationPending;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a dynamic body with a shape, at the origin, with the shape's mass at unit density.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public RigidBody(Shape shape)
        {
            this.shape = shape;
            this.material = new Material(this);
            shape.CalculateMassInertia(out inertia, out mass);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the position of the body's origin.
        /// </summary>
        public JVector Position
        {
            get { return Reads(Change.Position) ? Jitter2Conversion.FromJitter2(physicsBody.Position) : position; }
            set { position = value; Changed(Change.Position); }
        }

        /// <summary>
        /// Gets or sets the orientation; its rows are the body's axes in world space.
        /// </summary>
        public JMatrix Orientation
        {
            get { return Reads(Change.Orientation) ? Jitter2Conversion.FromQuaternion(physicsBody.Orientation) : orientation; }
            set { orientation = value; Changed(Change.Orientation); }
        }

        /// <summary>
        /// Gets or sets the velocity.
        /// </summary>
        public JVector LinearVelocity
        {
            get { return Reads(Change.LinearVelocity) ? Jitter2Conversion.FromJitter2(physicsBody.Velocity) : linearVelocity; }
            set { linearVelocity = value; Changed(Change.LinearVelocity); }
        }

        /// <summary>
        /// Gets or sets the angular velocity, in world space.
        /// </summary>
        public JVector AngularVelocity
        {
            get { return Reads(Change.AngularVelocity) ? Jitter2Conversion.FromJitter2(physicsBody.AngularVelocity) : angularVelocity; }
            set { angularVelocity = value; Changed(Change.AngularVelocity); }
        }

        /// <summary>
        /// Gets or sets the mass. Setting it scales the inertia with it.
        /// </summary>
        public float Mass
        {
            get { return mass; }
            set
            {
                inertia = Jitter2Conversion.Multiply(inertia, value / mass);
                mass = value;
                Changed(Change.Mass);
            }
        }

        /// <summary>
        /// Gets or sets whether the body is static: it does not move, whatever touches it.
        /// </summary>
        public bool IsStatic
        {
            get { return isStatic; }
            set { isStatic = value; Changed(Change.Motion); }
        }

        /// <summary>
        /// Gets or sets whether the body is awake. A body at rest for a while falls asleep if it
        /// allows deactivation; a sleeping body ignores forces until something wakes it.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (isStatic || activationPending || !Reads(Change.Activation)) return isActive;
                return physicsBody.IsActive;
            }
            set { isActive = value; Changed(Change.Activation); }
        }

        /// <summary>
        /// Gets or sets whether the body may fall asleep when at rest.
        /// </summary>
        public bool AllowDeactivation
        {
            get { return allowDeactivation; }
            set { allowDeactivation = value; Changed(Change.Deactivation); }
        }

        /// <summary>
        /// Gets or sets the game's data for this body.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets the body's surface material.
        /// </summary>
        public Material Material
        {
            get { return material; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the position and the orientation together.
        /// </summary>
        public void SetPositionAndOrientation(JVector position, JMatrix orientation)
        {
            this.position = position;
            this.orientation = orientation;
            Changed(Change.Position | Change.Orientation);
        }

        /// <summary>
        /// Sets the inertia (in body space) and the mass.
        /// </summary>
        /// <param name="inertia">The inertia, or its inverse.</param>
        /// <param name="mass">The mass, or its inverse.</param>
        /// <param name="setAsInverse">Whether the values are inverses.</param>
        public void SetMassProperties(JMatrix inertia, float mass, bool setAsInverse)
        {
            this.inertia = setAsInverse ? Jitter2Conversion.Inverse(inertia) : inertia;
            this.mass = setAsInverse ? 1.0f / mass : mass;
            Changed(Change.Mass);
        }

        /// <summary>
        /// Adds a force that acts through the next step only.
        /// </summary>
        public void AddForce(JVector force)
        {
            this.force = this.force + force;
        }

        /// <summary>
        /// Called by the material when it changes.
        /// </summary>
        internal void MaterialChanged()
        {
            Changed(Change.Material);
        }

        /// <summary>
        /// Whether a property is read from the Jitter2 body rather than from the body's own state.
        /// </summary>
        private bool Reads(Change change)
        {
            return physicsBody != null && (deferred & change) == 0;
        }

        /// <summary>
        /// Passes a change on to the Jitter2 body now, or when the step under way is over.
        /// </summary>
        private void Changed(Change change)
        {
            if (physicsBody == null) return;

            if (world.stepping)
            {
                if (deferred == Change.None) world.deferredBodies.Add(this);
                deferred |= change;
            }
            else
            {
                Push(change);
            }
        }

        /// <summary>
        /// Passes the changes made during a step on to the Jitter2 body.
        /// </summary>
        internal void PushDeferred()
        {
            Change change = deferred;
            deferred = Change.None;
            if (physicsBody != null) Push(change);
        }

        /// <summary>
        /// Writes parts of the body's state to its Jitter2 body.
        /// </summary>
        private void Push(Change change)
        {
            if ((change & Change.Position) != 0) physicsBody.Position = Jitter2Conversion.ToJitter2(position);
            if ((change & Change.Orientation) != 0) physicsBody.Orientation = Jitter2Conversion.ToQuaternion(orientation);
            if ((change & Change.Mass) != 0) physicsBody.SetMassInertia(Jitter2Conversion.ToSymmetric(inertia), mass, false);
            if ((change & Change.Material) != 0)
            {
                physicsBody.Friction = material.DynamicFriction;
                physicsBody.Restitution = material.Restitution;
            }
            if ((change & Change.Deactivation) != 0)
                physicsBody.DeactivationTime = allowDeactivation ? DeactivationTime : TimeSpan.MaxValue;
            if ((change & Change.Motion) != 0)
            {
                MotionType motionType = isStatic ? MotionType.Static : MotionType.Dynamic;
                if (physicsBody.MotionType != motionType)
                {
                    physicsBody.MotionType = motionType;
                    // A body that stops being static wakes or sleeps as IsActive was last set.
                    change |= Change.Activation;
                }
            }

            // A static body has no velocity and no sleep of its own.
            if (isStatic) return;

            if ((change & Change.LinearVelocity) != 0) physicsBody.Velocity = Jitter2Conversion.ToJitter2(linearVelocity);
            if ((change & Change.AngularVelocity) != 0) physicsBody.AngularVelocity = Jitter2Conversion.ToJitter2(angularVelocity);
            if ((change & Change.Activation) != 0)
            {
                if (isActive)
                {
                    physicsBody.SetActivationState(true);
                    if (!activationPending) world.activatingBodies.Add(this);
                    activationPending = true;
                }
                else
                {
                    world.physics.ForceSleepIsland(physicsBody.Island);
                }
            }
        }

        /// <summary>
        /// Creates the Jitter2 body for a world the body enters.
        /// </summary>
        internal void Attach(World world)
        {
            this.world = world;
            physicsBody = world.physics.CreateRigidBody();
            physicsBody.Tag = this;
            physicsBody.AddShapes(shape.CreateShapes(), MassInertiaUpdateMode.Preserve);
            Push(Change.All);
        }

        /// <summary>
        /// Keeps the Jitter2 body's state and removes it from its world.
        /// </summary>
        /// <param name="remove">Whether to remove the Jitter2 body (false when the world is cleared).</param>
        internal void Detach(bool remove)
        {
            position = Jitter2Conversion.FromJitter2(physicsBody.Position);
            orientation = Jitter2Conversion.FromQuaternion(physicsBody.Orientation);
            if (!isStatic)
            {
                linearVelocity = Jitter2Conversion.FromJitter2(physicsBody.Velocity);
                angularVelocity = Jitter2Conversion.FromJitter2(physicsBody.AngularVelocity);
                if (!activationPending) isActive = physicsBody.IsActive;
            }

            if (remove) world.physics.Remove(physicsBody);
            physicsBody = null;
            world = null;
            deferred = Change.None;
            activationPending = false;
        }

        /// <summary>
        /// Turns the force added since the last step into a change of velocity over this step.
        /// </summary>
        internal void ApplyForce(float timestep)
        {
            if (!isStatic && IsActive && force.LengthSquared() > 0.0f)
            {
                // Written to the body's data, as Jitter2's Velocity setter would keep the body
                // from ever falling asleep under a steady force such as the game's gravity.
                physicsBody.Data.Velocity += Jitter2Conversion.ToJitter2(force * (timestep / mass));
            }
            force = JVector.Zero;
        }
        #endregion
    }
}
