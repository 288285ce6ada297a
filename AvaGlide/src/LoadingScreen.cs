#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;
#endregion

namespace AvaGlide
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself. Normally one screen will transition off at the same time as
    /// the next screen is transitioning on, but for larger transitions that can
    /// take a longer time to load their data, we want the menu system to be entirely
    /// gone before we start loading the game. This is done as follows:
    /// 
    /// - Tell all the existing screens to transition off.
    /// - Activate a loading screen, which will transition on at the same time.
    /// - The loading screen watches the state of the previous screens.
    /// - When it sees they have finished transitioning off, it activates the real
    ///   next screen, which may take a long time to load its data. The loading
    ///   screen will be the only thing displayed while this load is taking place.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        /// <summary>
        /// Vertical offsets from screen centre for the title and the two hint lines, in pixels.
        /// </summary>
        private const float HINT_TITLE_YPOS_OFFSET = -55;
        private const float HINT1_YPOS_OFFSET = 0;
        private const float HINT2_YPOS_OFFSET = 35;
        private const string loadingMessage = "Loading...";

        bool loadingIsSlow;
        bool otherScreensAreGone;
        string hintTitle;
        string hintMessage1;
        string hintMessage2;
        string tipMessage;

        GameScreen[] screensToLoad;

        /// <summary>
        /// Constructor is private: loading screen activation should be
        /// performed through the static Load method instead.
        /// </summary>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow, string[] hintsAndTips, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            hintTitle = "";
            hintMessage1 = "";
            hintMessage2 = "";
            tipMessage = "";

            // Missing or null entries stay empty, so any array length, or null, is accepted.
            if (hintsAndTips != null)
            {
                if (hintsAndTips.Length > 0 && hintsAndTips[0] != null)
                    hintTitle = hintsAndTips[0];
                if (hintsAndTips.Length > 1 && hintsAndTips[1] != null)
                    hintMessage1 = hintsAndTips[1];
                if (hintsAndTips.Length > 2 && hintsAndTips[2] != null)
                    hintMessage2 = hintsAndTips[2];
                if (hintsAndTips.Length > 3 && hintsAndTips[3] != null)
                    tipMessage = hintsAndTips[3];
            }

            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.0);
        }

        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, string[] hintsAndTips,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(screenManager, loadingIsSlow, hintsAndTips, screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load.
            if (otherScreensAreGone && IsActive)
            {
                // Removed before the new screens are added so they are not set up while a loading
                // screen is still in the list.
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                {
                    // Null entries in screensToLoad are skipped.
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                    }
                }

                // Once the load has finished, we use ResetElapsedTime to tell
                // the  game timing mechanism that we have just finished a very
                // long frame, and that it should not try to catch up.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw method
            // rather than in Update because it isn't enough to just test ScreenState ==
            // TransitionOff: we only want to do the real loading when the screen is not
            // only off, but has actually stopped drawing.
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
            {
                otherScreensAreGone = true;
            }

            // The gameplay screen takes a while to load, so we display a loading
            // message while that is going on, but the menus load very quickly, and
            // it would look silly if we flashed this up for just a fraction of a
            // second while returning from the game to the menus. This parameter
            // tells us how long the loading is going to take, so we know whether
            // to bother drawing the message.
            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont titleFont = ScreenManager.TitleFont;
                // Both body fonts use the large font.
                SpriteFont bodySmallFont = ScreenManager.BodyLargeFont;
                SpriteFont bodyNormalFont = ScreenManager.BodyLargeFont;
                Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;
                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
                // Transition alpha is 0 to 255, so colours are scaled to fade in step with the
                // screen.
                Color normalColor = Color.White * (TransitionAlpha / 255f);
                Color hintColor = new Color(255, 222, 0) * (TransitionAlpha / 255f);

                ScreenManager.FadeBackBufferToBlack(TransitionAlpha);

                spriteBatch.Begin();

                // Bottom right "Loading" message.
                Vector2 titleSize = bodyNormalFont.MeasureString(loadingMessage);
                Vector2 titlePosition = Vector2.Zero;
                // Right edge of the message sits 8% of the width in from the right; the bottom
                // sits 10% of the height up.
                titlePosition.X = viewportSize.X - (0.08f * viewportSize.X + titleSize.X);
                titlePosition.Y = viewportSize.Y - titleSize.Y - (viewportSize.Y * 0.1f);

                spriteBatch.DrawString(bodyNormalFont, loadingMessage, titlePosition, normalColor);

                // Hint title
                titleSize = titleFont.MeasureString(hintTitle);
                // Centres each line; the offsets then stack title above, hint 1 at centre, hint 2
                // 35 pixels below.
                titlePosition = (viewportSize - titleSize) / 2f;
                titlePosition.Y += HINT_TITLE_YPOS_OFFSET;
                spriteBatch.DrawString(titleFont, hintTitle, titlePosition, hintColor);

                // Hint
                titleSize = bodySmallFont.MeasureString(hintMessage1);
                titlePosition = (viewportSize - titleSize) / 2f;
                titlePosition.Y += HINT1_YPOS_OFFSET;
                spriteBatch.DrawString(bodySmallFont, hintMessage1, titlePosition, normalColor);

                // Hint 2
                titleSize = bodySmallFont.MeasureString(hintMessage2);
                titlePosition = (viewportSize - titleSize) / 2f;
                titlePosition.Y += HINT2_YPOS_OFFSET;
                spriteBatch.DrawString(bodySmallFont, hintMessage2, titlePosition, normalColor);

                // Bottom left tip
                titleSize = bodyNormalFont.MeasureString(tipMessage);
                titlePosition = Vector2.Zero;
                titlePosition.X += viewportSize.X * 0.09f;
                titlePosition.Y = viewportSize.Y - titleSize.Y - (viewportSize.Y * 0.1f);

                spriteBatch.DrawString(bodyNormalFont, tipMessage, titlePosition, normalColor);
                // The heading is placed 40 pixels above the tip line.
                titlePosition.Y -= 40;
                spriteBatch.DrawString(bodyNormalFont, "Gliding Tips", titlePosition, hintColor);

                spriteBatch.End();
            }
        }
    }
}
