using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Fentato.Engine;

namespace DPSF.ParticleSystems
{
    /// <summary>
    /// Particle data for the thermal effect. Any field added here must also be cleared in Reset and
    /// copied in CopyFrom, or a recycled particle keeps stale values.
    /// </summary>
    class ThermalParticle : DPSFParticle
    {
        // Variables
        public Vector3 Position;
        public Vector3 Velocity;
        public float Size;
        public float Rotation;
        public float RotationalVelocity;
        public float Transparency;
        public float EndTransparency;

        // Constructors
        public ThermalParticle()
        {

        }

        /// <summary>
        /// Resets all the Particle Options of the Particle.
        /// </summary>
        public override void Reset()
        {
            // Call the base function
            base.Reset();

            // Reset everything
            Position = Vector3.Zero;
            // Zero everything so a particle reused from the pool starts with no leftover motion,
            // spin or fade.
            Velocity = Vector3.Zero;
            Size = 0.0f;
            Rotation = 0.0f;
            RotationalVelocity = 0.0f;
            Transparency = 0.0f;
            EndTransparency = 0.0f;
        }

        /// <summary>
        /// Copies all the Particle Options from the desired Particle.
        /// </summary>
        /// <param name="ParticleToCopy">The Particle to copy all the Particle Options from.</param>
        public override void CopyFrom(DPSFParticle ParticleToCopy)
        {
            // Cast as the Particle Type we need
            ThermalParticle Particle = (ThermalParticle)ParticleToCopy;

            // Copy the base variables
            base.CopyFrom(Particle);

            // Copy the rest
            Position = Particle.Position;
            // The cast above throws if given a particle of another type, so copy only between
            // ThermalParticles.
            Velocity = Particle.Velocity;
            Size = Particle.Size;
            Rotation = Particle.Rotation;
            RotationalVelocity = Particle.RotationalVelocity;
            Transparency = Particle.Transparency;
            EndTransparency = Particle.EndTransparency;
        }
    }
}
