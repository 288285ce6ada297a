// Stands in for Jitter Physics 1 (Jitter.Dynamics.Constraints.PointOnPoint) over Jitter2 2.13.0's
// BallSocket: a point fixed on each body is held at the same place; the bodies turn freely.

using Jitter.DataStructures;
using Jitter.LinearMath;

namespace Jitter.Dynamics.Constraints
{
    /// <summary>
    /// Holds a point of one body on a point of another.
    /// </summary>
    public class PointOnPoint : Constraint
    {
        private JVector localAnchor1, localAnchor2;
        private Jitter2.Dynamics.Constraints.BallSocket socket;

        /// <summary>
        /// Joins two bodies at a point, given in world space, that both bodies hold where they are now.
        /// </summary>
        /// <param name="body1">The first body.</param>
        /// <param name="body2">The second body.</param>
        /// <param name="anchor">The point, in world space.</param>
        public PointOnPoint(RigidBody body1, RigidBody body2, JVector anchor)
            : base(body1, body2)
        {
            localAnchor1 = Jitter2Conversion.TransposedTransform(anchor - body1.Position, body1.Orientation);
            localAnchor2 = Jitter2Conversion.TransposedTransform(anchor - body2.Position, body2.Orientation);
        }

        /// <summary>
        /// Gets or sets the point on the first body, in its body space.
        /// </summary>
        public JVector LocalAnchor1
        {
            get { return localAnchor1; }
            set { localAnchor1 = value; UpdateAnchors(); }
        }

        /// <summary>
        /// Gets or sets the point on the second body, in its body space.
        /// </summary>
        public JVector LocalAnchor2
        {
            get { return localAnchor2; }
            set { localAnchor2 = value; UpdateAnchors(); }
        }

        internal override bool IsCreated
        {
            get { return socket != null; }
        }

        internal override void Create(Jitter2.World physics)
        {
            socket = physics.CreateConstraint<Jitter2.Dynamics.Constraints.BallSocket>(Body1.physicsBody, Body2.physicsBody);
            socket.Initialize(Jitter2Conversion.ToJitter2(Body1.Position));
            UpdateAnchors();
        }

        internal override void Destroy(Jitter2.World physics)
        {
            physics.Remove(socket);
            socket = null;
        }

        /// <summary>
        /// Passes the local anchors to the Jitter2 constraint, which takes them in world space.
        /// </summary>
        private void UpdateAnchors()
        {
            if (socket == null) return;
            socket.Anchor1 = Jitter2Conversion.ToJitter2(Body1.Position + Jitter2Conversion.Transform(localAnchor1, Body1.Orientation));
            socket.Anchor2 = Jitter2Conversion.ToJitter2(Body2.Position + Jitter2Conversion.Transform(localAnchor2, Body2.Orientation));
        }
    }
}
