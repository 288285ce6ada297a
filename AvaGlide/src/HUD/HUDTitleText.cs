using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvaGlide.HUD
{
    /// <summary>
    /// Represents a font specifically for use as titles and headings
    /// </summary>
    internal class HUDTitleText : HUDBaseText
    {
        /// <summary>
        /// Constructor for HUDText
        /// </summary>
        public HUDTitleText()
        {
            Initialize();
        }

        /// <summary>
        /// Constructor for HUDText
        /// </summary>
        /// <param name="s">string</param>
        public HUDTitleText(string s)
            : base(s)
        {
            Initialize();
        }

        /// <summary>
        /// Initialize this HUDTitleText object.
        /// </summary>
        private void Initialize()
        {
            Font = bodyMediumFont;
        }

        /// <summary>
        /// Draws this HUDTitleText object.
        /// </summary>
        /// <param name="gameTime">Current game time.</param>
        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            // Squaring alpha makes the black outline fade faster than the text, e.g. alpha 0.5
            // gives an outline at 0.25. The depth one step before renderDepth draws the outline
            // behind the text, so renderDepth must be above zero.
            DrawOutline(1f * Scale,
                Color.Black * Alpha * Alpha, HUDBase.drawDepths[(int)renderDepth - 1]);
            base.Draw(gameTime);
        }
    }
}
