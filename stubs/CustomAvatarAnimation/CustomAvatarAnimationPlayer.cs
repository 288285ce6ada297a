// Stand-in for CustomAvatarAnimation (the XNA custom avatar animation sample): plays an avatar
// animation's key frames and gives the avatar's bone transforms at the current time. Written from
// the engine's AvatarMultiBlendAnimation.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays an avatar animation: moves through its key frames as time passes and keeps the
    /// transform of every avatar bone.
    /// </summary>
    public class CustomAvatarAnimationPlayer
    {
        #region Constants

        /// <summary>
        /// The number of bones of an avatar.
        /// </summary>
        private const int BoneCount = 71;

        #endregion

        #region Fields

        private TimeSpan length;
        private List<Keyframe> keyframes;

        private TimeSpan currentPosition = TimeSpan.Zero;

        /// <summary>
        /// The index of the next key frame to apply.
        /// </summary>
        private int currentKeyframe;

        private Matrix[] boneTransforms = new Matrix[BoneCount];
        private ReadOnlyCollection<Matrix> boneTransformsReadOnly;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a player for an animation. Every bone starts at identity until a key frame
        /// moves it.
        /// </summary>
        /// <param name="name">The name of the animation.</param>
        /// <param name="length">The length of the animation.</param>
        /// <param name="keyframes">The key frames, in time order.</param>
        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            this.length = length;
            this.keyframes = keyframes;

            for (int i = 0; i < boneTransforms.Length; i++)
            {
                boneTransforms[i] = Matrix.Identity;
            }
            boneTransformsReadOnly = new ReadOnlyCollection<Matrix>(boneTransforms);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the time from the start of the animation. Setting it plays the key frames
        /// again from the start up to that time, so the bone transforms match it at once.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                currentKeyframe = 0;
                Update(TimeSpan.Zero, false);
            }
        }

        /// <summary>
        /// Gets the transform of every avatar bone at the current time.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransformsReadOnly; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Moves the animation on and applies every key frame up to the new time.
        /// </summary>
        /// <param name="timeSpan">How far to move the animation on.</param>
        /// <param name="loop">Whether the animation starts over at its end; otherwise it stops
        /// there.</param>
        public void Update(TimeSpan timeSpan, bool loop)
        {
            TimeSpan time = currentPosition + timeSpan;

            if (time >= length)
            {
                if (loop && length > TimeSpan.Zero)
                {
                    time = TimeSpan.FromTicks(time.Ticks % length.Ticks);
                    currentKeyframe = 0;
                }
                else
                {
                    time = length;
                }
            }

            currentPosition = time;

            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentPosition)
            {
                Keyframe keyframe = keyframes[currentKeyframe];
                boneTransforms[keyframe.Bone] = keyframe.Transform;
                currentKeyframe++;
            }
        }

        #endregion
    }
}
