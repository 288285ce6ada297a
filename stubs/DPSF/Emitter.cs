// Stand-in for DPSF (Dynamic Particle System Framework): the particle emitter. It holds where the
// particles are born and works out how many to emit for the rate set.

using Microsoft.Xna.Framework;

namespace DPSF
{
    /// <summary>
    /// Position and velocity of an emitter.
    /// </summary>
    public class PositionData
    {
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// Gets or sets the velocity.
        /// </summary>
        public Vector3 Velocity { get; set; }
    }

    /// <summary>
    /// Orientation of an emitter.
    /// </summary>
    public class OrientationData
    {
        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        public Quaternion Orientation { get; set; }

        /// <summary>
        /// Creates orientation data facing the default direction (identity).
        /// </summary>
        public OrientationData()
        {
            Orientation = Quaternion.Identity;
        }
    }

    /// <summary>
    /// Emits particles at a set rate from a position and orientation.
    /// </summary>
    public class Emitter
    {
        #region Fields

        private PositionData positionData = new PositionData();
        private OrientationData orientationData = new OrientationData();
        private float particlesPerSecond;

        /// <summary>
        /// Part of a particle owed from earlier updates, carried so low rates still emit.
        /// </summary>
        private float particlesOwed;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the emitter's position and velocity.
        /// </summary>
        public PositionData PositionData
        {
            get { return positionData; }
        }

        /// <summary>
        /// Gets the emitter's orientation.
        /// </summary>
        public OrientationData OrientationData
        {
            get { return orientationData; }
        }

        /// <summary>
        /// Gets or sets how many particles are emitted each second. 0 stops emitting.
        /// </summary>
        public float ParticlesPerSecond
        {
            get { return particlesPerSecond; }
            set { particlesPerSecond = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns how many whole particles are due for the elapsed time, keeping the fraction
        /// for the next call.
        /// </summary>
        /// <param name="elapsedTimeInSeconds">Seconds since the last call.</param>
        internal int GetNumberOfParticlesToEmit(float elapsedTimeInSeconds)
        {
            if (particlesPerSecond <= 0.0f)
            {
                particlesOwed = 0.0f;
                return 0;
            }

            particlesOwed += particlesPerSecond * elapsedTimeInSeconds;
            int count = (int)particlesOwed;
            particlesOwed -= count;
            return count;
        }

        #endregion
    }
}
