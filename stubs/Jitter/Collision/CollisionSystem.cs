// Stands in for Jitter Physics 1 (Jitter.Collision.CollisionSystem and its events) over Jitter2 2.13.0.
// Jitter2's world does the detection: its broad-phase filter raises PassedBroadphase and its
// narrow-phase filter raises CollisionDetected once for every pair of touching shapes, during
// World.Step and before the solver, so handlers read the bodies' velocities of the impact.

using Jitter.DataStructures;
using Jitter.Dynamics;
using Jitter.LinearMath;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;

namespace Jitter.Collision
{
    #region Delegates
    /// <summary>
    /// Handles a contact found during a step.
    /// </summary>
    /// <param name="body1">The first body.</param>
    /// <param name="body2">The second body.</param>
    /// <param name="point1">The contact point on the first body, in world space.</param>
    /// <param name="point2">The contact point on the second body, in world space.</param>
    /// <param name="normal">The contact normal, pointing from the second body towards the first.</param>
    /// <param name="penetration">How far the bodies overlap along the normal.</param>
    public delegate void CollisionDetectedHandler(RigidBody body1, RigidBody body2,
        JVector point1, JVector point2, JVector normal, float penetration);

    /// <summary>
    /// Decides whether a pair of entities whose bounds overlap is tested for contact.
    /// </summary>
    /// <returns>False to skip the pair.</returns>
    public delegate bool PassedBroadphaseHandler(IBroadphaseEntity entity1, IBroadphaseEntity entity2);

    /// <summary>
    /// Decides whether a body hit by a ray counts.
    /// </summary>
    /// <param name="body">The body hit.</param>
    /// <param name="normal">The surface normal at the hit.</param>
    /// <param name="fraction">The hit as a multiple of the ray's direction vector.</param>
    /// <returns>False to ignore the hit.</returns>
    public delegate bool RaycastCallback(RigidBody body, JVector normal, float fraction);
    #endregion

    /// <summary>
    /// An entity the broad phase sorts: a rigid body.
    /// </summary>
    public interface IBroadphaseEntity
    {
    }

    /// <summary>
    /// Finds contacts between the bodies of a world and casts rays against them.
    /// </summary>
    public abstract class CollisionSystem
    {
        #region Fields
        /// <summary>Jitter2's world, set by the World this system is given to.</summary>
        internal Jitter2.World physics;
        /// <summary>The filter hooked into Jitter2's broad and narrow phases.</summary>
        internal readonly ContactFilter filter;
        /// <summary>The callback of the ray cast under way.</summary>
        private RaycastCallback raycastCallback;
        /// <summary>Cached post filter, so a ray cast creates no delegate.</summary>
        private readonly DynamicTree.RayCastFilterPost raycastFilter;
        #endregion

        #region Events
        /// <summary>
        /// Raised during World.Step for every pair of touching shapes.
        /// </summary>
        public event CollisionDetectedHandler CollisionDetected;

        /// <summary>
        /// Asked for every pair of shapes whose bounds overlap; a false answer skips the pair.
        /// </summary>
        public event PassedBroadphaseHandler PassedBroadphase;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the collision system.
        /// </summary>
        protected CollisionSystem()
        {
            filter = new ContactFilter(this);
            raycastFilter = new DynamicTree.RayCastFilterPost(RaycastFilter);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Casts a ray from rayOrigin along rayDirection, as far as the end of rayDirection, and
        /// finds the nearest body the callback accepts.
        /// </summary>
        /// <param name="rayOrigin">Where the ray starts.</param>
        /// <param name="rayDirection">The ray; its length is the length cast.</param>
        /// <param name="raycast">Accepts or ignores each body hit; null accepts all.</param>
        /// <param name="body">The body hit.</param>
        /// <param name="normal">The surface normal at the hit.</param>
        /// <param name="fraction">The hit point is rayOrigin + fraction * rayDirection (0 to 1).</param>
        /// <returns>Whether a body was hit.</returns>
        public bool Raycast(JVector rayOrigin, JVector rayDirection, RaycastCallback raycast,
            out RigidBody body, out JVector normal, out float fraction)
        {
            body = null;
            normal = JVector.Zero;
            fraction = 1.0f;

            raycastCallback = raycast;
            IDynamicTreeProxy proxy;
            Jitter2.LinearMath.JVector hitNormal;
            float lambda;
            bool hit = physics.DynamicTree.RayCast(Jitter2Conversion.ToJitter2(rayOrigin),
                Jitter2Conversion.ToJitter2(rayDirection), 1.0f, null, raycastFilter,
                out proxy, out hitNormal, out lambda);
            raycastCallback = null;

            if (!hit) return false;

            body = GetBody(proxy);
            normal = Jitter2Conversion.FromJitter2(hitNormal);
            fraction = lambda;
            return true;
        }

        /// <summary>
        /// Offers a hit to the callback of the ray cast under way.
        /// </summary>
        private bool RaycastFilter(DynamicTree.RayCastResult result)
        {
            if (raycastCallback == null) return true;
            return raycastCallback(GetBody(result.Entity), Jitter2Conversion.FromJitter2(result.Normal), result.Lambda);
        }

        /// <summary>
        /// Gets the body that owns a shape in Jitter2's tree.
        /// </summary>
        private static RigidBody GetBody(IDynamicTreeProxy proxy)
        {
            return (RigidBody)((RigidBodyShape)proxy).RigidBody.Tag;
        }
        #endregion

        #region Contact Filter
        /// <summary>
        /// Hooks Jitter2's broad and narrow phases to the events.
        /// </summary>
        internal sealed class ContactFilter : IBroadPhaseFilter, INarrowPhaseFilter
        {
            private readonly CollisionSystem owner;

            public ContactFilter(CollisionSystem owner)
            {
                this.owner = owner;
            }

            public bool Filter(IDynamicTreeProxy proxyA, IDynamicTreeProxy proxyB)
            {
                PassedBroadphaseHandler handler = owner.PassedBroadphase;
                if (handler == null) return true;
                return handler(GetBody(proxyA), GetBody(proxyB));
            }

            public bool Filter(RigidBodyShape shapeA, RigidBodyShape shapeB,
                ref Jitter2.LinearMath.JVector pointA, ref Jitter2.LinearMath.JVector pointB,
                ref Jitter2.LinearMath.JVector normal, ref float penetration)
            {
                CollisionDetectedHandler handler = owner.CollisionDetected;
                if (handler != null)
                {
                    // Jitter2's normal points from A to B; Jitter 1's points from body2 to body1.
                    handler((RigidBody)shapeA.RigidBody.Tag, (RigidBody)shapeB.RigidBody.Tag,
                        Jitter2Conversion.FromJitter2(pointA), Jitter2Conversion.FromJitter2(pointB),
                        new JVector(-normal.X, -normal.Y, -normal.Z), penetration);
                }
                return true;
            }
        }
        #endregion
    }

    /// <summary>
    /// The sweep-and-prune collision system. Jitter2's dynamic tree does the broad phase.
    /// </summary>
    public class CollisionSystemSAP : CollisionSystem
    {
        /// <summary>
        /// Creates the collision system.
        /// </summary>
        public CollisionSystemSAP()
        {
        }
    }
}
