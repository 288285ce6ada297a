using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// The crashed pilot's fall. Start takes the pose, world transform and velocity at the crash;
    /// Update then carries the held pose along under gravity. Pilot keeps the ragdoll switched off
    /// (doRagdoll), so it is only built when that is turned on.
    /// </summary>
    class AvatarRagdoll
    {
        /// <summary>
        /// Same acceleration as the glider's gravity.
        /// </summary>
        private const float GRAVITY = 24.525f;

        private AvatarRenderer avatarRenderer;
        private Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];
        private ReadOnlyCollection<Matrix> boneTransforms;
        private Matrix world = Matrix.Identity;
        private Vector3 velocity;

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransforms; }
        }

        public AvatarRagdoll(AvatarRenderer avatarRenderer)
        {
            this.avatarRenderer = avatarRenderer;
            boneTransforms = new ReadOnlyCollection<Matrix>(bones);
            Reset();
        }

        /// <summary>
        /// The fall needs nothing prepared beyond the constructor.
        /// </summary>
        public void Initialise()
        {
        }

        public void Reset()
        {
            for (int i = 0; i < bones.Length; ++i)
            {
                bones[i] = Matrix.Identity;
            }
            velocity = Vector3.Zero;
        }

        public void Start(ReadOnlyCollection<Matrix> startBones, Matrix startWorld, Vector3 startVelocity)
        {
            for (int i = 0; i < bones.Length && i < startBones.Count; ++i)
            {
                bones[i] = startBones[i];
            }
            world = startWorld;
            velocity = startVelocity;
        }

        /// <summary>
        /// Moves the pilot on by one step of its fall and returns its new world transform.
        /// </summary>
        public Matrix Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            velocity.Y -= GRAVITY * dt;
            world.Translation += velocity * dt;
            return world;
        }
    }
}
