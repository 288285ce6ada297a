/*
 * Heading text in the title font, drawn over a black outline whose thickness follows Scale.
 */
using Microsoft.Xna.Framework;

namespace AvaGlide.HUD
{
    class HUDHeadingText : HUDBaseText
    {
        public HUDHeadingText()
        {
            Initialize();
        }

        public HUDHeadingText(string s) : base(s)
        {
            Initialize();
        }

        void Initialize()
        {
            Font = titleFont;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;
            // Outline opacity is Alpha squared, so at Alpha 0.5 it is 0.25 and the outline fades
            // ahead of the text.
            DrawOutline(1.0f * Scale, Color.Black * Alpha * Alpha, drawDepths[(int)DrawDepth.TextShadow]);
            base.Draw(gameTime);
        }
    }
}
