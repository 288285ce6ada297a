// Stand-in for CustomAvatarAnimation (the XNA custom avatar animation sample): the animation data
// loaded with Content.Load<CustomAvatarAnimationData>. It has no reader of its own: MonoGame's
// reflective reader fills it from an .xnb that mgcb's XmlImporter builds from an XML file.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// A named avatar animation: its length and its key frames.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        #region Properties

        /// <summary>
        /// Gets the name of the animation.
        /// </summary>
        [ContentSerializer]
        public string Name { get; private set; }

        /// <summary>
        /// Gets the length of the animation.
        /// </summary>
        [ContentSerializer]
        public TimeSpan Length { get; private set; }

        /// <summary>
        /// Gets the key frames of the animation, in time order.
        /// </summary>
        [ContentSerializer]
        public List<Keyframe> Keyframes { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates empty animation data, filled in when loaded from content.
        /// </summary>
        private CustomAvatarAnimationData()
        {
        }

        #endregion
    }
}
