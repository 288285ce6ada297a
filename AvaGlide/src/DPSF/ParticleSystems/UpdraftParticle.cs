/*
 * Per-particle state for an updraft effect: position, velocity, a start and end size with the
 * current size, rotation with its speed, and transparency. Reset zeroes every field and CopyFrom
 * duplicates every field from another particle, each after calling the base version so inherited
 * state is handled the same way.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DPSF.ParticleSystems
{
    class UpdraftParticle : DPSF.DPSFParticle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public float StartSize;
        public float EndSize;
        public float Size;
        public float Rotation;
        public float RotationalVelocity;
        public float Transparency;

        public override void Reset()
        {
            base.Reset();

            this.Position = new Vector3(0, 0, 0);
            this.Velocity = new Vector3(0, 0, 0);
            this.StartSize = 0;
            this.EndSize = 0;
            this.Size = 0;
            this.Rotation = 0;
            this.RotationalVelocity = 0;
            this.Transparency = 0;
        }

        public override void CopyFrom(DPSF.DPSFParticle ParticleToCopy)
        {
            // The cast throws InvalidCastException if the particle passed in is not an
            // UpdraftParticle.
            UpdraftParticle CopyFromParticle = (UpdraftParticle)ParticleToCopy;
            base.CopyFrom(CopyFromParticle);

            this.Position = CopyFromParticle.Position;
            this.Velocity = CopyFromParticle.Velocity;
            this.StartSize = CopyFromParticle.StartSize;
            this.EndSize = CopyFromParticle.EndSize;
            this.Size = CopyFromParticle.Size;
            this.Rotation = CopyFromParticle.Rotation;
            this.RotationalVelocity = CopyFromParticle.RotationalVelocity;
            this.Transparency = CopyFromParticle.Transparency;
        }
    }
}
