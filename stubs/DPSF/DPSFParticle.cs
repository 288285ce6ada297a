// Stand-in for DPSF (Dynamic Particle System Framework): the base particle class. Written from
// the game's particle types, which derive from it and extend Reset/CopyFrom.

namespace DPSF
{
    /// <summary>
    /// Base class of every particle. Holds the particle's age and lifetime; derived particle types
    /// add their own data and must extend Reset and CopyFrom.
    /// </summary>
    public class DPSFParticle
    {
        #region Fields

        private float lifetime;

        /// <summary>
        /// Seconds the particle has been alive; advanced by the owning particle system.
        /// </summary>
        internal float elapsedTime;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets how many seconds the particle lives. An event may change it during an
        /// update; the particle is removed on the first update where its age reaches it.
        /// </summary>
        public float Lifetime
        {
            get { return lifetime; }
            set { lifetime = value; }
        }

        /// <summary>
        /// Gets how many seconds the particle has been alive.
        /// </summary>
        public float ElapsedTime
        {
            get { return elapsedTime; }
        }

        /// <summary>
        /// Gets the particle's age as a fraction of its lifetime (0 when born, 1 when it dies).
        /// It is worked out on each read, so it follows a Lifetime changed earlier in the same
        /// update.
        /// </summary>
        public float NormalizedElapsedTime
        {
            get
            {
                if (lifetime <= 0.0f)
                {
                    return 1.0f;
                }

                return elapsedTime / lifetime;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes the particle fresh so it can be reused. Called before a particle is initialized.
        /// </summary>
        public virtual void Reset()
        {
            lifetime = 0.0f;
            elapsedTime = 0.0f;
        }

        /// <summary>
        /// Copies the given particle's data into this particle.
        /// </summary>
        /// <param name="ParticleToCopy">The particle to copy from.</param>
        public virtual void CopyFrom(DPSFParticle ParticleToCopy)
        {
            lifetime = ParticleToCopy.lifetime;
            elapsedTime = ParticleToCopy.elapsedTime;
        }

        #endregion
    }
}
