using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// Hand IK for the avatar pilot over a chain of avatar bone indices, listed from the hand up
    /// toward the body. Pilot builds one per hand but keeps IK switched off (doIK), so Update
    /// leaves the animated pose as it is.
    /// </summary>
    class IKAnimator
    {
        private List<int> boneChain;
        private AvatarRenderer avatarRenderer;

        public IKAnimator(List<int> boneChain, AvatarRenderer avatarRenderer)
        {
            this.boneChain = boneChain;
            this.avatarRenderer = avatarRenderer;
        }

        /// <summary>
        /// Called with the editable bone transforms and the hand target; the pose is left unchanged.
        /// </summary>
        public void Update(Matrix[] bones, Vector3 target)
        {
        }
    }
}
