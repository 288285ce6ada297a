// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.AvatarExpression and its eye, eyebrow
// and mouth enums (Xbox avatar renderer): a plain value type that holds a face for the avatar.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    #region Enums

    /// <summary>
    /// Animations an avatar's eyes can show. The four look directions are kept together, LookLeft
    /// first, so a caller can pick one by adding 0 to 3 to LookLeft.
    /// </summary>
    public enum AvatarEye
    {
        Neutral,
        Blink,
        Happy,
        Angry,
        Sad,
        Shocked,
        LookLeft,
        LookRight,
        LookUp,
        LookDown,
    }

    /// <summary>
    /// Animations an avatar's eyebrows can show.
    /// </summary>
    public enum AvatarEyebrow
    {
        Neutral,
        Raised,
        Angry,
        Sad,
        Confused,
    }

    /// <summary>
    /// Animations an avatar's mouth can show, including the phonetic shapes used while speaking.
    /// </summary>
    public enum AvatarMouth
    {
        Neutral,
        Happy,
        Laughing,
        Angry,
        Sad,
        Shocked,
        Confused,
        SemiOpen,
        PhoneticAi,
        PhoneticDth,
    }

    #endregion

    /// <summary>
    /// The facial expression of an avatar: one animation for each eye, each eyebrow and the mouth.
    /// A new expression is neutral everywhere.
    /// </summary>
    public struct AvatarExpression
    {
        #region Properties

        /// <summary>
        /// Gets or sets the animation of the left eye.
        /// </summary>
        public AvatarEye LeftEye { get; set; }

        /// <summary>
        /// Gets or sets the animation of the right eye.
        /// </summary>
        public AvatarEye RightEye { get; set; }

        /// <summary>
        /// Gets or sets the animation of the left eyebrow.
        /// </summary>
        public AvatarEyebrow LeftEyebrow { get; set; }

        /// <summary>
        /// Gets or sets the animation of the right eyebrow.
        /// </summary>
        public AvatarEyebrow RightEyebrow { get; set; }

        /// <summary>
        /// Gets or sets the animation of the mouth.
        /// </summary>
        public AvatarMouth Mouth { get; set; }

        #endregion
    }
}
