using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvaGlide.HUD 
{
    /// <summary>
    /// Body text that always uses the medium number font, set by both constructors.
    /// </summary>
    class HUDBodyText : HUDBaseText
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HUDBodyText()
        {
            Initialize();
        }

        /// <summary>
        /// Constructor with text.
        /// </summary>
        public HUDBodyText(string s) : base(s)
        {
            Initialize();
        }

        /// <summary>
        /// Common initialization tasks.
        /// </summary>
        void Initialize()
        {
            Font = bodyMediumNumberFont;
        }
    }
}
