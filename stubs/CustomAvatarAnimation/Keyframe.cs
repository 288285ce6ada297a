// Stand-in for CustomAvatarAnimation (the XNA custom avatar animation sample): one key frame of
// an avatar animation, loaded from content as part of CustomAvatarAnimationData.

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// The transform of one avatar bone from a point in time of an animation.
    /// </summary>
    public class Keyframe
    {
        #region Properties

        /// <summary>
        /// Gets the index of the bone this key frame moves.
        /// </summary>
        [ContentSerializer]
        public int Bone { get; private set; }

        /// <summary>
        /// Gets the time from the start of the animation at which the key frame applies.
        /// </summary>
        [ContentSerializer]
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// Gets the bone's transform from this time on.
        /// </summary>
        [ContentSerializer]
        public Matrix Transform { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an empty key frame, filled in when loaded from content.
        /// </summary>
        private Keyframe()
        {
        }

        #endregion
    }
}
