using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvaGlide
{
    /// <summary>
    /// Represents the screen which displays the controls layout.
    /// </summary>
    internal class ControlsScreen : MenuScreen
    {
        // Controller art
        ContentManager content;
        Texture2D controllerTexture;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlsScreen"/> class.
        /// </summary>
        public ControlsScreen()
            : base("Controls")
        {
            // This screen only shows artwork, so menu navigation is disabled.
            canNavigate = false;
        }

        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            // Create our own content manager to load content.  When we exit the
            // load screen, this screen will unload that memory
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);

            // Controller texture
            controllerTexture = content.Load<Texture2D>("Textures/FE/ControlsXbox");

            base.LoadContent();
        }

        /// <summary>
        /// Unloads content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            // The texture is disposed before content.Unload. The content manager is kept for
            // reuse, and LoadContent creates it only when it is null.
            controllerTexture.Dispose();
            controllerTexture = null;

            content.Unload();
        }

        /// <summary>
        /// Draws this screen.
        /// </summary>
        /// <param name="gameTime">Current game time.</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            //texture for controls
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            Texture2D tex = controllerTexture;
            spriteBatch.Draw(
                tex,
                new Vector2((ScreenManager.GraphicsDevice.Viewport.Width * 0.5f), ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 260 : 175),
                null,
                Color.White * (TransitionAlpha / 255.0f),
                0,
                new Vector2(controllerTexture.Width / 2, 0),
                1.0f,
                SpriteEffects.None,
                0);

            spriteBatch.End();
        }
    }
}
