// Stand-in for DPSF (Dynamic Particle System Framework): how a particle system manages its pool
// of particles.

namespace DPSF
{
    /// <summary>
    /// How a particle system's particle pool is managed.
    /// </summary>
    public enum AutoMemoryManagerModes
    {
        /// <summary>
        /// The pool keeps the number of particles allocated at initialization.
        /// </summary>
        Disabled,

        /// <summary>
        /// The pool grows as needed, up to the maximum number of particles.
        /// </summary>
        Automatic,

        /// <summary>
        /// Same as Disabled.
        /// </summary>
        None
    }

    /// <summary>
    /// Settings of a particle system's pool management.
    /// </summary>
    public class AutoMemoryManagerSettings
    {
        /// <summary>
        /// Gets or sets how the pool is managed.
        /// </summary>
        public AutoMemoryManagerModes MemoryManagementMode { get; set; }
    }
}
