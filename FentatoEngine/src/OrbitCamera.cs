using System;
using System.Linq;

using Microsoft.Xna.Framework;

namespace Fentato.Engine {
    /// <summary>
    /// The camera's position is owned by the physics body. Each update steers the body's velocity
    /// toward a point on the orbit and lets physics resolve terrain contact.
    /// </summary>
    public class OrbitCamera : BaseCamera {
        public enum RotateDirection {
            Clockwise = -1,
            None = 0,
            CounterClockwise = 1
        }

        // for camera collision calculations
        const float SEARCH_CLEAR_SPACE_TIME_STEP = 0.1f;
        /// <summary>
        /// The loop runs i = 0..32, so up to 33 samples spaced 0.1 s apart, spanning 3.3 s of orbit
        /// time.
        /// </summary>
        const int MAX_CLEAR_SPACE_SEARCH_ITERATIONS = 32; // make sure we don't search forever

        // used to slow down velocity for audio
        const float VELOCITY_DAMPER_FOR_AUDIO = 0.1618f;

        // when a collision occurs seek away from the collision
        const float COLLISION_AVOIDANCE_SPEED_FACTOR = 0.2f;
        const float MAX_SPEED = 115f;

        // lerp velocity after a collision to have smooth transition back to normal orbit
        #region Lerping Variables
        const float LERP_VELOCITY_CHANGE_AFTER_COLLISION = 0.01f;
        /// <summary>
        /// After a collision currentVelocityLerp restarts at 0 and grows 0.01 per update. It takes
        /// 100 updates to track the orbit fully again, about 1.7 s at 60 updates per second.
        /// </summary>
        const float LERP_COLLISION_VELOCITY = 0.6f;
        float currentVelocityLerp = 1f;
        #endregion

        // keeps track of this camera's timer
        float revolutionTimer = 0f;
        /// <summary>
        /// Seconds per full revolution; the angle is timer / orbitTime * 2Pi. With 60, timer 15
        /// gives a quarter turn. Unlike the variance times, it is never clamped, so 0 divides by
        /// zero.
        /// </summary>
        float orbitTime = 60f;
        RotateDirection orbitDirection = RotateDirection.Clockwise;
        /// <summary>
        /// Variance times are divisors inside sin(timer / T), so each period is 2Pi * T seconds; T
        /// = 3 gives about 18.85 s.
        /// </summary>
        Vector3 orbitAxis = Vector3.Up, orbitOrigin = Vector3.Zero, orbitOriginVariance = Vector3.Zero, orbitOriginVarianceTime = Vector3.One;
        Vector3 orbitRadius = new Vector3(0f, 0f, 100f), orbitRadiusVariance = Vector3.Zero, orbitRadiusVarianceTime = Vector3.One;
        Vector3 lookOffset = Vector3.Zero, lookOffsetVariance = Vector3.Zero, lookOffsetVarianceTime = Vector3.One;

        /// <summary>
        /// Creates the physics body with tag 0, so the collision manager must exist before
        /// construction. position and target are placeholders until CalculateStartPosition runs.
        /// </summary>
        public OrbitCamera(Vector3 orbitAxis, Vector3 orbitOrigin, Vector3 orbitRadius, Vector3 lookOffset, float orbitTime, float collisionScale) {
            this.orbitTime = orbitTime;
            this.orbitAxis = orbitAxis;
            this.orbitOrigin = orbitOrigin;
            this.orbitRadius = orbitRadius;
            this.lookOffset = lookOffset;
            revolutionTimer = 0f;
            position = orbitOrigin;
            target = lookOffset;

            // audio uses the damped orbit velocity
            getVelocityCallback = new GetSoundVelocityCallback(this.GetOrbitVelocity);

            base.LoadCollisionContent(0, collisionScale);
        }

        public float OrbitTime {
            get { return orbitTime; }
            set { orbitTime = value; }
        }

        public RotateDirection OrbitDirection {
            get { return orbitDirection; }
            set { orbitDirection = value; }
        }

        public Vector3 OrbitAxis {
            get { return orbitAxis; }
            set { orbitAxis = value; }
        }

        public Vector3 OrbitOrigin {
            get { return orbitOrigin; }
            set { orbitOrigin = value; }
        }

        public Vector3 OrbitOriginVariance {
            get { return orbitOriginVariance; }
            set { orbitOriginVariance = value; }
        }

        public Vector3 OrbitOriginVarianceTime {
            get { return orbitOriginVarianceTime; }
            set {
                orbitOriginVarianceTime = value;
                // make sure we are not generating NaN's via dividing by 0 
                if (orbitOriginVarianceTime.X < 1f) orbitOriginVarianceTime.X = 1f;
                if (orbitOriginVarianceTime.Y < 1f) orbitOriginVarianceTime.Y = 1f;
                if (orbitOriginVarianceTime.Z < 1f) orbitOriginVarianceTime.Z = 1f;
            }
        }

        public Vector3 OrbitRadius {
            get { return orbitRadius; }
            set { orbitRadius = value; }
        }

        public Vector3 OrbitRadiusVariance {
            get { return orbitRadiusVariance; }
            set { orbitRadiusVariance = value; }
        }

        public Vector3 OrbitRadiusVarianceTime {
            get { return orbitRadiusVarianceTime; }
            set {
                orbitRadiusVarianceTime = value;
                // make sure we are not generating NaN's via dividing by 0 
                if (orbitRadiusVarianceTime.X < 1f) orbitRadiusVarianceTime.X = 1f;
                if (orbitRadiusVarianceTime.Y < 1f) orbitRadiusVarianceTime.Y = 1f;
                if (orbitRadiusVarianceTime.Z < 1f) orbitRadiusVarianceTime.Z = 1f;
            }
        }

        public Vector3 LookOffset {
            get { return lookOffset; }
            set { lookOffset = value; }
        }

        public Vector3 LookOffsetVariance {
            get { return lookOffsetVariance; }
            set { lookOffsetVariance = value; }
        }

        public Vector3 LookOffsetVarianceTime {
            get { return lookOffsetVarianceTime; }
            set {
                lookOffsetVarianceTime = value;
                // make sure we are not generating NaN's via dividing by 0 
                if (lookOffsetVarianceTime.X < 1f) lookOffsetVarianceTime.X = 1f;
                if (lookOffsetVarianceTime.Y < 1f) lookOffsetVarianceTime.Y = 1f;
                if (lookOffsetVarianceTime.Z < 1f) lookOffsetVarianceTime.Z = 1f;
            }
        }

        /// <summary>
        /// <para>Manually update the camera's position</para>
        /// <para>Needed when we have multiple cameras because we have many in the level package state</para>
        /// <para>There can be up to 4 running at a time so only 1 is needed for the entire game</para>
        /// <para>MUST CALL AFTER LevelPackageState OR A CAMERA THAT FOLLOWS THIS CAMERA!</para>
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime) {
            // creating some type of circular orbit
            revolutionTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Reads where physics moved the body, converted back to world units, before steering
            // from it.
            position = Conversion.ToXNAVector(body.Position * (1f / collisionScale));

            Vector3 desiredPosition = Vector3.Zero;
            CalculateDesiredPositionAndTarget(revolutionTimer, out desiredPosition, out target);

            // lerp velocity back to normal so that we don't have this big jump back to the orbit we are trying to complete
            velocity = Vector3.Lerp(velocity, desiredPosition - position, currentVelocityLerp);
            currentVelocityLerp += LERP_VELOCITY_CHANGE_AFTER_COLLISION;
            if (currentVelocityLerp > 1f) currentVelocityLerp = 1f;

            float len;
            if (collided) {
                // so we are not stuck in terrain seek away from collisions
                // first see what the current length of the velocity vector is
                len = velocity.Length();
                // Keeps the same speed but bends 60% of the way toward straight up to lift the
                // camera off terrain. Resetting the lerp eases the return to the orbit.
                velocity = Vector3.Lerp(velocity, Vector3.Up * len, LERP_COLLISION_VELOCITY);
                currentVelocityLerp = 0f;
            }

            // limit velocity
            len = velocity.Length();
            // Keeps the direction and caps the length, e.g. a length of 230 becomes 115.
            if (len > MAX_SPEED) {
                velocity /= len;
                velocity *= MAX_SPEED;
            }

            // update camera's position via collisions and physics library
            body.LinearVelocity = Conversion.ToJitterVector(velocity * collisionScale);
            // make sure position is not below ground level
            if (position.Y < COLLISION_RADIUS) {
                position.Y = COLLISION_RADIUS;
            }

            // sync camera state with body
            body.Position = Conversion.ToJitterVector(position * collisionScale);

            // lock the up vector to the Up I guess?
            up = Vector3.Up;

            // run the normal camera update criteria
            base.Update(gameTime);
        }

        /// <summary>
        /// The desired point is the radius plus sine variance, rotated about orbitAxis by the orbit
        /// angle, then shifted by the varied origin. The target gets the same shift but no
        /// rotation. Example: radius (0,0,100), axis Up, orbitTime 60, CounterClockwise, timer 15
        /// gives (100,0,0) before the origin shift.
        /// </summary>
        private void CalculateDesiredPositionAndTarget(float timer, out Vector3 desiredPosition, out Vector3 nextTarget) {
            // create the circular transformations
            desiredPosition = new Vector3
            (
                orbitRadius.X + (orbitRadiusVariance.X * (float)Math.Sin(timer / orbitRadiusVarianceTime.X)), // e.g. X = 50 + (200 * sin(timer / 3)
                orbitRadius.Y + (orbitRadiusVariance.Y * (float)Math.Sin(timer / orbitRadiusVarianceTime.Y)),
                orbitRadius.Z + (orbitRadiusVariance.Z * (float)Math.Sin(timer / orbitRadiusVarianceTime.Z))
            );
            // rotate our desired position based off the angle we are in the orbit
            desiredPosition = Vector3.Transform(desiredPosition, Matrix.CreateFromAxisAngle(orbitAxis, (float)orbitDirection * (timer / orbitTime) * MathHelper.TwoPi));

            nextTarget = new Vector3
            (
                lookOffset.X + (lookOffsetVariance.X * (float)Math.Sin(timer / lookOffsetVarianceTime.X)),
                lookOffset.Y + (lookOffsetVariance.Y * (float)Math.Sin(timer / lookOffsetVarianceTime.Y)),
                lookOffset.Z + (lookOffsetVariance.Z * (float)Math.Sin(timer / lookOffsetVarianceTime.Z))
            );

            // update camera's origin variance
            Vector3 offsetOrigin = new Vector3
            (
                orbitOrigin.X + (orbitOriginVariance.X * (float)Math.Sin(timer / orbitOriginVarianceTime.X)),
                orbitOrigin.Y + (orbitOriginVariance.Y * (float)Math.Sin(timer / orbitOriginVarianceTime.Y)),
                orbitOrigin.Z + (orbitOriginVariance.Z * (float)Math.Sin(timer / orbitOriginVarianceTime.Z))
            );

            // recalculate the orbits with the camera's origin variance
            desiredPosition += offsetOrigin;
            nextTarget += offsetOrigin;
        }

        /// <summary>
        /// Starts at a random time in [0, orbitTime) and tries up to 33 orbit points. The first
        /// whose vertical distance to terrain, measured from the sphere's bottom, is below 9990 is
        /// used. If none passes, the camera stays at orbitOrigin with revolutionTimer 0.
        /// </summary>
        public void CalculateStartPosition() {
            // find a time in the orbit where the camera is over terrain
            float startTimer = (float)PseudoRandom.NextDouble() * orbitTime;
            revolutionTimer = 0f;
            position = orbitOrigin;
            target = lookOffset;

            // using rough calculations while the camera hasn't initialized itself fully
            for (int i = 0; i <= MAX_CLEAR_SPACE_SEARCH_ITERATIONS; ++i) {
                Vector3 desiredPosition = Vector3.Zero, nextTarget = Vector3.Zero;
                CalculateDesiredPositionAndTarget(startTimer, out desiredPosition, out nextTarget);

                // test from the bottom of the camera's collision sphere
                desiredPosition.Y -= COLLISION_RADIUS;

                if (CollisionManager.Instance.GetVerticalDistanceToTerrain(desiredPosition * collisionScale) < 9990f) {
                    // store values now that we are clear
                    position = desiredPosition;
                    position.Y += COLLISION_RADIUS;
                    target = nextTarget;
                    revolutionTimer = startTimer;
                    // The arguments, including i.ToString(), are still evaluated even though Trace
                    // writes nothing.
                    Trace.WriteLine("Took {0} iterations to find clear space for camera", i.ToString());
                    break;
                }

                startTimer += SEARCH_CLEAR_SPACE_TIME_STEP; // keep going around the circle until we find something available
            }

            // sync physics body with camera's position
            body.Position = Conversion.ToJitterVector(position * collisionScale);
            // Clearing velocity keeps the body from carrying old motion into the first update.
            velocity = Vector3.Zero;
            body.LinearVelocity = Conversion.ToJitterVector(velocity * collisionScale);
        }

        /// <summary>
        /// Example: a capped speed of 115 is reported to audio as about 18.6.
        /// </summary>
        public Vector3 GetOrbitVelocity() {
            // our velocity changes unnaturally when updating inside Update and are complex to try to calculate something
            // that is about the same so scale down the velocity?
            return velocity * VELOCITY_DAMPER_FOR_AUDIO;
        }
    }
}
