using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvaGlide.HUD
{
    /// <summary>
    /// A HUD element which only serves to draw text.
    /// </summary>
    class HUDSmallText : HUDBaseText
    {
        public HUDSmallText()
        {
            Initialize();
        }

        /// <summary>
        /// Create the HUDText, with the specified string as content.
        /// </summary>
        /// <param name="s">The string to render</param>
        public HUDSmallText(string s) : base(s)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Runs after the base constructor. The Font setter then applies the tiny font's render
            // depth and re-measures the text.
            Font = bodyTinyFont;
        }
    }
}
