// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Rendering): an Xbox avatar as a
// scene object. It keeps its description, world transform, visibility, skin bones and expression
// so the code can find it and pose it; the stand-in draws no 3D scene.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Rendering
{
    /// <summary>
    /// The parts of an avatar that animation sets.
    /// </summary>
    public interface IAvatar
    {
        /// <summary>
        /// Bone transforms the avatar is skinned with.
        /// </summary>
        IList<Matrix> SkinBones { get; set; }

        /// <summary>
        /// The face the avatar shows.
        /// </summary>
        AvatarExpression Expression { get; set; }
    }

    /// <summary>
    /// An avatar placed in the scene.
    /// </summary>
    public class Avatar : IAvatar
    {
        #region Fields
        private AvatarDescription description;
        private Matrix world = Matrix.Identity;
        private ObjectVisibility visibility = ObjectVisibility.RenderedAndCastShadows;
        private IList<Matrix> skinBones;
        private AvatarExpression expression;
        #endregion

        #region Properties
        public AvatarDescription Description
        {
            get { return description; }
        }

        public Matrix World
        {
            get { return world; }
            set { world = value; }
        }

        public ObjectVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        /// <summary>
        /// Whether the avatar is drawn.
        /// </summary>
        public bool Visible
        {
            get { return visibility != ObjectVisibility.None; }
        }

        public IList<Matrix> SkinBones
        {
            get { return skinBones; }
            set { skinBones = value; }
        }

        public AvatarExpression Expression
        {
            get { return expression; }
            set { expression = value; }
        }
        #endregion

        /// <summary>
        /// An avatar drawn by the renderer from the description.
        /// </summary>
        public Avatar(AvatarRenderer renderer, AvatarDescription description)
        {
            this.description = description;
        }
    }
}
