namespace AvaGlide.Gameplay
{
    #region Using Statements
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Gameplay;
    using Jitter.Dynamics;
    using Jitter.LinearMath;
    using Fentato.Engine;
    #endregion

    /// <summary>
    ///     A Platform to aim collectables towards.
    /// </summary>
    class Platform
    {
        #region Constants
        /// <summary>
        /// Score bands by fraction of radius: up to 0.16 scores 4000 falling to 3000, up to 0.31
        /// scores 2000 to 1500, up to 0.61 scores 1000 to 750, and out to the rim scores 500 to 50.
        /// </summary>
        public const int FIRST_AREA_MIN_SCORE = 3000;
        public const int FIRST_AREA_MAX_SCORE = 4000;
        protected const float FIRST_AREA_RADIUS_PORTION = 0.16f;

        public const int SECOND_AREA_MIN_SCORE = 1500;
        public const int SECOND_AREA_MAX_SCORE = 2000;
        protected const float SECOND_AREA_RADIUS_PORTION = 0.31f;

        public const int THIRD_AREA_MIN_SCORE = 750;
        public const int THIRD_AREA_MAX_SCORE = 1000;
        protected const float THIRD_AREA_RADIUS_PORTION = 0.61f;

        public const int FOURTH_AREA_MIN_SCORE = 50;
        public const int FOURTH_AREA_MAX_SCORE = 500;

        private const float PILLAR_HEIGHT = 5.0f;
        private const float PILLAR_RADIUS = 0.15f;

        protected const float PLATFORM_HEIGHT = 0.2f;
        private const float PLATFORM_RADIUS = 1.0f;

        /// <summary>
        /// In units per second. From 0, the -1000 floor is reached after about 10.3 seconds.
        /// </summary>
        private const float PLATFORM_LOWER_DOWN_RATE = 97.5f;

        /// <summary>
        /// Seconds after a delivery before the platform starts to drop.
        /// </summary>
        private const float PLATFORM_START_LOWER_OUT_OF_SIGHT_DELAY = 0.1f;
        #endregion

        #region Fields
        protected Matrix transform;
        protected float radius;

        /// <summary>
        /// The base class ignores all later crates once this is set, until Reset.
        /// </summary>
        protected bool receivedCrate;

        private RigidBody body;
        /// <summary>
        /// Tracks whether the body is in the collision world, so Unload, Update and Reset only add
        /// or remove it when needed.
        /// </summary>
        private bool bodyInWorld = true;

        private int instanceContainerIndex = -1;
        private int instanceIndex = -1;
        #endregion

        #region Properties
        /// <summary>
        ///     Gets or sets whether the platform is visible - whether it sits there waiting for 
        ///         crates to be delivered.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }
        private bool visible = true;
        #endregion

        #region Code

        /// <summary>
        ///     Top-level constructor for the Platform.
        /// </summary>
        public Platform(Matrix transform, int instanceContainerIndex,
            int instanceIndex)
        {
            this.transform = transform;
            // Only the X scale sets the delivery radius. Z scale has no effect on it.
            this.radius = transform.M11 * PLATFORM_RADIUS;
            this.receivedCrate = false;

            this.instanceContainerIndex = instanceContainerIndex;
            this.instanceIndex = instanceIndex;
        }

        /// <summary>
        ///     Load the collisions for the Platform - the body and creation of the platform body.
        /// </summary>
        public void LoadCollisionContent()
        {
            // All sizes are converted to collision space. The pillar is offset down by half its
            // height so that it hangs below the slab.
            body = CollisionManager.Instance.CreateDoubleCylinderRigidBody(PLATFORM_HEIGHT *
                transform.M22 * AvaGlide.COLLISION_SCALE,
                radius * AvaGlide.COLLISION_SCALE,
                PILLAR_HEIGHT * transform.M22 * AvaGlide.COLLISION_SCALE,
                PILLAR_RADIUS * transform.M11 * AvaGlide.COLLISION_SCALE,
                new Vector3(0.0f, -(PILLAR_HEIGHT * transform.M22 * 0.5f) *
                AvaGlide.COLLISION_SCALE, 0.0f));

            // The centre is raised half a slab height, so the slab spans from the translation up
            // to the platform top. The transform's rotation is not applied.
            body.SetPositionAndOrientation(
                new JVector(transform.M41, transform.M42 +
                (PLATFORM_HEIGHT * transform.M22) * 0.5f, transform.M43) *
                AvaGlide.COLLISION_SCALE, JMatrix.Identity);
            // Static, with no bounce and high friction, so crates come to rest on it.
            body.IsStatic = true;
            body.Material.Restitution = 0.0f;
            body.Material.StaticFriction = 2.0f;
            body.Material.DynamicFriction = 2.0f;
            body.AllowDeactivation = true;
            body.Tag = CollisionTag.Platform;
        }

        /// <summary>
        ///     Unload and free-up used resources in the object.
        /// </summary>
        public void Unload()
        {
            // Skips removal when Update has already taken the body out during lowering.
            if (bodyInWorld)
            {
                CollisionManager.Instance.RemoveRigidBody(body);
            }
            body = null;
            crateReceived = null;
        }

        /// <summary>
        ///     Reset the Platform to its initial state - as if no interaction has occurred with it.
        /// </summary>
        public void Reset()
        {
            receivedCrate = false;
            lowerOutOfSightOffset = 0.0f;
            receivedCrateTime = -1.0f;
            crateReceived = null;
            visible = true;
            // Puts back a body that was removed while lowering. This needs LoadCollisionContent to
            // have run.
            if (!bodyInWorld)
            {
                CollisionManager.Instance.AddRigidBody(body);
            }
            bodyInWorld = true;
        }

        private float lowerOutOfSightOffset = 0.0f;
        public float LowerOutOfSightOffset
        {
            get
            {
                return lowerOutOfSightOffset;
            }
        }

        private float receivedCrateTime = -1.0f;
        protected Crate crateReceived;
        public Crate CrateReceived
        {
            get
            {
                return crateReceived;
            }
        }

        /// <summary>
        ///     Update the Platform.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            if (!visible)
            {
                return;
            }
            
            if (receivedCrate)
            {
                TimeSpan gameTimeTotalGameTime = gameTime.TotalGameTime;
                // receivedCrateTime is set by the base CheckCrateDelivery.
                if ((float)gameTimeTotalGameTime.TotalSeconds > receivedCrateTime +
                    PLATFORM_START_LOWER_OUT_OF_SIGHT_DELAY)
                {
                    // This runs only on the first frame past the delay. An inactive crate still
                    // sitting here loses its body at the same moment.
                    if (bodyInWorld)
                    {
                        CollisionManager.Instance.RemoveRigidBody(body);
                        bodyInWorld = false;

                        if (crateReceived != null && 
                            !crateReceived.IsActive && crateReceived.Visible)
                        {
                            crateReceived.RemoveBodyFromWorld();
                        }
                    }

                    // The offset only becomes more negative. At 60 frames per second it drops
                    // about 1.6 per frame.
                    lowerOutOfSightOffset -= (float)gameTime.ElapsedGameTime.TotalSeconds *
                        PLATFORM_LOWER_DOWN_RATE;

                    // Only an inactive, visible crate moves with the platform. An active crate
                    // keeps its own motion.
                    if (crateReceived != null && !crateReceived.IsActive && crateReceived.Visible)
                    {
                        // It's a dead crate (i.e. non-active crate already on the platform).
                        // So move it out of sight with the platform.
                        crateReceived.LowerOutOfSightOffset = lowerOutOfSightOffset;
                    }

                    // If we've gone out of sight - clear the crate.
                    if (lowerOutOfSightOffset < -1000.0f)
                    {
                        if (crateReceived != null && 
                            !crateReceived.IsActive && crateReceived.Visible)
                        {
                            // Remove it.
                            crateReceived.RemoveBodyFromWorld();
                            crateReceived.Hide();
                        }
                        // Clamped, so after this the offset stays at -1000.
                        lowerOutOfSightOffset = -1000.0f;
                    }
                }
            }
        }

        /// <summary>
        ///     Generates a squared distance from a 3D point to a line segment.
        /// </summary>
        private float DistanceSquaredToLine(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ap = p - a;
            Vector3 ab = Vector3.Normalize(b - a);

            float length = (b - a).Length();
            float distanceSquared;
            // Projection of p onto the segment direction. Before a it measures to a, past b it
            // measures to b, otherwise to the foot of the perpendicular. Example: a=(0,0,0),
            // b=(10,0,0), p=(4,3,0) gives dist 4 and a result of 9.
            float dist = Vector3.Dot(ab, ap);
            if (dist < 0.0f)
            {
                distanceSquared = (a - p).LengthSquared();
            }
            else if (dist > length)
            {
                distanceSquared = (b - p).LengthSquared();
            }
            else
            {
                ab *= dist;
                distanceSquared = ((a + ab) - p).LengthSquared();
            }

            return distanceSquared;
        }

        protected int PointsForDeliveryPortion(float portionFromCentre)
        {
            // Each band falls from its max to its min as distance grows, and the int cast
            // truncates. Example: portion 0.08 gives 0.5, which scores 3500.
            if (portionFromCentre <= FIRST_AREA_RADIUS_PORTION)
            {
                float lerpPercentage = portionFromCentre / FIRST_AREA_RADIUS_PORTION;

                return (int)MathHelper.Lerp(FIRST_AREA_MAX_SCORE, FIRST_AREA_MIN_SCORE,
                    lerpPercentage);
            }
            else if (portionFromCentre <= SECOND_AREA_RADIUS_PORTION)
            {
                // PILLAR_RADIUS is 0.15, the same as this band's width (0.31 - 0.16), so the
                // fraction runs from 0 to 1 across the band.
                float lerpPercentage = (portionFromCentre - FIRST_AREA_RADIUS_PORTION) /
                    PILLAR_RADIUS;

                return (int)MathHelper.Lerp(SECOND_AREA_MAX_SCORE, SECOND_AREA_MIN_SCORE,
                    lerpPercentage);
            }
            else if (portionFromCentre <= THIRD_AREA_RADIUS_PORTION)
            {
                // Example: portion 0.46 gives 0.5, which scores 875.
                float lerpPercentage = (portionFromCentre - SECOND_AREA_RADIUS_PORTION) /
                    (THIRD_AREA_RADIUS_PORTION - SECOND_AREA_RADIUS_PORTION);

                return (int)MathHelper.Lerp(THIRD_AREA_MAX_SCORE, THIRD_AREA_MIN_SCORE,
                    lerpPercentage);
            }
            else
            {
                // The delivery check only passes portions up to 1, so this fraction stays at 1 or
                // below.
                float lerpPercentage = (portionFromCentre - THIRD_AREA_RADIUS_PORTION) /
                    (1.00f - THIRD_AREA_RADIUS_PORTION);

                return (int)MathHelper.Lerp(FOURTH_AREA_MAX_SCORE, FOURTH_AREA_MIN_SCORE,
                    lerpPercentage);
            }
        }

        /// <summary>
        ///     Check for whether the crate is delivered to the platform.
        /// </summary>
        public virtual int CheckCrateDelivery(GameTime gameTime, Crate crate)
        {
            // Don't process if we've already got a crate.
            if (receivedCrate)
            {
                // Only the first crate to land counts.
                return 0;
            }

            // Circular 2D platform circle (x, z).
            Vector2 platformCentre = new Vector2(transform.Translation.X, transform.Translation.Z);
            Vector2 diff = platformCentre - new Vector2(crate.Position.X,
                crate.Position.Z) *
                (AvaGlide.INV_COLLISION_SCALE);
            float distanceSquared = diff.LengthSquared();

            // For the height case we'll keep a little extra room above the platform because
            //  our object points sometimes protrude a little below it.
            float crateHeightForCollision = (crate.Position.Y * (AvaGlide.INV_COLLISION_SCALE)) -
                2.0f;
            
            float platformTop = transform.Translation.Y + (PLATFORM_HEIGHT * transform.M22);
            if ((distanceSquared <= radius * radius) && (crateHeightForCollision <=
                platformTop + 0.026f * 100.0f) && (crateHeightForCollision >=
                platformTop - 0.026f * 100.0f)) // within 2.6 above and below.
            {
                // The square root is taken only on a hit.
                float distance = (float)Math.Sqrt(distanceSquared);
                float portionFromCentre = distance / radius;

                // In horizontal 'pillar' extent! Must be delivered!
                this.receivedCrate = true;
                // Starts the delay before the platform lowers.
                this.receivedCrateTime = (float)gameTime.TotalGameTime.TotalSeconds;
                this.crateReceived = crate;
                crate.Delivered = true;

                return PointsForDeliveryPortion(portionFromCentre);
            }

            return 0;
        }

        /// <summary>
        ///     Gets the transform matrix for the platform.
        /// </summary>
        public Matrix Transform
        {
            get
            {
                return transform;
            }
        }

        /// <summary>
        ///     Gets the InstanceContainer index in the parent InstanceManager.
        /// </summary>
        public int InstanceContainerIndex
        {
            get
            {
                return instanceContainerIndex;
            }
        }

        /// <summary>
        ///     Gets the instance index within the InstanceContainer.
        /// </summary>
        public int InstanceIndex
        {
            get
            {
                return instanceIndex;
            }
        }

        /// <summary>
        ///     Gets the position of the platform in absolute coordinates.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return transform.Translation;
            }
        }

        /// <summary>
        ///     Gets whether this platform has received an inbound Crate.
        /// </summary>
        public bool ReceivedCrate
        {
            get
            {
                return receivedCrate;
            }
        }

        /// <summary>
        ///     Gets the top of the platform.
        /// </summary>
        public float PlatformTop
        {
            get
            {
                return transform.Translation.Y + PLATFORM_HEIGHT;
            }
        }
        #endregion

    }
}
