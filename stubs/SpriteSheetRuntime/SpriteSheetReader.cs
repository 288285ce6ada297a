// Stand-in for SpriteSheetRuntime (the XNA sprite sheet sample's runtime): the content reader that
// builds a SpriteSheet from its .xnb file.
//
// Layout of the SpriteSheet object in the .xnb (after the reader index of this reader):
//   texture     the sheet's texture as a content object (ContentReader.ReadObject<Texture2D>): a
//               7-bit encoded reader index followed by that reader's data, either an embedded
//               Texture2D (Texture2DReader) or an external reference (ExternalReferenceReader:
//               a string naming the texture asset relative to the sheet's folder)
//   int32       number of sprites
//   per sprite, in index order:
//     string    sprite name (7-bit encoded length, UTF-8)
//     int32 x4  source rectangle X, Y, Width, Height

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    /// <summary>
    /// Reads a SpriteSheet from content.
    /// </summary>
    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        /// <summary>
        /// Reads the texture, then each sprite's name and source rectangle.
        /// </summary>
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            Texture2D texture = input.ReadObject<Texture2D>();

            int count = input.ReadInt32();
            List<Rectangle> spriteRectangles = new List<Rectangle>(count);
            Dictionary<string, int> spriteNames = new Dictionary<string, int>(count);

            for (int i = 0; i < count; i++)
            {
                spriteNames.Add(input.ReadString(), i);
                spriteRectangles.Add(new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));
            }

            return new SpriteSheet(texture, spriteRectangles, spriteNames);
        }
    }
}
