/*
 * HUD graphic whose sprites come from one shared sprite sheet, looked up by name, drawn at the
 * icon depth by default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SpriteSheetRuntime;

namespace AvaGlide.HUD
{
    class HUDIcon : HUDBaseGraphic
    {
        /// <summary>
        /// Must be set by LoadContent before any name-based HUDIcon is built, because that
        /// constructor looks the name up in this sheet.
        /// </summary>
        public static SpriteSheet TextureSheet;

        /// <summary>
        /// Sprite names by medal index, 0 for none up to 4 for platinum.
        /// </summary>
        public static string[] medalIcons =
        {
            "medals_none",
            "medals_bronze",
            "medals_silver",
            "medals_gold",
            "medals_platinum"
        };

        public HUDIcon()
        {
            Initialize();
        }

        public HUDIcon(Texture2D icon, Rectangle iconSourceRect) : base(icon, iconSourceRect)
        {
            Initialize();
        }

        public HUDIcon(string spriteName) : base(TextureSheet, TextureSheet.GetIndex(spriteName))
        {
            Initialize();
        }

        protected void Initialize()
        {
            renderDepth = DrawDepth.Icon;
        }

        public static void LoadContent(ContentManager content)
        {
            TextureSheet = content.Load<SpriteSheet>("Textures/HUD/SpriteSheet");
        }
    }
}
