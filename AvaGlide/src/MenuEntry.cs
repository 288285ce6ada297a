using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Fentato.Engine;

namespace AvaGlide
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    class MenuEntry
    {
        /// <summary>
        /// The text rendered for this entry.
        /// </summary>
        string text;

        /// <summary>
        /// Help text to display at the bottom of the screen when this item is highlighted
        /// </summary>
        string helpText;
        public string HelpText
        {
            get { return helpText; }
            set { helpText = value; }
        }

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;

        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        bool isAvailable;
        public bool IsAvailable
        {
            get { return isAvailable; }
            set { isAvailable = value; }
        }

        bool canSelect;
        public bool CanSelect
        {
            get { return canSelect; }
            set { canSelect = value; }
        }

        bool canModify;
        public bool CanModify
        {
            get { return canModify; }
            set { canModify = value; }
        }

        /// <summary>
        /// Determines if the entry has any selection effect applied to it (necessary to trigger snapping between items)
        /// </summary>
        public float SelectionFade
        {
            get { return selectionFade; }
        }

        /// <summary>
        /// Whether or not this MenuEntry is visible at all. Useful for progressive reveal style menus.
        /// </summary>
        private bool visible = true;
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;


        /// <summary>
        /// Event raised when the menu entry is pressed left
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> ChangeLeft;
        /// <summary>
        /// Event raised when the menu entry is pressed right
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> ChangeRight;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnChangeLeft(PlayerIndex playerIndex)
        {
            if (ChangeLeft != null)
                ChangeLeft(this, new PlayerIndexEventArgs(playerIndex));
        }
        protected internal virtual void OnChangeRight(PlayerIndex playerIndex)
        {
            if (ChangeRight != null)
                ChangeRight(this, new PlayerIndexEventArgs(playerIndex));
        }

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text, string helpText, bool isAvailable, bool canSelect, bool canModify)
        {
            this.text = text;
            this.helpText = helpText;
            this.isAvailable = isAvailable;
            this.canSelect = canSelect;
            this.canModify = canModify;
        }

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 3;

            // The highlight fades in over about 1/3 second at 3 units per second and fades out the
            // same way. An unavailable entry always fades out, even when selected.
            if (isSelected  && isAvailable)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }


        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position,
                                 bool isSelected, GameTime gameTime)
        {
            if (!visible) 
            {
                return;
            }

            // Draw the selected entry in a different color.
            SpriteFont spriteFont = screen.ScreenManager.FontOrbitronLarge;
            Color color = isSelected ? Color.FromNonPremultiplied(255, 224, 0, 255) : Color.FromNonPremultiplied(0, 192, 255, 255);

            if (!IsAvailable)
            {
                // Unavailable entries are drawn grey and mostly transparent whatever the selection
                // state.
                color = new Color(160, 160, 160, 64);
            }

            // Pulsate the size of the selected menu entry.
            double time = gameTime.TotalGameTime.TotalSeconds;

            float pulsate = (float)Math.Sin(time * 6);

            // The scale goes from 0.8 when unselected to about 1.0 when fully faded in, with a
            // 0.02 pulse on top, so the pulse scales with selectionFade.
            float scale = 0.8f + (0.2f + pulsate * 0.02f) * selectionFade;
            float rotation = 0.0f; 

            // Fades the entry with the screen transition, dividing TransitionAlpha by 255.
            color *= screen.TransitionAlpha / 255f;            

            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            Vector2 origin = spriteFont.MeasureString(text) / 2;
            // don't center text, just move it so the first drawn letter is at position
            origin.X = 0.0f;
            spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, SpriteEffects.None, 1);
        }


        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            // The height comes from BodyLargeFont even though Draw uses FontOrbitronLarge.
            return screen.ScreenManager.BodyLargeFont.LineSpacing;
        }
    }
}
