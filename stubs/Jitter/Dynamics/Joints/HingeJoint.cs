// Stands in for Jitter Physics 1 (Jitter.Dynamics.Joints.HingeJoint) over Jitter2 2.13.0. Only its
// constructor is called (CollisionManager.AddHingeJoint, itself uncalled); like Jitter 1's joints it
// is made for a world without being added to it.

using Jitter.LinearMath;

namespace Jitter.Dynamics.Joints
{
    /// <summary>
    /// Joins two bodies at a point so they turn only about one axis.
    /// </summary>
    public class HingeJoint
    {
        private readonly World world;
        private readonly RigidBody body1, body2;
        private readonly JVector position, hingeAxis;

        /// <summary>
        /// Makes a hinge for a world.
        /// </summary>
        /// <param name="world">The world.</param>
        /// <param name="body1">The first body.</param>
        /// <param name="body2">The second body.</param>
        /// <param name="position">The hinge point, in world space.</param>
        /// <param name="hingeAxis">The axis of rotation, in world space.</param>
        public HingeJoint(World world, RigidBody body1, RigidBody body2, JVector position, JVector hingeAxis)
        {
            this.world = world;
            this.body1 = body1;
            this.body2 = body2;
            this.position = position;
            this.hingeAxis = hingeAxis;
        }
    }
}
