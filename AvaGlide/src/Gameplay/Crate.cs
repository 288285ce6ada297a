/*
 * Simulates one crate as a Jitter rigid body that a glider picks up, carries and drops onto
 * platforms. LoadCollisionContent must run first to build the body and the point-to-point
 * constraint to the glider body. Attach adds both to the physics world, Release removes the
 * constraint and throws the crate, and Reset or Unload return it to an idle state. Update runs
 * each frame to keep a carried crate on the glider, damp and weigh down crates touching a
 * platform, pin delivered ones and hide crates that have been static long enough. A collision
 * handler, subscribed while the crate is active, sets the per-frame hitPlatform flag and plays
 * collision sounds.
 */
using System;

using Microsoft.Xna.Framework;

using Jitter;
using Jitter.Collision;
using Jitter.LinearMath;
using Jitter.Dynamics;
using Jitter.Dynamics.Constraints;
using Jitter.Collision.Shapes;

using Fentato.Engine;

namespace AvaGlide.Gameplay
{
    class Crate
    {
        // Transforms to place the crate on top if its "attached" to the glider
        const float ATTACHED_CRATE_VERTICAL_OFFSET = 2.0f;
        /// <summary>
        /// Both offsets are in world units along the glider transform's Down and Forward axes;
        /// Attach, Release and Update add them to the glider position before multiplying by
        /// COLLISION_SCALE for Jitter.
        /// </summary>
        const float ATTACHED_CRATE_FORWARD_OFFSET = -2.0f;

        // The dimensions of the crate can't be changed because of the jitter box collider
        // instead the scale is used in the matrix passed to the graphic
        public const float CRATE_SIZE = 4.0f;

        /// <summary>
        /// Seconds that must pass after a collision sound before another can play; the countdown
        /// runs in Update only while the crate is visible.
        /// </summary>
        const float TIME_BETWEEN_COLLISION_SOUNDS = 0.5f;
        /// <summary>
        /// Seconds a deactivated crate stays visible; the IsActive setter loads this into
        /// inactiveTime, and Update hides the crate and takes its body out of the world when it
        /// runs out.
        /// </summary>
        const float VISIBLE_AFTER_INACTIVE_FOR = 6.0f;

        // Used to calculate the velocity of a released crate
        const float RELEASE_VELOCITY_FACTOR = 0.9f;
        /// <summary>
        /// Release multiplies the glider velocity by RELEASE_VELOCITY_FACTOR for the new linear
        /// velocity and by RELEASE_PUSH_FORCE for an extra force; velocity (10,0,0) gives a
        /// velocity of 9 and a force of 15 along X, both then scaled by COLLISION_SCALE.
        /// </summary>
        const float RELEASE_PUSH_FORCE = 1.5f;

        /// <summary>
        /// Update adds a downward force of 9.81 × mass × this factor × COLLISION_SCALE to every
        /// visible crate not yet delivered; at the start mass of 64 that is 9417.6 before scaling.
        /// </summary>
        const float GRAVITY_FOR_CRATES_FACTOR = 15.0f;
        const float START_CRATE_MASS = 64.0f;
        /// <summary>
        /// Each Update that follows a platform contact adds 8 to the mass while it is below
        /// MAX_CRATE_MASS, so going from 64 to 256 takes 24 such updates.
        /// </summary>
        const float CRATE_MASS_INCREASE_ON_PLATFORM_IMPACT = 8.0f;
        const float MAX_CRATE_MASS = 256.0f;

        int instanceContainerIndex = -1;
        int instanceIndex = -1;

        RigidBody body;
        bool isActive;
        /// <summary>
        /// True only between Attach adding the body to the world and one of the removal paths, so
        /// the body is removed only when it was actually added.
        /// </summary>
        bool bodyInWorld;
        bool attachedToGlider;
        /// <summary>
        /// Joins the glider body to the crate body; built once in LoadCollisionContent, with its
        /// anchors recomputed on every Attach.
        /// </summary>
        PointOnPoint attachedCrateConstraint;
        /// <summary>
        /// Set by the collision handler when a platform is touched and cleared at the end of each
        /// Update, so it reflects only contacts reported since the previous Update.
        /// </summary>
        bool hitPlatform;
        bool visible;
        /// <summary>
        /// Starting below zero lets the first collision sound play at once.
        /// </summary>
        float collisionSoundTime = -1.0f;
        float inactiveTime = -1.0f;
        CollisionDetectedHandler collisionDetectionHandler;
        GetFocusPositionCallback focusPositionDelegate;

        bool deactivateWhenDelivered;
        bool delivered;

        Platform onPlatform;

        int owningPlayer;

        /// <summary>
        /// Taken from Position, which is in physics units, and written back to the body unchanged
        /// by Update.
        /// </summary>
        Vector3 deliveryPosition;

        public int OwningPlayer
        {
            get { return owningPlayer; }
        }

        public bool Visible
        {
            get { return visible; }
        }

        public bool AttachedToGlider
        {
            get { return attachedToGlider; }
        }

        public int InstanceContainerIndex
        {
            get { return instanceContainerIndex; }
        }

        public int InstanceIndex
        {
            get { return instanceIndex; }
        }

        // The platform that we are on (so we can learn when we stop being on it)
        public Platform OnPlatform
        {
            get { return onPlatform; }
            set { onPlatform = value; }
        }

        public bool Delivered
        {
            get { return delivered; }
            set 
            { 
                delivered = value;

                // Setting true records the pose the crate is pinned to; setting false only clears
                // the flag, and callers such as the collision handler reactivate the crate
                // themselves.
                if (delivered)
                {
                    deliveryPosition = Position;

                    // Deactivate
                    if (deactivateWhenDelivered)
                    {
                        IsActive = false;
                    }
                }
            }
        }

        public bool IsActive
        {
            // The getter reads the body's own flag, while the setter compares against the isActive
            // field to detect a real change.
            get { return body.IsActive; }
            set 
            {
                // Only an inactive-to-active change resets the mass and subscribes the collision
                // handler, and only active-to-inactive starts the visibility countdown and
                // unsubscribes; setting the same value again does neither.
                if (value && !isActive)
                {
                    body.Mass = START_CRATE_MASS;
                    CollisionManager.Instance.Collision.CollisionDetected += collisionDetectionHandler;
                }
                else if (!value && isActive)
                {
                    inactiveTime = VISIBLE_AFTER_INACTIVE_FOR;
                    CollisionManager.Instance.Collision.CollisionDetected -= collisionDetectionHandler;
                }

                isActive = value; 
                body.IsActive = value;
                // An inactive crate is made static, which is the condition Update checks before
                // running the visibility countdown.
                body.IsStatic = !value; 
            }
        }

        public Vector3 Position
        {
            // Physics-unit position, unlike GetPosition, which converts back to world units.
            get { return new Vector3(body.Position.X, body.Position.Y, body.Position.Z); }
        }

        public Vector3 Velocity
        {
            get { return new Vector3(body.LinearVelocity.X, body.LinearVelocity.Y, body.LinearVelocity.Z); }
        }

        public Vector3 AngularVelocity
        {
            get { return new Vector3(body.AngularVelocity.X, body.AngularVelocity.Y, body.AngularVelocity.Z); }
        }

        public GetFocusPositionCallback FocusPositionDelegate
        {
            get { return focusPositionDelegate; }
        }

        // When a crate is delivered it can either be set to inactive
        // Or it can be left active, but not react to gravity
        // The flag deactivateWhenDelivered specifes the behaviour of the crate on delivery
        public Crate(int instanceContainerIndex, int instanceIndex, bool deactivateWhenDelivered)
            : this(instanceContainerIndex, instanceIndex, deactivateWhenDelivered, 0)
        {
        }

        /// <summary>
        /// The body is not created here, so LoadCollisionContent must run before anything that
        /// reads the body or the properties built on it.
        /// </summary>
        public Crate(int instanceContainerIndex, int instanceIndex, bool deactivateWhenDelivered, int owningPlayer)
        {
            this.instanceContainerIndex = instanceContainerIndex;
            this.instanceIndex = instanceIndex;
            this.deactivateWhenDelivered = deactivateWhenDelivered;
            this.owningPlayer = owningPlayer;

            collisionDetectionHandler = new CollisionDetectedHandler(Collision_CollisionDetected);
            onPlatform = null;
            delivered = false;
            focusPositionDelegate = new GetFocusPositionCallback(GetPosition);
            LowerOutOfSightOffset = 0.0f;
        }

        /// <summary>
        /// gliderBody becomes the first body of the carry constraint; the crate starts inactive,
        /// out of the world, with zero restitution and high friction.
        /// </summary>
        public void LoadCollisionContent(RigidBody gliderBody)
        {
            // The size is multiplied by COLLISION_SCALE once.
            body = CollisionManager.Instance.CreateCubeRigidBody(CRATE_SIZE * AvaGlide.COLLISION_SCALE);
            body.AllowDeactivation = true;
            body.IsActive = false;
            body.IsStatic = false;
            body.Material.Restitution = 0.0f;
            body.Material.StaticFriction = 2.0f;
            body.Material.DynamicFriction = 2.0f;
            body.Tag = CollisionTag.Crate;
            body.Mass = START_CRATE_MASS;

            // Taken out of the physics world right after setup; only Attach adds it back, and
            // bodyInWorld records that so later removals happen just once.
            CollisionManager.Instance.RemoveRigidBody(body);
            bodyInWorld = false;

            isActive = false;

            // The zero anchor is replaced by Attach before the constraint is ever added to the
            // world.
            attachedCrateConstraint = new PointOnPoint(gliderBody, body, JVector.Zero);
        }

        public void Reset()
        {
            // The constraint is in the world only while attachedToGlider is true, so only then is
            // it removed.
            if (attachedToGlider)
            {
                CollisionManager.Instance.RemoveConstraint(attachedCrateConstraint);
            }

            attachedToGlider = false;
            body.Mass = START_CRATE_MASS;

            IsActive = false;
            // Unsubscribing again has no effect if IsActive already removed the handler, since
            // removing an absent delegate leaves the event unchanged.
            CollisionManager.Instance.Collision.CollisionDetected -= collisionDetectionHandler;
            hitPlatform = false;

            onPlatform = null;
            // Cleared through the field so the Delivered setter's side effects do not run.
            delivered = false;

            visible = false;

            if (bodyInWorld)
            {
                CollisionManager.Instance.RemoveRigidBody(body);
                bodyInWorld = false;
            }

            LowerOutOfSightOffset = 0.0f;
        }

        /// <summary>
        /// Drops the body, constraint and focus callback, so LoadCollisionContent must run again
        /// before the crate is used.
        /// </summary>
        public void Unload()
        {
            IsActive = false;
            CollisionManager.Instance.Collision.CollisionDetected -= collisionDetectionHandler;

            if (attachedToGlider)
            {
                CollisionManager.Instance.RemoveConstraint(attachedCrateConstraint);
            }

            if (bodyInWorld)
            {
                CollisionManager.Instance.RemoveRigidBody(body);
            }

            body = null;
            attachedCrateConstraint = null;
            focusPositionDelegate = null;
        }

        // The outer matrix will include the gliders scale which is not what we want here
        // The other jitter units are in scaled down units, this one is just set as is
        public void Attach(RigidBody gliderBody, Matrix transform)
        {
            // Snaps the body to the carry pose, activates it, adds it to the world, then adds the
            // constraint with anchors recomputed from this transform.
            visible = true;
            LowerOutOfSightOffset = 0.0f;

            // Mass is reset because platform contacts may have raised it as high as
            // MAX_CRATE_MASS.
            body.Mass = START_CRATE_MASS;

            body.SetPositionAndOrientation(
                Fentato.Engine.Conversion.ToJitterVector((transform.Translation + (transform.Down * ATTACHED_CRATE_VERTICAL_OFFSET) + (transform.Forward * ATTACHED_CRATE_FORWARD_OFFSET)) * AvaGlide.COLLISION_SCALE),
                Fentato.Engine.Conversion.ToJitterMatrix(transform)
                );
            
            // IsActive also makes the body non-static and subscribes the collision handler before
            // the body enters the world.
            IsActive = true;
            CollisionManager.Instance.AddRigidBody(body);
            bodyInWorld = true;
            delivered = false;

            // Anchor on the glider body: CRATE_SIZE up and half CRATE_SIZE backward in its local
            // frame, so up 4 and back 2 before scaling.
            attachedCrateConstraint.LocalAnchor1 = 
                (JVector.Up * CRATE_SIZE + JVector.Backward * CRATE_SIZE * 0.5f) * AvaGlide.COLLISION_SCALE; 
            
            // Anchor on the crate: half of each carry offset along this transform's axes, 1 unit
            // along Down and -1 along Forward before scaling.
            attachedCrateConstraint.LocalAnchor2 = 
                Fentato.Engine.Conversion.ToJitterVector((transform.Down * ATTACHED_CRATE_VERTICAL_OFFSET * 0.5f + transform.Forward * ATTACHED_CRATE_FORWARD_OFFSET * 0.5f) * AvaGlide.COLLISION_SCALE); 

            CollisionManager.Instance.AddConstraint(attachedCrateConstraint);

            attachedToGlider = true;
        }

        /// <summary>
        /// Releases with no throw, using the crate's own orientation and world-space position as
        /// the glider pose, so the crate moves 2.8 units along its own Down axis and 2 units behind
        /// its own Forward from where it was.
        /// </summary>
        public bool Release()
        {
            Matrix orientation = Fentato.Engine.Conversion.ToXNAMatrix(body.Orientation);
            orientation.Translation = Fentato.Engine.Conversion.ToXNAVector(body.Position * AvaGlide.INV_COLLISION_SCALE);
            return Release(orientation, Vector3.Zero);
        }

        /// <summary>
        /// Only if RemoveConstraint returns true is the crate moved along the pose's Down and
        /// Forward axes, given the scaled velocity and push, and marked as detached; otherwise it
        /// returns false and nothing changes.
        /// </summary>
        public bool Release(Matrix gliderTransform, Vector3 velocity)
        {
            if (CollisionManager.Instance.RemoveConstraint(attachedCrateConstraint))
            {
                Vector3 releaseTranslation = gliderTransform.Translation + (gliderTransform.Down * ATTACHED_CRATE_VERTICAL_OFFSET) + (gliderTransform.Forward * ATTACHED_CRATE_FORWARD_OFFSET);

                // Adds another 40% of the vertical offset, 0.8 units, along Down, for 2.8 in
                // total.
                releaseTranslation += gliderTransform.Down * (ATTACHED_CRATE_VERTICAL_OFFSET * 0.4f);

                // Spin is cleared so the crate leaves with the glider's orientation and no
                // rotation.
                body.AngularVelocity = JVector.Zero;

                body.SetPositionAndOrientation(
                    Fentato.Engine.Conversion.ToJitterVector(releaseTranslation * AvaGlide.COLLISION_SCALE),
                    Fentato.Engine.Conversion.ToJitterMatrix(gliderTransform)
               );

                body.LinearVelocity = Fentato.Engine.Conversion.ToJitterVector(velocity * RELEASE_VELOCITY_FACTOR * AvaGlide.COLLISION_SCALE);
                body.AddForce(Fentato.Engine.Conversion.ToJitterVector(velocity * RELEASE_PUSH_FORCE * AvaGlide.COLLISION_SCALE));

                attachedToGlider = false;

                // The sound is placed at the world-unit release position, before scaling.
                SoundManager.Instance.PlayCue("CrateRelease", releaseTranslation, Vector3.Zero);

                return true;
            }

            return false;
        }

        public static float CRATE_DELIVERY_SPEED_SQUARED = 0.8f;
        public static float CRATE_DELIVERY_ANGULAR_SPEED_SQUARED = 0.8f;

        /// <summary>
        /// Receives every collision the manager reports and keeps only pairs that involve this
        /// crate; while the crate is carried, all of them are ignored.
        /// </summary>
        void Collision_CollisionDetected(RigidBody body1, RigidBody body2, JVector point1, JVector point2, JVector normal, float penetration)
        {
            // Check the body1 and body2 vs this body
            if (body1 == this.body || body2 == this.body)
            {
                if (!attachedToGlider)
                {
                    RigidBody otherBody = body1;
                    if (this.body == body1) otherBody = body2;

                    // Untagged bodies are skipped because the tag is cast to int below.
                    if (otherBody.Tag != null)
                    {
                        // Any contact other than platform or terrain undoes a delivery and
                        // reactivates the crate; this runs before the glider check, so touching
                        // the glider counts too.
                        if ((int)otherBody.Tag != CollisionTag.Platform &&
                            (int)otherBody.Tag != CollisionTag.Terrain)
                        {
                            if (Delivered)
                            {
                                Delivered = false;
                                IsActive = true;
                            }
                        }

                        // Ignore the glider
                        if ((int)otherBody.Tag == CollisionTag.Glider)
                        {
                            return;
                        }

                        if ((int)otherBody.Tag == CollisionTag.Platform)
                        {
                            hitPlatform = true;
                        }

                        // A sound plays only once the cooldown has run out and the squared speed,
                        // times INV_COLLISION_SCALE, exceeds 100.
                        if (collisionSoundTime <= 0.0f)
                        {
                            float magnitude = body.LinearVelocity.LengthSquared() * AvaGlide.INV_COLLISION_SCALE;
                            if (magnitude > 10.0f * 10.0f)
                            {
                                // Uses the contact point that belongs to this crate's side of the
                                // pair.
                                if (this.body == body1)
                                {
                                    SoundManager.Instance.PlayCue("CrateCollide", Fentato.Engine.Conversion.ToXNAVector(point1));
                                }
                                else
                                {
                                    SoundManager.Instance.PlayCue("CrateCollide", Fentato.Engine.Conversion.ToXNAVector(point2));
                                }

                                collisionSoundTime = TIME_BETWEEN_COLLISION_SOUNDS;
                            }
                        }
                    }
                }
            }
        }

        public void RemoveBodyFromWorld()
        {
            if (bodyInWorld)
            {
                CollisionManager.Instance.RemoveRigidBody(body);
                bodyInWorld = false;
            }
        }

        public void Hide()
        {
            visible = false;
        }

        public void Update(GameTime gameTime, Matrix gliderTransform)
        {
            // Invisible crates are skipped entirely, so their sound timer, gravity and platform
            // handling stay frozen.
            if (!Visible) return;
            collisionSoundTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (attachedToGlider)
            {
                // While carried, the body is also snapped to the carry pose each frame, on top of
                // the constraint.
                body.SetPositionAndOrientation(
                    Fentato.Engine.Conversion.ToJitterVector((gliderTransform.Translation + (gliderTransform.Down * ATTACHED_CRATE_VERTICAL_OFFSET) + (gliderTransform.Forward * ATTACHED_CRATE_FORWARD_OFFSET)) * AvaGlide.COLLISION_SCALE),
                    Fentato.Engine.Conversion.ToJitterMatrix(gliderTransform)
                );
            }

            if (hitPlatform)
            {
                // A delivered crate that is still active is held at deliveryPosition with zero
                // velocity on every Update that follows a platform contact.
                if (Delivered)
                {
                    if (body.IsActive)
                    {
                        body.Position = Fentato.Engine.Conversion.ToJitterVector(deliveryPosition);
                        body.LinearVelocity = JVector.Zero;
                        body.AngularVelocity = JVector.Zero;
                    }                    
                }
                else
                {
                    // Dampen velocity while on the platform
                    body.LinearVelocity *= 0.85f;
                    // A factor of 0.85 per Update leaves about 20% of the speed after 10
                    // consecutive Updates with platform contact.
                    body.AngularVelocity *= 0.85f;

                    // Increase the mass (so they remain anchored on the platform)
                    if (body.Mass < MAX_CRATE_MASS)
                    {
                        body.Mass += CRATE_MASS_INCREASE_ON_PLATFORM_IMPACT;
                    }
                }
            }

            // Count down the inactive timer while asleep
            if (body.IsStatic && Visible)
            {
                inactiveTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (inactiveTime <= 0.0f)
                {
                    // Once hidden, later Updates return at the first line.
                    visible = false;

                    if (bodyInWorld)
                    {
                        CollisionManager.Instance.RemoveRigidBody(body);
                        bodyInWorld = false;
                    }
                }
            }

            // Delivered crates get no extra gravity, which together with the pinning above keeps
            // them still.
            if (!Delivered)
            {
                // Weight them
                body.AddForce(new JVector(0.0f, -9.81f * body.Mass * GRAVITY_FOR_CRATES_FACTOR * AvaGlide.COLLISION_SCALE, 0.0f));
            }

            // Cleared so the next Update sees only contacts reported after this point.
            hitPlatform = false;
        }

        public Matrix GetBodyTransform()
        {
            // An invisible crate gets a zero-scale matrix, collapsing the drawn crate to a point.
            if (!visible)
            {
                return Matrix.CreateScale(0.0f);
            }

            Matrix transform = Fentato.Engine.Conversion.ToXNAMatrix(body.Orientation);
            transform *= Matrix.CreateScale(CRATE_SIZE);
            // Back in world units, then shifted along Y by LowerOutOfSightOffset.
            transform.Translation = Fentato.Engine.Conversion.ToXNAVector(body.Position * AvaGlide.INV_COLLISION_SCALE);

            transform.Translation = transform.Translation + new Vector3(0.0f, LowerOutOfSightOffset, 0.0f);
            return transform;
        }

        public Vector3 GetPosition()
        {
            // Same world-space point as the translation in GetBodyTransform; this is what
            // FocusPositionDelegate returns.
            return Fentato.Engine.Conversion.ToXNAVector(body.Position) * AvaGlide.INV_COLLISION_SCALE + new Vector3(0.0f, LowerOutOfSightOffset, 0.0f);
        }

        // Called along with SetPosition before an explicit spawn
        public void OrientFlat(float height)
        {
            // Snaps the rotation to an axis-aligned pose: the first and second rows each become
            // the signed world axis of their largest-magnitude component, and the third row is
            // their cross product.
            JMatrix orientation = body.Orientation;

            // For a first row (0.9, 0.3, -0.1) and second row (-0.2, 0.95, 0.1) the result is
            // facing (1,0,0), up (0,1,0) and third row (1,0,0)×(0,1,0) = (0,0,1).
            JVector newFacing = JVector.Zero;
            JVector newUp = JVector.Zero;

            // Set the "facing" vector
            if (Math.Abs(orientation.M11) > Math.Abs(orientation.M12) && Math.Abs(orientation.M11) > Math.Abs(orientation.M13))
            {
                if (orientation.M11 > 0.0f)
                {
                    newFacing.X = 1.0f;
                }
                else
                {
                    newFacing.X = -1.0f;
                }
            }
            else if (Math.Abs(orientation.M12) > Math.Abs(orientation.M11) && Math.Abs(orientation.M12) > Math.Abs(orientation.M13))
            {
                if (orientation.M12 > 0.0f)
                {
                    newFacing.Y = 1.0f;
                }
                else
                {
                    newFacing.Y = -1.0f;
                }
            }
            else if (Math.Abs(orientation.M13) > Math.Abs(orientation.M11) && Math.Abs(orientation.M13) > Math.Abs(orientation.M12))
            {
                if (orientation.M13 > 0.0f)
                {
                    newFacing.Z = 1.0f;
                }
                else
                {
                    newFacing.Z = -1.0f;
                }
            }

            // Set the up vector
            if (Math.Abs(orientation.M21) > Math.Abs(orientation.M22) && Math.Abs(orientation.M21) > Math.Abs(orientation.M23))
            {
                if (orientation.M21 > 0.0f)
                {
                    newUp.X = 1.0f;
                }
                else
                {
                    newUp.X = -1.0f;
                }
            }
            else if (Math.Abs(orientation.M22) > Math.Abs(orientation.M21) && Math.Abs(orientation.M22) > Math.Abs(orientation.M23))
            {
                if (orientation.M22 > 0.0f)
                {
                    newUp.Y = 1.0f;
                }
                else
                {
                    newUp.Y = -1.0f;
                }
            }
            else if (Math.Abs(orientation.M23) > Math.Abs(orientation.M21) && Math.Abs(orientation.M23) > Math.Abs(orientation.M22))
            {
                if (orientation.M23 > 0.0f)
                {
                    newUp.Z = 1.0f;
                }
                else
                {
                    newUp.Z = -1.0f;
                }
            }

            // Cross the two to get the left ('down' basically if it was facing platform-wards)
            JVector newLeft = JVector.Cross(newFacing, newUp);

            // Reassign to rotation
            orientation.M11 = newFacing.X;
            orientation.M12 = newFacing.Y;
            orientation.M13 = newFacing.Z;

            orientation.M21 = newUp.X;
            orientation.M22 = newUp.Y;
            orientation.M23 = newUp.Z;

            orientation.M31 = newLeft.X;
            orientation.M32 = newLeft.Y;
            orientation.M33 = newLeft.Z;

            body.Orientation = orientation;
            JVector position = body.Position;
            // height goes straight into the physics position, so it is in physics units, not world
            // units.
            position.Y = height;
            body.Position = position;
        }

        /// <summary>
        /// Added to Y only in GetBodyTransform and GetPosition and never moves the physics body;
        /// the constructor, Reset and Attach set it back to zero.
        /// </summary>
        public float LowerOutOfSightOffset;
    }
}
