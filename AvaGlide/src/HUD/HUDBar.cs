/*
 * Draws a horizontal fill bar: the inherited sprite is stretched over a rectangle whose width is
 * the set fraction of the bar's area, tinted by Colour and faded by Alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;

namespace AvaGlide.HUD
{
    class HUDBar : HUDIcon
    {
        Rectangle fillDestinationRect = new Rectangle();
        Color colour = Color.White;
        public Color Colour
        {
            get { return colour; }
            set { colour = value; }
        }

        float fillPortion;
        public float FillPortion
        {
            get { return fillPortion; }
            set
            {
                fillPortion = value;
                // Width is truncated to whole pixels from the current Rect; for a 200-pixel bar,
                // 0.37 gives 74.
                fillDestinationRect.Width = (int)(Rect.Width * fillPortion);
            }
        }

        public HUDBar()
        {
            Initialize();
        }

        public HUDBar(string textureName)
            : base(textureName)
        {
            Initialize();
        }

        protected void Initialize()
        {
            // NO-OP
        }

        public override void SetArea(Rectangle area)
        {
            base.SetArea(area);
            fillDestinationRect = area;
            // Recomputes the fill width for the new area so the set fraction holds after a resize.
            fillDestinationRect.Width = (int)(area.Width * fillPortion);
        }

        /// <summary>
        /// Replaces the inherited drawing without calling it, so this method draws only the filled
        /// part.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Visible)
            {
                if (Alpha > 0.0f)
                {
                    Vector2 globalPosition = GetGlobalPosition();
                    Rectangle globalFillDest = new Rectangle((int)globalPosition.X, (int)globalPosition.Y, fillDestinationRect.Width, fillDestinationRect.Height);
                    hudManager.SpriteBatch.Draw(HUDIcon.TextureSheet.Texture, globalFillDest, SourceRect, colour * Alpha, Rotation, Origin, SpriteEffects.None, HUDBase.drawDepths[(int)renderDepth]);
                }
            }
        }
    }
}
