using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Jitter.DataStructures;
using Jitter.Dynamics;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using Jitter.LinearMath;

namespace Fentato.Engine
{
    /// <summary>
    /// Chase camera
    /// </summary>
    /// <remarks>
    /// The chase camera is a types of camera that will chase an object
    /// around.
    /// The camera has a desired position which is trying to achived every frame.
    /// This is done by using a spring force, the force depends on how far away
    /// we are from the desired position as defined by Hook's law, F = -kX, where
    /// F is force measured in newtons, k is a constant of springiness or
    /// stiffness measured in newton meters, and X is displacement measured in meters.
    /// We then dampen this by  a force - bv, where velocity times a damping constant.
    /// Besides this the camera will be locked to looking at a certain offset from
    /// the object.
    /// </remarks>
    public class ChaseCamera : BaseCamera
    {
        /// <summary>
        /// Defaults only; both constructors overwrite these three, and the short constructor passes
        /// the same values (1000, 600, 50).
        /// </summary>
        private readonly float STIFFNESS = 1000f;
        private readonly float DAMPING = 600f;
        private readonly float MASS = 50f;

        #region Fields

        /// <summary>
        /// Blend weight used when building the right axis: 0 keeps it horizontal and ignores the
        /// target's roll, 1 follows the roll fully.
        /// </summary>
        private float rollFactor = 0.2f;
        private Vector3 chasePosition = Vector3.Zero;
        private Vector3 chaseForward = Vector3.Forward;
        private Vector3 chaseUp = Vector3.Up;

        private Vector3 chaseRight = Vector3.Right;

        private Vector3 desiredLookOffset = Vector3.Zero;
        private Vector3 desiredPositionOffset = -Vector3.UnitZ;

        private Vector3 desiredPosition;

        private bool invert;
        private bool invertThisFrame;
        private float ray_offset_for_invert;
        private float ray_length_for_invert;
        private float offset_length;

        /// <summary>
        /// Kept within [0.045, 1]. It moves 0.045 per Update call rather than per second, so going
        /// from 1 to the floor takes 22 calls, and recovery takes the same.
        /// </summary>
        private float collisionDamping = 1f;
        private const float COLLISION_DAMPING_REDUCTION_RATE = 0.045f;
        private const float COLLISION_DAMPING_INCREASE_RATE = 0.045f;
        private const float MIN_COLLISION_DAMPING = 0.045f;

        /// <summary>
        /// For the inverted view the local offset is doubled and shifted by -3 along local up. For
        /// example, an offset of (0, 5, 20) becomes (0, 7, 40) before the transform.
        /// </summary>
        private const float OFFSET_MULTIPLIER_FOR_INVERSE_LOOK = 2.0f;
        private const float UP_MULTIPLIER_FOR_INVERSE_LOOK = -3.0f;

        #endregion

        #region Properties

        public float RollFactor
        {
            get { return rollFactor; }
            set { rollFactor = value; }
        }

        /// <summary>
        /// The target of the camera.
        /// </summary>
        public Vector3 ChasePosition
        {
            get { return chasePosition; }
            set { chasePosition = value; }
        }

        /// <summary>
        /// The target direction of the camera.
        /// </summary>
        public Vector3 ChaseForward
        {
            get { return chaseForward; }
            set { chaseForward = value; }
        }

        /// <summary>
        /// The up direction of the target.
        /// </summary>
        public Vector3 ChaseUp
        {
            get { return chaseUp; }
            set { chaseUp = value; }
        }

        /// <summary>
        /// The right direction of the target.
        /// </summary>
        public Vector3 ChaseRight
        {
            get { return chaseRight; }
            set { chaseRight = value; }
        }

        /// <summary>
        /// Look offset in the chase camera's coordinate system.
        /// </summary>
        public Vector3 DesiredLookOffset
        {
            get { return desiredLookOffset; }
            set { desiredLookOffset = value; }
        }

        /// <summary>
        /// Desired camera position in the chase camera's coordinate system.
        /// </summary>
        public Vector3 DesiredPositionOffset
        {
            get { return desiredPositionOffset; }
            set { desiredPositionOffset = value; }
        }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Constructs a new chase camera.
        /// </summary>
        public ChaseCamera(Vector3 chasePosition, Vector3 chaseForward, Vector3 chaseUp,
            Vector3 cameraOffset, Vector3 lookOffset)
            : this(chasePosition, chaseForward, chaseUp, cameraOffset, 
                   lookOffset, 1000.0f, 600.0f, 50.0f) { }

        /// <summary>
        /// Constructs a new chase camera.
        /// </summary>
        public ChaseCamera(Vector3 chasePosition, Vector3 chaseForward, Vector3 chaseUp,
            Vector3 cameraOffset, Vector3 lookOffset, float stiffnes, float damping, float mass)
        {
            this.chasePosition = chasePosition;
            this.chaseForward = chaseForward;
            this.chaseUp = chaseUp;
            this.desiredLookOffset = lookOffset;
            this.desiredPositionOffset = cameraOffset;
            this.STIFFNESS = stiffnes;
            this.DAMPING = damping;
            this.MASS = mass;
            
            // The ray starts half the offset length from the chase position and is twice the
            // offset long. An offset length of 20 gives a start 10 away and a ray of 40.
            offset_length = cameraOffset.Length();
            ray_offset_for_invert = offset_length * 0.5f;
            ray_length_for_invert = offset_length * 2.0f;

            // Computing desiredPosition before assigning position makes the camera start with zero
            // spring stretch.
            UpdateWorldPositions();

            position = desiredPosition;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Load collision content, set up chase camera shape and rigid body
        /// </summary>
        /// <param name="collisionTag"></param>
        /// <param name="collisionScale"></param>
        public override void LoadCollisionContent(int collisionTag, float collisionScale)
        {
            base.LoadCollisionContent(collisionTag, collisionScale);

            //set initial position to collision scale
            body.Position = Conversion.ToJitterVector(position * collisionScale);
            body.LinearVelocity = Conversion.ToJitterVector(velocity * collisionScale);
        }

        /// <summary>
        /// Updates the camera's settings.
        /// The camera's target position and direction are set here,
        /// with pitch and yaw overrides applied.
        /// </summary>
        /// <param name="gameTime">The frame's GameTime object.</param>
        /// <param name="newChasePosition">Position of object being chased.</param>
        /// <param name="newChaseForward">Normalized direction of motion for object being chased.</param>
        /// <param name="newChaseUp">Object's up direction.</param>
        public void Update(GameTime gameTime, Vector3 newChasePosition, Vector3 newChaseForward,
            Vector3 newChaseUp, float pitchOverrideAngle, float yawOverrideAngle, bool invert)
        {
            // This reads the collided flag from before this frame's Update, so damping lags
            // contact by one call.
            if (collided)
            {
                // Collision damping slows the pitch and yaw rotation as the camera nears
                // a collider
                collisionDamping -= COLLISION_DAMPING_REDUCTION_RATE;
                if (collisionDamping < MIN_COLLISION_DAMPING) collisionDamping = MIN_COLLISION_DAMPING;
            }
            else // otherwise increase collision damping back to one
            {
                collisionDamping += COLLISION_DAMPING_INCREASE_RATE;
                if (collisionDamping > 1.0f) collisionDamping = 1.0f;
            }

            //if we've just adjusted invert (i.e., we were null and became active, or vice versa)
            //raycast back to the current position.  If we can get back to the current position then
            //we're good.  Else resist inverting.
            //Note: When resisting inverting we don't make it imposible to invert.  Conceptually we allow
            //the camera temporary invert resistance instead of enforcing a constant buffer between the
            //camera and the chase position.
            if (invert && !this.invert)
            {
                Vector3 start = newChasePosition - newChaseForward * ray_offset_for_invert;
                Vector3 direction = -newChaseForward;
                if (CollisionManager.Instance.RayCast(start * collisionScale,
                                                       direction, ray_length_for_invert,
                                                       body) >= 1.0f)
                {
                    this.invert = invert;
                    invertThisFrame = true;
                }
            }
            else if (!invert && this.invert)
            {
                Vector3 start = newChasePosition + newChaseForward * ray_offset_for_invert;
                Vector3 direction = newChaseForward;
                if (CollisionManager.Instance.RayCast(start * collisionScale,
                                                       direction, ray_length_for_invert,
                                                       body) >= 1.0f)
                {
                    this.invert = invert;
                    invertThisFrame = true;
                }
            }

            //hackily flip things if we're inverting
            if (this.invert)
            {
                // Flipping forward also reverses the right axis built below, so the pitch sign is
                // reversed with it.
                newChaseForward = -newChaseForward;
                pitchOverrideAngle = -pitchOverrideAngle;
            }

            //dampen rotation based on proximity to something to collide into
            //so you don't break into and out into/outside something upon rotating
            pitchOverrideAngle *= collisionDamping;
            yawOverrideAngle *= collisionDamping;

            //adjust our coordinate system based on the desired rotations
            //calculate right vector, then dampen it out in the y based on roll factor
            Vector3 chaseRight = Vector3.Cross(newChaseForward, newChaseUp);
            chaseRight.Y = 0;
            chaseRight = Vector3.Lerp(chaseRight, Vector3.Cross(newChaseForward, newChaseUp), RollFactor);
            chaseRight.Normalize();
            Quaternion pitchQuaternion = Quaternion.CreateFromAxisAngle(chaseRight, pitchOverrideAngle);

            //now calculate the up and apply yaw override
            newChaseUp = Vector3.Cross(chaseRight, newChaseForward);
            newChaseUp.Normalize();
            Quaternion yawQuaternion = Quaternion.CreateFromAxisAngle(newChaseUp, yawOverrideAngle);

            Vector3 finalChaseDirection = newChaseForward;
            // Pitch is applied first, then yaw about the rebuilt up, so yaw does not tilt the
            // pitch axis.
            finalChaseDirection = Vector3.Transform(finalChaseDirection, pitchQuaternion);
            finalChaseDirection = Vector3.Transform(finalChaseDirection, yawQuaternion);
            finalChaseDirection.Normalize();

            chasePosition = newChasePosition;
            chaseForward = finalChaseDirection;

            //update new chase up
            Vector3 pitchedNormal = Vector3.Normalize(chasePosition - newChaseForward * offset_length * OFFSET_MULTIPLIER_FOR_INVERSE_LOOK - position);
            newChaseUp = Vector3.Cross(pitchedNormal, chaseRight);
            newChaseUp.Normalize();

            chaseUp = newChaseUp;
            this.chaseRight = chaseRight;
            // UpdateWorldPositions inside this call reads the fields assigned just above.
            Update(gameTime);
        }

        /// <summary>
        /// Updates the camera's settings.
        /// </summary>
        /// <param name="gameTime">The frame's GameTime object.</param>
        public override void Update(GameTime gameTime)
        {
            // Desired position and target are refreshed first so the spring pulls toward this
            // frame's chase pose.
            UpdateWorldPositions();

            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            //update position according to collision detection [but don't update if demo]
            if (CollisionManager.Instance.DoCollisionUpdate)
            {
                //calculate velocity according to collision constraints and position delta
                Vector3 newPosition = Conversion.ToXNAVector(body.Position * (1.0f / collisionScale));
                Vector3 vel = (newPosition - position) / elapsedSeconds;
                if (collided)
                {
                    //cap change in velocity on collision to prevent large jumps in the camera target
                    //during collision recovery
                    Vector3 deltaVel = vel - velocity;
                    float deltaVelMag = deltaVel.Length();
                    if (deltaVelMag > MAX_DELTA_COLLISION_SPEED)
                    {
                        deltaVel /= deltaVelMag;
                        deltaVel *= MAX_DELTA_COLLISION_SPEED;
                        vel = velocity + deltaVel;
                    }
                }
                position += vel * elapsedSeconds;
            }

            //handle instantaneous inverting position/orientation
            if (invertThisFrame)
            {
                position = desiredPosition;
                velocity = -velocity;
                invertThisFrame = false;
            }

            Vector3 stretch = position - desiredPosition;

            //scale down the stiff inverting but increasing stiffness as we approach the chase position
            float stiffness = STIFFNESS;
            if (invert)
            {
                // Within 9 units of the chase position, stiffness rises linearly from 1x at 9 to
                // 10x at 0. At 4.5 units the factor is 5.5, giving 5500 with the default
                // stiffness.
                float distance = (position - chasePosition).Length();
                if (distance < 9.0f)
                {
                    //convert distance to ratio between 0 and 1
                    float distRatio = distance / 9.0f;

                    //lerp stiffness between maximum and low increase value when in inverter zone
                    const float MAX_HIGH_INCREASE =  10.0f;
                    const float LOW_HIGH_INCREASE =  1.0f;

                    float stiffIncrease = MathHelper.Lerp(MAX_HIGH_INCREASE,
                                                          LOW_HIGH_INCREASE,
                                                          distRatio);
                    stiffness *= stiffIncrease;
                }
            }

            // Calculate spring force
            Vector3 force = -stiffness * stretch - DAMPING * velocity;

            //apply cartesian acceleration
            Vector3 acceleration = force / MASS;
            // Velocity is integrated before position, so position always uses this frame's
            // velocity.
            velocity += acceleration * elapsedSeconds;

            //update position according to non-collision based velocity update
            if (!CollisionManager.Instance.DoCollisionUpdate)
                position += velocity * elapsedSeconds;

            //make sure our chase camera hovers a little off the ground
            const float MIN_ALTITUDE = 7.0f;
            // The clamp comes before the body write so the body never sits below 7 units either.
            if (position.Y < MIN_ALTITUDE)
                position.Y = MIN_ALTITUDE;

            //set rigid body position
            body.LinearVelocity = Conversion.ToJitterVector(velocity * collisionScale);
            body.Position = Conversion.ToJitterVector(position * collisionScale);

            base.Update(gameTime);
        }

        /// <summary>
        /// Resets the cameras position and velocity.
        /// </summary>
        public void Reset()
        {
            // This uses the current chase fields and leaves invert as it is, so a reset while
            // inverted lands at the inverted desired position.
            UpdateWorldPositions();

            velocity = Vector3.Zero;
            position = desiredPosition;

            //set rigid body position
            body.Position = Conversion.ToJitterVector(position * collisionScale);
            body.LinearVelocity = Conversion.ToJitterVector(velocity * collisionScale);
            collided = false;
            collisionDamping = 1.0f;
        }

        /// <summary>
        /// The basis holds rotation only. TransformNormal maps local offsets through it, and the
        /// chase position is added afterwards.
        /// </summary>
        private void UpdateWorldPositions()
        {
            // Construct a matrix to transform from object space to worldspace
            transform.Forward = chaseForward;
            transform.Up = chaseUp;
            transform.Right = chaseRight;
            transform.Translation = Vector3.Zero;

            //apply offset for inverted camera
            if (invert)
            {
                desiredPosition = chasePosition +
                    Vector3.TransformNormal(desiredPositionOffset * OFFSET_MULTIPLIER_FOR_INVERSE_LOOK +
                    Vector3.Up * UP_MULTIPLIER_FOR_INVERSE_LOOK, transform);
                target = chasePosition + Vector3.TransformNormal(desiredLookOffset, transform);
            }
            else
            {
                desiredPosition = chasePosition +
                    Vector3.TransformNormal(desiredPositionOffset, transform);

                target = chasePosition +
                         Vector3.TransformNormal(desiredLookOffset, transform);
            }

            up = chaseUp;
        }

        #endregion

        /// <summary>
        /// Maximum delta collision velocity speed before capped
        /// </summary>
        private static float MAX_DELTA_COLLISION_SPEED = 350; //for ChaseCamera
    }
}
