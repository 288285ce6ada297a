/*
 * Text element that uses the body large-number font and draws a black outline beneath its text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvaGlide.HUD
{
    /// <summary>
    /// Display using a small text size.
    /// </summary>
    class HUDGiantTextSmall : HUDBaseText
    {
        public HUDGiantTextSmall()
        {
            Initialize();
        }

        public HUDGiantTextSmall(string s)
            : base(s)
        {
            Initialize();
        }

        void Initialize()
        {
            Font = bodyLargeNumberFont;
        }

        public override void Draw(GameTime gameTime)
        {
            // The outline is drawn first so the text sits over it. Its alpha is Alpha squared, so
            // at 0.5 the outline is drawn at 0.25.
            if (Visible)
                DrawOutline(1.0f * Scale, Color.Black * Alpha * Alpha, drawDepths[8]);
            base.Draw(gameTime);
        }
    }
}
