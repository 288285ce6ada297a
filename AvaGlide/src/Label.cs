/*
 * Draws text, an optional image, or both, at a position with rotation, scale, depth and alignment.
 * Each colour is held twice: the underscore field is the unfaded value, and the plain field is
 * what Draw uses, which Alpha recomputes from the unfaded copy. Enabled swaps the text colours for
 * fixed grey ones and back, keeping the earlier colour in the restore pair. Setting Text, Align or
 * Font reruns CalculateSize, which sets both Size and the origin that alignment needs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AvaGlide
{
    class Label
    {
        private bool drawDropShadow = true;
        public bool DrawDropShadow { get { return drawDropShadow; } set { drawDropShadow = value; } }

        private bool enabled;
        private static Color disabledTextColor = new Color(120, 120, 120, 255);
        private static Color disabledBackTextColor = new Color(48, 48, 48, 255);
        private static readonly Vector2 dropShadowOffset = new Vector2(2f, 2f);

        public enum Alignment { Left, Centered, Right };

        Vector2 position;
        Vector2 origin;
        float rotation;
        Vector2 scale;
        float depth;
        /// <summary>
        /// Starts at 0 while the colours start unfaded; the colours only follow alpha once the
        /// Alpha setter runs.
        /// </summary>
        byte alpha;
        string text;
        Color textColour, _textColour;
        Color textBackColour, _textBackColour;
        Color restoreTextColour, _restoreTextColour;
        Vector2 size;
        Alignment alignment;

        Texture2D image;
        Color imageColour, _imageColour;
        SpriteFont font;

        bool visible;

        /// <summary>
        /// Sets alignment and font before calling CalculateSize, which measures the text with the
        /// font and picks the origin from alignment. Non-null text with a null font throws there.
        /// </summary>
        public Label(string text, Texture2D image, Vector2 position, SpriteFont font, Color colour)
        {
            this.text = text;
            this.image = image;

            scale = Vector2.One;
            depth = 1.0f;
            rotation = 0.0f;

            this.position = position;
            origin = Vector2.Zero;

            this.textColour = colour;
            this._textColour = textColour;

            this.alignment = Alignment.Left;

            this.font = font;

            imageColour = Color.White;
            _imageColour = Color.White;

            textBackColour = Color.Black;
            _textBackColour = Color.Black;

            restoreTextColour = textColour;
            _restoreTextColour = restoreTextColour;

            visible = true;

            enabled = true;

            CalculateSize();
        }

        /// <summary>
        /// Disposes the image given to the constructor, so a texture shared with other labels or
        /// screens is disposed for them too.
        /// </summary>
        public void Dispose()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
        }

        /// <summary>
        /// Draws nothing when Visible is false. Otherwise it draws the image first and the text
        /// second, both with the same origin, rotation, scale and depth.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (!visible)
                return;

            if (this.image != null)
            {
                spriteBatch.Draw(image, position, null, imageColour, rotation, origin, scale, SpriteEffects.None, depth);
            }

            if (this.text != null && this.text != "")
            {
                if (drawDropShadow)
                {
                    // Eight copies in the back colour, offset 1.5 pixels along each axis and
                    // diagonal, form an outline. The main text is drawn after them so it lands on
                    // top when the batch draws in call order.
                    float off = 1.5f;
                    spriteBatch.DrawString(font, text, position + new Vector2(off, 0), textBackColour, rotation, origin, scale, SpriteEffects.None, depth);
                    spriteBatch.DrawString(font, text, position + new Vector2(-off, 0), textBackColour, rotation, origin, scale, SpriteEffects.None, depth);
                    spriteBatch.DrawString(font, text, position + new Vector2(0, off), textBackColour, rotation, origin, scale, SpriteEffects.None, depth);
                    spriteBatch.DrawString(font, text, position + new Vector2(0, -off), textBackColour, rotation, origin, scale, SpriteEffects.None, depth);
                    spriteBatch.DrawString(font, text, position + new Vector2(off, off), textBackColour, rotation, origin, scale, SpriteEffects.None, depth);
                    spriteBatch.DrawString(font, text, position + new Vector2(-off, -off), textBackColour, rotation, origin, scale, SpriteEffects.None, depth);
                    spriteBatch.DrawString(font, text, position + new Vector2(-off, off), textBackColour, rotation, origin, scale, SpriteEffects.None, depth);
                    spriteBatch.DrawString(font, text, position + new Vector2(off, -off), textBackColour, rotation, origin, scale, SpriteEffects.None, depth);
                }
                spriteBatch.DrawString(font, text, position, textColour, rotation, origin, scale, SpriteEffects.None, depth);
            }
        }

        /// <summary>
        /// Size is the larger of image and text on each axis. Right alignment uses the full width
        /// as origin, so Position marks the right edge, and Centered uses half the width. At scale
        /// 1, with width 120 and Position.X 400, Right spans 280 to 400 and Centered spans 340 to
        /// 460.
        /// </summary>
        public void CalculateSize()
        {
            size = Vector2.Zero;

            if (image != null)
            {
                size = new Vector2(image.Width, image.Height);
            }

            if (text != null)
            {
                Vector2 textSize = font.MeasureString(text);

                size.X = Math.Max(textSize.X, size.X);
                size.Y = Math.Max(textSize.Y, size.Y);
            }

            switch (alignment)
            {
                case Alignment.Left:
                    origin = Vector2.Zero;
                    break;
                case Alignment.Right:
                    origin = new Vector2(Size.X, 0);
                    break;
                case Alignment.Centered:
                    origin = new Vector2(Size.X / 2.0f, 0);
                    break;
            }
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                // Saves the current colours into the restore pair before overwriting them with
                // grey. The grey values are not scaled by the current Alpha until Alpha is set
                // again.
                if (!value && enabled) // have disabled
                {
                    restoreTextColour = textColour;
                    _restoreTextColour = _textColour;
                    textColour = disabledTextColor;
                    _textColour = textColour;
                    textBackColour = disabledBackTextColor;
                    _textBackColour = textBackColour;
                }
                else if (value && !enabled)
                {
                    // Brings back the saved text colour and resets the back colour to unfaded
                    // black.
                    textColour = restoreTextColour;
                    _textColour = _restoreTextColour;
                    textBackColour = Color.Black;
                    _textBackColour = Color.Black;
                } // else no change
                enabled = value;
            }
        }

        public Vector2 Size
        {
            get { return size; }
        }

        public Microsoft.Xna.Framework.Color TextColour
        {
            get { return textColour; }
            // Stores the new colour as both current and restore value, so a later re-enable brings
            // it back. While disabled, the current colours are put straight back to grey. The
            // colours set here are unfaded until Alpha is set again.
            set
            {
                textColour = value;
                _textColour = value;
                restoreTextColour = value;
                _restoreTextColour = value;
                if (enabled)
                {
                    textBackColour = Color.Black;
                    _textBackColour = Color.Black;
                }
                else
                {
                    textColour = disabledTextColor;
                    _textColour = disabledTextColor;
                    textBackColour = disabledBackTextColor;
                    _textBackColour = disabledBackTextColor;
                }
            }
        }

        public Microsoft.Xna.Framework.Color ImageColour
        {
            get { return imageColour; }
            set
            {
                imageColour = value;
                _imageColour = value;
            }
        }

        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// A value set here is replaced by the next CalculateSize, which the Text, Align and Font
        /// setters call.
        /// </summary>
        public Vector2 Origin
        {
            get { return origin; }
            set
            {
                origin = value;
            }
        }

        public float Rotation
        {
            get { return rotation; }
            set
            {
                rotation = value;
            }
        }

        public Vector2 Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }

        public float Depth
        {
            get { return depth; }
            set
            {
                depth = value;
            }
        }

        /// <summary>
        /// Scales each colour from its unfaded copy, so fades do not compound: 128 gives a factor
        /// of about 0.502, and a later 255 restores full colour. Multiplying a Color by a float
        /// scales all four channels.
        /// </summary>
        public byte Alpha
        {
            get { return alpha; }
            set
            {
                alpha = value;
                float scale = value / 255f;
                textColour = _textColour * scale;
                imageColour = _imageColour * scale;
                restoreTextColour = _restoreTextColour * scale;
                textBackColour = _textBackColour * scale;
            }
        }

        /// <summary>
        /// Null is allowed: CalculateSize then measures only the image, and Draw skips the text.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                CalculateSize();
            }
        }

        public Alignment Align
        {
            get { return alignment; }
            set
            {
                alignment = value;
                CalculateSize();
            }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public SpriteFont Font
        {
            get { return font; }
            set
            {
                font = value;
                CalculateSize();
            }
        }
    }
}
