using System;
using System.Collections;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvaGlide
{
    /// <summary>
    /// The error screen: a game of its own that Program runs when the game ends with an unhandled
    /// exception. It shows the exception's text and ends on Back or Escape.
    /// </summary>
    public class ExceptionGame : Game
    {
        #region Fields

        private const int MARGIN = 48;

        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Exception exception;
        private string text;

        #endregion

        #region Initialization

        public ExceptionGame(Exception exception)
        {
            this.exception = exception;

            // DesktopGL leaves the failed game's GL context queued for deletion by the next game
            // loop, after SDL has shut down, where deleting it crashes; it is dropped instead.
            ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            font = Content.Load<SpriteFont>("Fonts/SegoeSmall");
            // Characters the font lacks are drawn as a space instead of making DrawString throw.
            font.DefaultCharacter = ' ';

            text = "An error has occurred. Press Back or Escape to exit.\n\n" +
                WrapText(exception.ToString(), GraphicsDevice.Viewport.Width - 2 * MARGIN);
        }

        /// <summary>
        /// Breaks each line at spaces so it fits the given width.
        /// </summary>
        private string WrapText(string source, float width)
        {
            StringBuilder wrapped = new StringBuilder();

            foreach (string line in source.Replace("\r", "").Split('\n'))
            {
                string current = "";
                foreach (string word in line.Split(' '))
                {
                    string next = current.Length == 0 ? word : current + " " + word;
                    if (current.Length > 0 && font.MeasureString(next).X > width)
                    {
                        wrapped.AppendLine(current);
                        next = "    " + word;
                    }
                    current = next;
                }
                wrapped.AppendLine(current);
            }

            return wrapped.ToString();
        }

        #endregion

        #region Update and Draw

        protected override void Update(GameTime gameTime)
        {
            bool exit = Keyboard.GetState().IsKeyDown(Keys.Escape);
            for (int i = 0; i < 4; ++i)
            {
                exit |= GamePad.GetState((PlayerIndex)i).Buttons.Back == ButtonState.Pressed;
            }

            if (exit)
            {
                Exit();
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();
            spriteBatch.DrawString(font, text, new Vector2(MARGIN, MARGIN), Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
