/*
 * Shows a full-screen logo splash as a game component. The countdown starts on the first Draw at
 * fade-in + show + fade-out seconds. Draw derives a fade alpha from the time left and tints a
 * backdrop, the logo and optional letterbox bars with it; when time is up it hides itself and
 * releases its content. Update can cut the splash short with an A press once allowSkipAfter
 * seconds have passed. BeenSplashed turns true once the content is released.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fentato.Engine;

namespace AvaGlide
{
    class SplashScreen : DrawableGameComponent
    {
        ContentManager content;
        SpriteBatch spriteBatch;
        Rectangle logoRectangle, blankRectangle, blackRectangleUpper, blackRectangleLower;
        Texture2D logo, blank, border;
        /// <summary>
        /// Seconds left in the splash, counting down from fadeInTime + showDuration + fadeOutTime.
        /// </summary>
        float existenceTimer;
        
        Game game;
        string logoFilename;
        float fadeInTime;
        float fadeOutTime;
        float showDuration;
        float allowSkipAfter;

        bool firstDraw;
        bool beenSplashed;
        public bool BeenSplashed { get { return beenSplashed; } }

        bool drawBorder;
        bool doBorderOnLowRes;

        public SplashScreen(Game game, string logoFilename, 
            float fadeInTime, float fadeOutTime, float showDuration, float allowSkipAfter,
            bool doBorderOnLowRes)
            : base(game)
        {
            this.game = game;
            this.logoFilename = logoFilename;
            this.fadeInTime = fadeInTime;
            this.fadeOutTime = fadeOutTime;
            this.showDuration = showDuration;
            this.allowSkipAfter = allowSkipAfter;
            this.doBorderOnLowRes = doBorderOnLowRes;
            beenSplashed = false;
        }

        protected override void LoadContent()
        {
            // The content manager is made on first load, rooted at the game's content directory.
            if (content == null)
                content = new ContentManager(game.Services, AvaGlide.ContentRootDirectory);

            spriteBatch = new SpriteBatch(GraphicsDevice);

            logo = content.Load<Texture2D>(logoFilename);
            blank = content.Load<Texture2D>("Textures/Frontend/blank");
            border = content.Load<Texture2D>("Textures/Frontend/BlackBlank");
            
            blankRectangle = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            
            // Centred on the viewport using integer division.
            logoRectangle = new Rectangle(
                GraphicsDevice.Viewport.Width / 2 - logo.Width / 2,
                GraphicsDevice.Viewport.Height / 2 - logo.Height / 2,
                logo.Width,
                logo.Height);

            // Bars are drawn only when requested and the viewport is at most 800 wide. Each bar is
            // one eighth of the height, e.g. 60 px on a 480-high screen.
            drawBorder = (doBorderOnLowRes && GraphicsDevice.Viewport.Width <= 800);

            if(drawBorder)
            {
                blackRectangleUpper = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height / 8);
                blackRectangleLower = new Rectangle(0, GraphicsDevice.Viewport.Height - GraphicsDevice.Viewport.Height / 8, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height / 8);
            }
            firstDraw = true;

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // beenSplashed guards against a second release, since Draw calls this itself when time
            // runs out.
            if (!beenSplashed)
            {
                beenSplashed = true;
                blank.Dispose();
                blank = null;
                logo.Dispose();
                logo = null;
                spriteBatch.Dispose();
                spriteBatch = null;
                content.Unload();
                content = null;
                base.UnloadContent();
            }
        }

        public override void Update(GameTime gameTime)
        {
            PlayerIndex controllingPlayer = PlayerIndex.One;

            // Skipping needs allowSkipAfter above zero, a Draw already made, and elapsed time
            // (total minus existenceTimer) above allowSkipAfter. A press of A from any player then
            // zeroes the timer, so the next Draw hides and unloads.
            if (allowSkipAfter > 0f)
            {
                if (!firstDraw)
                {
                    if (showDuration + fadeInTime + fadeOutTime - existenceTimer > allowSkipAfter)
                    {
                        if (InputManager.Instance.IsNewButtonPress(Buttons.A, null, out controllingPlayer))
                        {
                            existenceTimer = 0;
                            firstDraw = false;
                        }
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (firstDraw)
            {
                existenceTimer = showDuration + fadeInTime + fadeOutTime;
                firstDraw = false;
            }

            // Time is up: hide, release content, and draw nothing more.
            if (existenceTimer <= 0f)
            {
                base.Draw(gameTime);
                this.Visible = false;
                UnloadContent();
                return;
            }

            existenceTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            float alpha = 1f;
            // Example with 1 s fade in, 2 s show and 1 s fade out (4 s total): at 3.5 s left alpha
            // is 1 − 0.5/1 = 0.5 while fading in. Between 3 s and 1 s left it stays 1, and at 0.25
            // s left it is 0.25/1 = 0.25.
            if (existenceTimer >= showDuration + fadeOutTime && fadeInTime > 0f)
            {
                float tempTimer = existenceTimer - (showDuration + fadeOutTime);
                alpha = 1f - (tempTimer / fadeInTime);
            }
            else if (existenceTimer <= fadeOutTime && fadeOutTime > 0f)
            {
                alpha = existenceTimer / fadeOutTime;
            }
            alpha = MathHelper.Clamp(alpha, 0f, 1f);

            
            // Multiplying white by alpha scales all four channels, which fades the sprites under
            // SpriteBatch's default premultiplied alpha blending.
            Color blendColor = Color.White * alpha;

            spriteBatch.Begin();
            spriteBatch.Draw(blank, blankRectangle, blendColor);
            spriteBatch.Draw(logo, logoRectangle, blendColor);
            if (drawBorder)
            {
                spriteBatch.Draw(border, blackRectangleUpper, blendColor);
                spriteBatch.Draw(border, blackRectangleLower, blendColor);
            }
            spriteBatch.End();
            

            base.Draw(gameTime);
        }
    }
}
