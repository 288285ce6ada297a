// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.AvatarRenderer and AvatarRendererState
// (Xbox avatar renderer): a renderer that has nothing to load, so it is ready as soon as it is
// made from a valid description. It draws nothing itself.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Whether an avatar renderer can be used.
    /// </summary>
    public enum AvatarRendererState
    {
        /// <summary>The renderer's avatar can be animated and drawn.</summary>
        Ready,
        /// <summary>The renderer has no avatar: its description was invalid or it was disposed.</summary>
        Unavailable,
    }

    /// <summary>
    /// Renders one avatar from its description.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        #region Constants

        /// <summary>
        /// The number of bones in an avatar's skeleton.
        /// </summary>
        public const int BoneCount = 71;

        #endregion

        #region Fields

        private AvatarRendererState state;

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether the renderer can be used.
        /// </summary>
        public AvatarRendererState State { get { return state; } }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates a renderer for the avatar a description holds.
        /// </summary>
        /// <param name="avatarDescription">The avatar to render.</param>
        /// <param name="useLoadingEffect">Whether a loading effect would show while the avatar loads.</param>
        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
            if (avatarDescription == null)
                throw new ArgumentNullException("avatarDescription");

            state = avatarDescription.IsValid ? AvatarRendererState.Ready : AvatarRendererState.Unavailable;
        }

        /// <summary>
        /// Releases the avatar; the renderer is no longer ready.
        /// </summary>
        public void Dispose()
        {
            state = AvatarRendererState.Unavailable;
        }

        #endregion
    }
}
