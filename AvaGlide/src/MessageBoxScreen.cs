/*
 * Shows a popup over the screens beneath it with a message and one or two button prompts, reports
 * the player's choice through the Accepted or Cancelled event, and then closes itself. The shared
 * background texture must be loaded through LoadStaticContent before any instance draws, because
 * Draw reads its width and height. Input is only acted on while the screen is not already exiting.
 * Draw darkens what lies beneath, centres the text, sizes the background from both the text and
 * the texture, and lays out the prompts around the centre of the viewport.
 */
#region Using Statements

using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using Fentato.Engine;

#endregion

namespace AvaGlide
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields

        string message;
        /// <summary>
        /// When false, only one prompt labelled "OK" is drawn, centred; when true, "Confirm" and
        /// "Cancel" prompts are drawn side by side.
        /// </summary>
        bool showCancel;
        /// <summary>
        /// Static, so every message box shares one texture; it is only assigned by
        /// LoadStaticContent.
        /// </summary>
        static Texture2D backgroundTexture;

        #endregion

        #region Properties


        #endregion

        #region Events

        /// <summary>
        /// Handlers receive the index of the player who pressed the button, and the event is raised
        /// before ExitScreen is called.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;


        #endregion

        #region Initialization

        /// <summary>
        /// Shows the cancel prompt by default.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, true)
        {
        }


        /// <summary>
        /// Constructor lets the caller specify whether to include the standard
        /// "A=ok, B=cancel" usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message, bool showCancel)
        {
            this.message = message;
            this.showCancel = showCancel;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>
        /// Must run before the first Draw of any instance, since Draw uses backgroundTexture's
        /// Width and Height.
        /// </summary>
        public static void LoadStaticContent(ContentManager content)
        {
            backgroundTexture = content.Load<Texture2D>("Textures/FrontEnd/MessageBox_400x150");
        }

        #endregion

        #region Handle Input


        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputManager input)
        {
            PlayerIndex playerIndex;

            // The playerIndex reported by the input manager is what the event passes on to
            // subscribers.
            if (!IsExiting &&
                input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                // The box exits whether or not anyone subscribed to the event.
                ExitScreen();
            }
            else if (!IsExiting &&
                     input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Raise the cancelled event, then exit the message box.
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
        }


        #endregion

        #region Draw


        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.FontSegoeSmall;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 3 / 4);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(message);
            // The text is centred, then raised 25 pixels to leave room below the centre for the
            // prompts; for example, a 1280x720 viewport and 300x40 text give (490, 340), then Y
            // becomes 315.
            Vector2 textPosition = (viewportSize - textSize) / 2;
            textPosition.Y -= 25f;

            // The background includes a border somewhat larger than the text itself.
            const int hPad = 32;
            const int vPad = 16;  

            // This is the padded text box; with the example above it is X 458, Y 299, width 364,
            // height 72.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                          (int)textPosition.Y - vPad,
                                                          (int)textSize.X + hPad * 2,
                                                          (int)textSize.Y + vPad * 2);

            // X takes whichever is further left: the padded text or a texture centred
            // horizontally. Y ignores the text and centres the texture vertically. Width and
            // height are at least the texture's size. With a 400 by 150 texture, the example
            // becomes X min(458, 440) = 440, Y 360 - 75 = 285, and size 400 by 150.
            backgroundRectangle.X = Math.Min(backgroundRectangle.X, (int)(viewportSize.X / 2) - backgroundTexture.Width / 2);
            backgroundRectangle.Y = (int)(viewportSize.Y / 2) - backgroundTexture.Height / 2;
            backgroundRectangle.Width = (int)Math.Max(backgroundRectangle.Width, backgroundTexture.Width);
            backgroundRectangle.Height = (int)Math.Max(backgroundRectangle.Height, backgroundTexture.Height );

            // TransitionAlpha is scaled from 0-255 to a 0-1 factor, so the background, icons and
            // text fade in and out together.
            Color backgroundColor = Color.White * (TransitionAlpha / 255f);
            Color textColor = Color.White * (TransitionAlpha / 255f);

            spriteBatch.Begin();

            // Draw the background rectangle.
            spriteBatch.Draw(backgroundTexture, backgroundRectangle, backgroundColor);

            // Draw the message box text.
            spriteBatch.DrawString(font, message, textPosition, textColor);

            // With both prompts, the confirm icon starts 180 pixels left of centre. With only OK,
            // it is shifted so that its right edge sits on the centre line.
            int x = (int)(viewportSize.X / 2) - 180;
            string acceptText = "Confirm";
            if (!showCancel)
            {
                x = (int)viewportSize.X / 2 - ScreenManager.buttonIcons[2].Width;
                acceptText = "OK";
            }
            // Icons sit 5 pixels below the vertical centre; their labels are drawn 15 pixels below
            // it.
            spriteBatch.Draw(ScreenManager.buttonIcons[2], new Rectangle(x, (int)viewportSize.Y / 2 + 5, ScreenManager.buttonIcons[2].Width, ScreenManager.buttonIcons[2].Height), backgroundColor);
            
            if (showCancel)
            {
                // The cancel icon starts 10 pixels right of centre, and its label starts 60 pixels
                // right of centre.
                spriteBatch.Draw(ScreenManager.buttonIcons[3], new Rectangle((int)viewportSize.X / 2 + 10, (int)viewportSize.Y / 2 + 5, ScreenManager.buttonIcons[3].Width, ScreenManager.buttonIcons[3].Height), backgroundColor);
                spriteBatch.DrawString(font, "Cancel", new Vector2((int)viewportSize.X / 2 + 60, (int)viewportSize.Y / 2 + 15), textColor);
            }
            
            // The accept label is placed 50 pixels right of wherever its icon was drawn, so it
            // follows the OK shift above.
            spriteBatch.DrawString(font, acceptText, new Vector2(x + 50, (int)viewportSize.Y / 2 + 15), textColor);
            
            spriteBatch.End();
        }


        #endregion
    }
}
