using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fentato.Engine
{
    /// <summary>
    /// Fentato Game Screen Manager
    /// </summary>
    public class ScreenManager
    {
        #region Data Members

        #region Engine Copied

        Game game;
        GraphicsDevice graphicsDevice;
        /// <summary>
        /// Index order matches the loads in LoadContent, and callers index this array directly.
        /// </summary>
        public Texture2D[] buttonIcons;

        SpriteBatch spriteBatch;

        SpriteFont titleFont;

        SpriteFont bodyHugeFont;
        SpriteFont bodyLargeFont;
        SpriteFont bodyMediumFont;
        SpriteFont bodySmallFont;
        SpriteFont bodySmallNumberFont;

        //for in-game counters
        SpriteFont fontOrbitronLarge;
        SpriteFont fontOrbitronMedium;
        SpriteFont fontOrbitronSmall;

        SpriteFont fontSegoeSmall;

        Texture2D blankTexture;
        public Texture2D leftArrow;

        /// <summary>
        /// Ordered bottom to top: Update walks it from the end, Draw from the start.
        /// </summary>
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Scratch list reused every frame so Update allocates no new list.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        /// <summary>
        /// Captured once when the manager is constructed.
        /// </summary>
        InputManager input = InputManager.Instance;

        public Game Game
        {
            get { return game; }
        }
        
        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public SpriteFont TitleFont
        {
            get { return titleFont; }
        }

        public SpriteFont BodyHugeFont
        {
            get { return bodyHugeFont; }
        }

        public SpriteFont BodyLargeFont
        {
            get { return bodyLargeFont; }
        }

        public SpriteFont BodyMediumFont
        {
            get { return bodyMediumFont; }
        }

        public SpriteFont BodySmallFont
        {
            get { return bodySmallFont; }
        }

        public SpriteFont BodySmallNumberFont
        {
            get { return bodySmallNumberFont; }
        }

        public SpriteFont FontOrbitronLarge
        {
            get { return fontOrbitronLarge; }
        }

        public SpriteFont FontOrbitronMedium
        {
            get { return fontOrbitronMedium; }
        }

        public SpriteFont FontOrbitronSmall
        {
            get { return fontOrbitronSmall; }
        }

        public SpriteFont FontSegoeSmall
        {
            get { return fontSegoeSmall; }
        }

        /// <summary>
        /// Already true after construction, so AddScreen always loads a screen's content
        /// immediately, even before LoadContent has run.
        /// </summary>
        bool isInitialized;

        bool traceEnabled;
        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        #endregion //Engine Copied

        #endregion

        #region Initialization

        public ScreenManager(Game game)
        {
            this.game = game;
            this.graphicsDevice = game.GraphicsDevice;
            isInitialized = true;
        }

        public void Initialize()
        {
            isInitialized = true;
        }

        public void LoadContent()
        {
            ContentManager content = game.Content;
            spriteBatch = new SpriteBatch(graphicsDevice);
            titleFont = content.Load<SpriteFont>("Fonts/TitleFont");
            // Characters missing from the font draw as a space instead of making SpriteFont throw.
            titleFont.DefaultCharacter = ' ';

            bodyHugeFont = content.Load<SpriteFont>("Fonts/BodyHugeFont");
            bodyHugeFont.DefaultCharacter = ' ';

            bodyLargeFont = content.Load<SpriteFont>("Fonts/BodyLargeFont");
            bodyLargeFont.DefaultCharacter = ' ';

            bodyMediumFont = content.Load<SpriteFont>("Fonts/BodyMediumFont");
            bodyMediumFont.DefaultCharacter = ' ';

            bodySmallFont = content.Load<SpriteFont>("Fonts/BodySmallFont");
            bodySmallFont.DefaultCharacter = ' ';

            bodySmallNumberFont = content.Load<SpriteFont>("Fonts/BodySmallNumberFont");
            bodySmallNumberFont.DefaultCharacter = ' ';

            fontOrbitronLarge = content.Load<SpriteFont>("Fonts/OrbitronLarge");
            fontOrbitronLarge.DefaultCharacter = ' ';

            fontOrbitronMedium = content.Load<SpriteFont>("Fonts/OrbitronMedium");
            fontOrbitronMedium.DefaultCharacter = ' ';

            fontOrbitronSmall = content.Load<SpriteFont>("Fonts/OrbitronSmall");
            fontOrbitronSmall.DefaultCharacter = ' ';

            fontSegoeSmall = content.Load<SpriteFont>("Fonts/SegoeSmall");
            fontSegoeSmall.DefaultCharacter = ' ';

            blankTexture = content.Load<Texture2D>("Textures/FrontEnd/Blank");

            // Exactly 19 slots, one per load below.
            buttonIcons = new Texture2D[19];

            buttonIcons[0] = content.Load<Texture2D>("Textures/Buttons/48/bumper_left");
            buttonIcons[1] = content.Load<Texture2D>("Textures/Buttons/48/bumper_right");
            buttonIcons[2] = content.Load<Texture2D>("Textures/Buttons/48/button_a");
            buttonIcons[3] = content.Load<Texture2D>("Textures/Buttons/48/button_b");
            buttonIcons[4] = content.Load<Texture2D>("Textures/Buttons/48/button_x");
            buttonIcons[5] = content.Load<Texture2D>("Textures/Buttons/48/button_y");
            buttonIcons[6] = content.Load<Texture2D>("Textures/Buttons/48/button_back");
            buttonIcons[7] = content.Load<Texture2D>("Textures/Buttons/48/button_start");
            buttonIcons[8] = content.Load<Texture2D>("Textures/Buttons/48/dpad_up");
            buttonIcons[9] = content.Load<Texture2D>("Textures/Buttons/48/dpad_down");
            buttonIcons[10] = content.Load<Texture2D>("Textures/Buttons/48/dpad_left");
            buttonIcons[11] = content.Load<Texture2D>("Textures/Buttons/48/dpad_right");
            buttonIcons[12] = content.Load<Texture2D>("Textures/Buttons/48/dpad_leftright");
            buttonIcons[13] = content.Load<Texture2D>("Textures/Buttons/48/dpad_updown");
            buttonIcons[14] = content.Load<Texture2D>("Textures/Buttons/48/dpad_all");
            buttonIcons[15] = content.Load<Texture2D>("Textures/Buttons/48/stick_left");
            buttonIcons[16] = content.Load<Texture2D>("Textures/Buttons/48/stick_right");
            buttonIcons[17] = content.Load<Texture2D>("Textures/Buttons/48/trigger_left");
            buttonIcons[18] = content.Load<Texture2D>("Textures/Buttons/48/trigger_right");

            leftArrow = content.Load<Texture2D>("Textures/FrontEnd/ArrowLeft");
            
            //load existing game screen objects
            foreach (GameScreen screen in screens)
                screen.LoadContent();
        }
        protected void UnloadContent()
        {
            foreach (GameScreen screen in screens)
                screen.UnloadContent();
        }

        #endregion
        
        #region Update and Draw

        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            foreach (GameScreen screen in screens)
                screensToUpdate.Add(screen);

            // While the game window is inactive, every screen is told another screen has focus, so
            // none of them handles input.
            bool otherScreenHasFocus = !game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus && screen.TakesFocus)
                    {
                        screen.HandleInput(input);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
            
            // The trace runs every frame while enabled.
            if (traceEnabled)
                TraceScreens();
        }

        /// <summary>
        /// Prints a list of all the screens, for debugging.
        /// </summary>
        void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);
            
            Trace.WriteLine(string.Join(", ", screenNames.ToArray()));
        }

        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            // Screens are drawn bottom first, so screens added later draw over earlier ones.
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState != ScreenState.Hidden)
                {
                    screen.Draw(gameTime);
                }
            }            
        }
    
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            // Resetting IsExiting lets a screen that exited earlier be added again.
            screen.IsExiting = false;

            if (isInitialized)
                screen.LoadContent();

            screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
                screen.UnloadContent();

            // Also dropping it from the pending list stops a screen removed during Update from
            // being updated later in the same frame.
            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            // Each call allocates a new array.
            return screens.ToArray();
        }

        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = graphicsDevice.Viewport;

            spriteBatch.Begin();

            // alpha is 0-255 and scales the black colour. For example, 128 gives about 50%
            // opacity.
            spriteBatch.Draw(blankTexture,
                             new Rectangle(0, 0, viewport.Width, viewport.Height),
                             Color.Black * (alpha / 255.0f));

            spriteBatch.End();
        }

        #endregion
   }
}
