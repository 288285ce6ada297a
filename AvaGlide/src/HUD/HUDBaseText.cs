/*
 * Draws one string of text as a HUD element and keeps its bounding size in step with the text,
 * font and scale. Changing the text, font, scale or area recomputes that size, so callers can read
 * the rectangle straight after a change. LoadContent must run first: it loads the shared fonts and
 * fills the font-to-depth table that the Font setter and Initialize look up. Draw expects the
 * caller's sprite batch to be already begun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AvaGlide.HUD
{
    /// <summary>
    /// A simple HUD element which only serves to draw text.
    /// </summary>
    class HUDBaseText : HUDBase
    {
        #region Fonts
        protected static SpriteFont bodyHugeFont;
        public static SpriteFont bodyLargeFont;
        public static SpriteFont bodyLargeNumberFont;
        protected static SpriteFont bodyMediumFont;
        protected static SpriteFont bodyMediumNumberFont;
        public static SpriteFont bodySmallFont;
        protected static SpriteFont bodySmallNumberFont;
        protected static SpriteFont bodyTinyFont;
        protected static SpriteFont titleFont;
        #endregion

        /// <summary>
        /// Maps each font loaded in LoadContent to its draw layer, so a text element's depth
        /// follows its font; any font given to Font must be one of these keys, or the lookup
        /// throws.
        /// </summary>
        protected static Dictionary<SpriteFont, DrawDepth> fontDrawDepths =
            new Dictionary<SpriteFont, DrawDepth>(9);

        /// <summary>
        /// Editing this builder directly through TextBuilder does not recompute the size; the
        /// caller must then call CalculateSize.
        /// </summary>
        protected StringBuilder textBuilder = new StringBuilder(80);   // The text to be rendered. Modifiable using a StringBuilder.
        private SpriteFont font;    // The font of the text
        /// <summary>
        /// The builder's current text, which Draw and CalculateSize use.
        /// </summary>
        private string text { get { return textBuilder.ToString(); } }
        private Color color = Color.White;  // The color of the text.
        private float scale = 1.0f; // The scaling factor for the font. Origin is adjusted accordingly.

        public SpriteFont Font
        {
            get { return font; }
            set
            {
                font = value;
                if (font != null)
                {
                    // The draw depth is taken from the font, so setting Font overrides any render
                    // depth set before it.
                    renderDepth = fontDrawDepths[font];
                }

                CalculateSize();
            }
        }

        public StringBuilder TextBuilder
        {
            get { return textBuilder; }
        }
        
        public string Text
        {
            get { return text; }
            set
            {
                // A null value clears the text, and the size is recomputed only if there was text
                // to clear.
                if (value == null)
                {
                    if (text.Length > 0)
                    {
                        textBuilder.Remove(0, textBuilder.Length);

                        CalculateSize();
                    }
                }
                else if (!SameText(value))
                {
                    textBuilder.Remove(0, textBuilder.Length);
                    textBuilder.Append(value);

                    CalculateSize();
                }
            }
        }

        /// <summary>
        /// Compares the given string with the current text by walking both character buffers until
        /// they differ or reach the terminating null character. For example, "ab" against "abc"
        /// stops at index 2, where one buffer holds '\0' and the other 'c', so the result is false.
        /// A match means both strings ended together.
        /// </summary>
        public unsafe bool SameText(string other)
        {
            fixed (char* otherChars = other, thisChars = text)
            {
                char* oPtr = thisChars;
                char* cPtr = otherChars;
                char o, c;

                while ((o = *oPtr) == (c = *cPtr) && o != '\0')
                {
                    oPtr++;
                    cPtr++;
                }

                return o - c == 0;
            }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public float Scale
        {
            get { return scale; }
            set
            {
                scale = value;

                CalculateSize();
            }
        }

        /// <summary>
        /// Creates the text object, using an empty string as its initial content.
        /// </summary>
        protected HUDBaseText() : this("")
        {
            // Chains to the string constructor with an empty string, which has already measured
            // the text.
            Initialize();
        }

        /// <summary>
        /// Creates the text object, using the given string as its initial content.
        /// </summary>
        /// <param name="s"></param>
        protected HUDBaseText(string s)
            : base()
        {
            textBuilder.Remove(0, textBuilder.Length);
            textBuilder.Append(s);

            CalculateSize();

            Initialize();
        }

        /// <summary>
        /// Initializes values 
        /// </summary>
        private void Initialize()
        {
            if (font != null)
            {
                renderDepth = fontDrawDepths[font];
            }
        }

        public static void LoadContent(ContentManager content)
        {
            titleFont = content.Load<SpriteFont>("Fonts/TitleFont");
            // Characters missing from a font are drawn as a space instead of making the measuring
            // or drawing throw.
            titleFont.DefaultCharacter = (Char)32;

            bodyTinyFont = content.Load<SpriteFont>("Fonts/BodyTinyFont");
            bodyTinyFont.DefaultCharacter = (Char)32;

            bodySmallFont = content.Load<SpriteFont>("Fonts/BodySmallFont");
            bodySmallFont.DefaultCharacter = (Char)32;

            bodySmallNumberFont = content.Load<SpriteFont>("Fonts/BodySmallNumberFont");
            bodySmallNumberFont.DefaultCharacter = (Char)32;

            bodyMediumNumberFont = content.Load<SpriteFont>("Fonts/BodyMediumNumberFont");
            bodyMediumNumberFont.DefaultCharacter = (Char)32;

            bodyMediumFont = content.Load<SpriteFont>("Fonts/BodyMediumFont");
            bodyMediumFont.DefaultCharacter = (Char)32;

            bodyLargeFont = content.Load<SpriteFont>("Fonts/BodyLargeFont");
            bodyLargeFont.DefaultCharacter = (Char)32;

            bodyLargeNumberFont = content.Load<SpriteFont>("Fonts/BodyLargeNumberFont");
            bodyLargeNumberFont.DefaultCharacter = (Char)32;

            bodyHugeFont = content.Load<SpriteFont>("Fonts/BodyHugeFont");
            bodyHugeFont.DefaultCharacter = (Char)32;

            // Dictionary.Add throws on a duplicate key, so this method must run only once per set
            // of loaded fonts.
            fontDrawDepths.Add(titleFont, DrawDepth.TitleText);
            fontDrawDepths.Add(bodyTinyFont, DrawDepth.TinyText);
            fontDrawDepths.Add(bodySmallFont, DrawDepth.SmallText);
            fontDrawDepths.Add(bodySmallNumberFont, DrawDepth.SmallNumber);
            fontDrawDepths.Add(bodyMediumNumberFont, DrawDepth.MediumNumber);
            fontDrawDepths.Add(bodyMediumFont, DrawDepth.MediumText);
            fontDrawDepths.Add(bodyLargeFont, DrawDepth.LargeText);
            fontDrawDepths.Add(bodyLargeNumberFont, DrawDepth.LargeNumber);
            fontDrawDepths.Add(bodyHugeFont, DrawDepth.HugeNumber);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            // No batch.Begin() and batch.End() here -- caller handles these.
            hudManager.SpriteBatch.DrawString(font, text, GetGlobalPosition(),
                Color * Alpha, 0.0f, Origin, Scale, SpriteEffects.None, drawDepths[(int)renderDepth]);

            base.Draw(gameTime);
        }
        
        public override void SetArea(Rectangle area)
        {
            base.SetArea(area);

            // Recomputing after the base call keeps the position that the base sets, but replaces
            // the width and height with those measured from the text.
            CalculateSize();
        }

        /// <summary>
        /// Updates the bounding rectangle of the HUD object.
        /// </summary>
        public void CalculateSize()
        {
            // With no font, the rectangle ends up 0 by 0 and Origin is left as it was.
            Vector2 max = new Vector2(0, 0);
            if (text != null && font != null)
            {
                // Calculate the width and height of the text.
                Vector2 size = Font.MeasureString(text);

                max.X = Math.Max(size.X, max.X);
                max.Y = Math.Max(size.Y, max.Y);

                // Scale the origin to keep the position anchored to the center of the text.
                // If no scale is applied, assume the anchor point is the top-left.
                if (Scale != 1.0f)
                {
                    // The size here is the unscaled measure, so text measuring 40 by 20 at scale 2
                    // gets origin (20, 10) and grows around its centre. The rectangle stays 40 by
                    // 20.
                    Origin = size / 2.0f;
                }
                else
                // Keep the position at the top-left.
                {
                    Origin = new Vector2(0, 0);
                }
            }

            Rect = new Rectangle(Rect.X, Rect.Y, (int)max.X, (int)max.Y);
        }

        /// <summary>
        /// Draws the text four times, offset diagonally by border, for example (1,1), (-1,-1),
        /// (-1,1) and (1,-1) for a border of 1. It uses the given color and depth, and the caller
        /// draws the main text over it.
        /// </summary>
        protected void DrawOutline(float border, Color color, float fDrawDepth)
        {
            Vector2 pos = GetGlobalPosition();

            hudManager.SpriteBatch.DrawString(Font, Text, pos + new Vector2(border, border), color, 0.0f, Origin, Scale, SpriteEffects.None, fDrawDepth);
            hudManager.SpriteBatch.DrawString(Font, Text, pos + new Vector2(-border, -border), color, 0.0f, Origin, Scale, SpriteEffects.None, fDrawDepth);
            hudManager.SpriteBatch.DrawString(Font, Text, pos + new Vector2(-border, border), color, 0.0f, Origin, Scale, SpriteEffects.None, fDrawDepth);
            hudManager.SpriteBatch.DrawString(Font, Text, pos + new Vector2(border, -border), color, 0.0f, Origin, Scale, SpriteEffects.None, fDrawDepth);

        }
    }
}
