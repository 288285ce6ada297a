/*
 * A text element in the huge body font that draws a black outline behind its text and draws
 * nothing while hidden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Fentato.Engine;


namespace AvaGlide.HUD
{
    internal class HUDGiantTextBig : HUDBaseText
    {
        public HUDGiantTextBig()
        {
            Initialize();
        }
        public HUDGiantTextBig(string s)
            : base(s)
        {
            Initialize();
        }

        private void Initialize()
        {
            Font = bodyHugeFont;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            // Outline alpha is Alpha squared, so it fades faster than the text: at Alpha 0.5 the
            // outline is at 0.25.
            DrawOutline(1 * Scale, Color.Black * Alpha * Alpha, drawDepths[5]);
            base.Draw(gameTime);
        }
    }

}
