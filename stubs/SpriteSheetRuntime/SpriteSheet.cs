// Stand-in for SpriteSheetRuntime (the XNA sprite sheet sample's runtime): a texture holding many
// named sprites, loaded with Content.Load<SpriteSheet> through SpriteSheetReader. Written from the
// HUD's calls.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    /// <summary>
    /// A texture packed with many sprites, each found by index or by name.
    /// </summary>
    public class SpriteSheet
    {
        #region Fields

        private Texture2D texture;
        private List<Rectangle> spriteRectangles;
        private Dictionary<string, int> spriteNames;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a sprite sheet.
        /// </summary>
        /// <param name="texture">The packed texture.</param>
        /// <param name="spriteRectangles">Where each sprite lies in the texture, by index.</param>
        /// <param name="spriteNames">The index of each sprite, by name.</param>
        internal SpriteSheet(Texture2D texture, List<Rectangle> spriteRectangles, Dictionary<string, int> spriteNames)
        {
            this.texture = texture;
            this.spriteRectangles = spriteRectangles;
            this.spriteNames = spriteNames;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the texture holding every sprite.
        /// </summary>
        public Texture2D Texture
        {
            get { return texture; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets where the sprite with the given index lies in the texture.
        /// </summary>
        public Rectangle SourceRectangle(int spriteIndex)
        {
            return spriteRectangles[spriteIndex];
        }

        /// <summary>
        /// Gets where the sprite with the given name lies in the texture.
        /// </summary>
        public Rectangle SourceRectangle(string spriteName)
        {
            return spriteRectangles[GetIndex(spriteName)];
        }

        /// <summary>
        /// Gets the index of the sprite with the given name. Throws KeyNotFoundException if the
        /// sheet has no such sprite.
        /// </summary>
        public int GetIndex(string spriteName)
        {
            return spriteNames[spriteName];
        }

        #endregion
    }
}
