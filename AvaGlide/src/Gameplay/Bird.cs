/*
 * Animates one instanced bird flying a circle of fixed radius around a centre point, with its
 * height, speed, pitch and roll drifting randomly within fixed limits. The constructor seeds a
 * random starting state. UpdateTransform turns yaw, height, pitch and roll into the world matrix
 * and the velocity, and Update repeats this each frame. Birds farther than 1750 units from the
 * nearest camera are not updated at all, and a positional sound cue plays at random intervals only
 * within 550 units. The instance indices are only stored and exposed here.
 */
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
    /// A bird circling around a centre of flight.
    /// </summary>
    class Bird
    {
        #region Constants
        private const float UPDATE_MAX_DISTANCE_TO_CAMERA_SQUARED = 1750.0f * 1750.0f;
        private const float SOUND_MAX_DISTANCE_TO_CAMERA_SQUARED = 550.0f * 550.0f;
        private const float ROLL_VARIANCE = 0.002f;
        private const float MAX_ROLL = 0.1f;
        private const float PITCH_VARIANCE = 0.002f;
        private const float MAX_PITCH = 0.16f;
        private const float HEIGHT_VARIATION = 15f;
        private const float BIRD_HEIGHT_VARIANCE_RATE = 0.75f;
        private const float MIN_SPEED = 2f;
        private const float MAX_SPEED = 4f;
        private const float SPEED_VARIANCE = 0.1f;
        private const float MIN_TIME_BETWEEN_SOUND = 12f;
        private const float MAX_TIME_BETWEEN_SOUND = 48f;
        #endregion

        private Matrix transform;
        private Vector3 centreOfFlight;
        private Vector3 velocity;
        private float timeVariant;
        private float flightRadius;
        private float yaw;
        private float pitch;
        private float roll;
        private float startHeight;
        private float height;
        private float speed;
        private int instanceContainerIndex;
        private int instanceIndex;
        private float flightDirection;

        // GetSoundPositionCallback and GetSoundVelocityCallback for sounds started from this class.
        private GetSoundPositionCallback getSoundPositionCallback;
        private GetSoundVelocityCallback getSoundVelocityCallback;

        private string soundName;

        public Matrix Transform
        {
            get
            {
                return transform;
            }
        }

        #region Callback functions
        /// <summary>
        /// Handed to the sound manager through a callback so a playing cue can follow the bird. The
        /// value is the model's heading scaled by speed, not a measured change in position.
        /// </summary>
        public Vector3 GetVelocity()
        {
            return velocity;
        }

        public Vector3 GetPosition()
        {
            return transform.Translation;
        }
        #endregion

        public int InstanceIndex
        {
            get
            {
                return instanceIndex;
            }
        }

        public int InstanceContainerIndex
        {
            get
            {
                return instanceContainerIndex;
            }
        }

        /// <summary>
        /// Countdown in seconds to the next cue. It only runs down while the bird is within sound
        /// range.
        /// </summary>
        private float nextSoundTime = -1.0f;
        /// <summary>
        /// Folded into every transform, so the model is drawn ten times larger. The transform's
        /// Forward vector also has length 10, which makes the velocity's magnitude ten times speed.
        /// </summary>
        private Matrix birdScale = Matrix.CreateScale(10.0f);

        public Bird(Vector3 centreOfFlight, float flightRadius, float startAngle, string soundName)
        {
            this.centreOfFlight = centreOfFlight;
            this.flightRadius = flightRadius;
            this.soundName = soundName;

            // Start at the given yaw.
            yaw = startAngle;

            // Now random a pitch and a roll.
            pitch = (float)PseudoRandom.NextDouble() * MAX_PITCH * 2.0f - MAX_PITCH;
            roll = (float)PseudoRandom.NextDouble() * MAX_ROLL * 2.0f - MAX_ROLL;

            // Starting (smooth) variation control in height.
            timeVariant = startAngle;

            // Start at a random height in a given range.
            startHeight = centreOfFlight.Y + ((float)PseudoRandom.NextDouble() *
                HEIGHT_VARIATION * 2.0f - HEIGHT_VARIATION);
            // Height stays between startHeight and startHeight + 15, and startHeight lies within
            // 15 of the centre's Y. Height can therefore range from centre.Y − 15 up to centre.Y +
            // 30.
            height = startHeight + ((float)Math.Sin(timeVariant) + 1.0f) * 0.5f
                * HEIGHT_VARIATION;

            // Start at a random speed in a given range.
            speed = MIN_SPEED + (float)PseudoRandom.NextDouble() * (MAX_SPEED - MIN_SPEED);

            // Set to +1 or −1 with equal odds. It sets the sign of the yaw step and of the bank,
            // and which way the model faces.
            flightDirection = 1.0f;
            if (PseudoRandom.NextDouble() > 0.5)
            {
                flightDirection = -1.0f;
            }

            // Builds the transform once so Transform and GetPosition are valid before the first
            // Update.
            UpdateTransform();

            nextSoundTime = PseudoRandom.Next(MIN_TIME_BETWEEN_SOUND, MAX_TIME_BETWEEN_SOUND);

            // Created once and passed with every cue, so the sound manager can keep querying the
            // bird's live position and velocity after a cue starts.
            getSoundPositionCallback = new GetSoundPositionCallback(GetPosition);
            getSoundVelocityCallback = new GetSoundVelocityCallback(GetVelocity);
        }

        /// <summary>
        /// Only stores the indices. Nothing in this class writes to the instance data, so the
        /// caller copies Transform there.
        /// </summary>
        public void SetInstanceIndices(int instanceContainerIndex, int instanceIndex)
        {
            this.instanceContainerIndex = instanceContainerIndex;
            this.instanceIndex = instanceIndex;
        }

        /// <summary>
        /// Update what the bird's doing this frame
        /// </summary>
        /// <param name="gameTime">GameTime for updates affected by speed</param>
        public void Update(GameTime gameTime, Vector3[] cameraPositions)
        {
            // Get the closest camera
            float minDistSq = float.MaxValue;
            // With an empty array, minDistSq stays float.MaxValue, so the overload below returns
            // without moving the bird.
            foreach (Vector3 position in cameraPositions)
            {
                float distanceToCameraSquared = (transform.Translation - position).LengthSquared();
                if (distanceToCameraSquared < minDistSq)
                {
                    minDistSq = distanceToCameraSquared;
                }
            }

            Update(gameTime, minDistSq);
        }

        public void Update(GameTime gameTime, float distanceToCameraSquared)
        {
            // Birds out of range freeze in place: their transform, their velocity and the sound
            // timer stay unchanged.
            if (distanceToCameraSquared > UPDATE_MAX_DISTANCE_TO_CAMERA_SQUARED)
            {
                return;
            }

            float lastHeight = height;

            // The phase advances by a random fraction of 0.75 radians per second, so the rise and
            // fall wanders irregularly instead of keeping a fixed period.
            timeVariant += (float)gameTime.ElapsedGameTime.TotalSeconds *
                BIRD_HEIGHT_VARIANCE_RATE * (float)PseudoRandom.NextDouble();
            height = startHeight + ((float)Math.Sin(timeVariant) + 1.0f) * 0.5f
                * HEIGHT_VARIATION;

            // Random walk of up to ±0.1 per update, held between 2 and 4.
            speed += (float)PseudoRandom.NextDouble() * SPEED_VARIANCE * 2.0f -
                SPEED_VARIANCE;
            speed = MathHelper.Clamp(speed, MIN_SPEED, MAX_SPEED);

            // Little speed issue here - flightRadius insufficiently deals with larger speeds.
            yaw += flightDirection * ((speed / flightRadius) * MAX_ROLL);

            // Pitch falls by 0.002 per update while the bird climbs and rises while it holds or
            // loses height, limited to ±0.16.
            if (height > lastHeight)
            {
                pitch -= PITCH_VARIANCE;
            }
            else
            {
                pitch += PITCH_VARIANCE;
            }
            pitch = MathHelper.Clamp(pitch, -MAX_PITCH, MAX_PITCH);

            roll += (float)PseudoRandom.NextDouble() * ROLL_VARIANCE * 2.0f -
                ROLL_VARIANCE;
            // The clamp runs before the bank is subtracted, so the stored roll settles after the
            // first update. For flightDirection 1 it is clamped to −0.1 and then banked to −0.25
            // every frame, whatever the random drift; for −1 it settles at +0.25.
            roll = MathHelper.Clamp(roll, -MAX_ROLL, MAX_ROLL);

            // Add on bank as flying.
            roll -= flightDirection * 0.15f;

            // Rebuilt after every angle and the height have changed, so the cue below gets the
            // current position and velocity.
            UpdateTransform();

            // The timer only counts down inside 550 units, so time spent farther away does not
            // bring the next call closer.
            if (distanceToCameraSquared <= SOUND_MAX_DISTANCE_TO_CAMERA_SQUARED)
            {
                nextSoundTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (nextSoundTime <= 0.0f)
                {
                    // A new interval is drawn from the 12 and 48 second limits before the cue
                    // plays.
                    nextSoundTime = PseudoRandom.Next(MIN_TIME_BETWEEN_SOUND,
                        MAX_TIME_BETWEEN_SOUND);
                    SoundManager.Instance.PlayCue(soundName, transform.Translation, velocity,
                        getSoundPositionCallback, getSoundVelocityCallback);
                }
            }
        }

        private void UpdateTransform()
        {
            // Only X and Z of the centre are used; Y is replaced by the current height below.
            Vector3 pos = centreOfFlight;

            // 1) Add 90 degrees to the yaw.
            float angle = yaw + (float)(Math.PI * 0.5);

            // 2) Add 180 degrees if the bird is flying clockwise.
            if (flightDirection > 0.0f)
            {
                // Yaw plus a quarter turn points the model perpendicular to its radius, along the
                // circle. The extra half turn flips that heading for the other flight direction.
                angle += (float)Math.PI;
            }

            // 3) Create Roll, Pitch and Yaw transform without translation.
            transform = birdScale * Matrix.CreateFromYawPitchRoll(angle, pitch, roll);

            // Hard translate.
            transform.Translation = Matrix.CreateRotationY(yaw).Forward * flightRadius;
            // The translation is assigned after the rotation and replaces the matrix's translation
            // row. It is an offset of flightRadius along the yaw-rotated forward axis, added to
            // the centre with Y set to the height.
            pos.Y = height;
            transform.Translation += pos;

            // Update the velocity to the current forward vector.
            velocity = transform.Forward * speed;
        }
    }
}
