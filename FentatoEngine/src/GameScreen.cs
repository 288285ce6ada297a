using System;

using Microsoft.Xna.Framework;

namespace Fentato.Engine
{
    /// <summary>
    /// Where a screen is in its life on the ScreenManager's stack.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// One layer of the ScreenManager's stack: a menu, a popup, a loading screen or the game
    /// itself. A screen fades on when added, fades off while another screen covers it or when it
    /// exits, and is removed from the manager once it has faded off after ExitScreen.
    /// </summary>
    public abstract class GameScreen
    {
        #region Fields

        bool isPopup = false;
        bool takesFocus = true;
        TimeSpan transitionOnTime = TimeSpan.Zero;
        TimeSpan transitionOffTime = TimeSpan.Zero;
        float transitionPosition = 1.0f;
        ScreenState screenState = ScreenState.TransitionOn;
        bool isExiting = false;
        bool otherScreenHasFocus;
        ScreenManager screenManager;
        PlayerIndex? controllingPlayer;

        #endregion

        #region Properties

        /// <summary>
        /// A popup draws over the screens below without covering them, so they stay visible and
        /// keep running.
        /// </summary>
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }

        /// <summary>
        /// False lets input pass through this screen to the next one down.
        /// </summary>
        public bool TakesFocus
        {
            get { return takesFocus; }
            protected set { takesFocus = value; }
        }

        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }

        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }

        /// <summary>
        /// 255 when fully on, 0 when fully off.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - transitionPosition * 255); }
        }

        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }

        /// <summary>
        /// Set by ExitScreen; the screen fades off and then removes itself.
        /// </summary>
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }

        /// <summary>
        /// True while the screen is on or coming on and no other screen has the input.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn ||
                        screenState == ScreenState.Active);
            }
        }

        public ScreenManager ScreenManager
        {
            get { return screenManager; }
            internal set { screenManager = value; }
        }

        /// <summary>
        /// The only pad this screen takes input from, or null for any pad.
        /// </summary>
        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            protected internal set { controllingPlayer = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Called when the screen is added to the ScreenManager.
        /// </summary>
        public virtual void LoadContent() { }

        /// <summary>
        /// Called when the screen is removed from the ScreenManager, which may happen to a
        /// screen that was never added.
        /// </summary>
        public virtual void UnloadContent() { }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Runs every frame, whether or not the screen is covered or has the input, and moves the
        /// transition on or off.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                      bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                screenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    screenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                screenState = UpdateTransition(gameTime, transitionOffTime, 1)
                            ? ScreenState.TransitionOff
                            : ScreenState.Hidden;
            }
            else
            {
                screenState = UpdateTransition(gameTime, transitionOnTime, -1)
                            ? ScreenState.TransitionOn
                            : ScreenState.Active;
            }
        }

        /// <summary>
        /// Moves the transition position by this frame's share of the time; direction -1 goes
        /// on, 1 goes off. Returns false once the end has been reached.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = 1.0f;
            if (time > TimeSpan.Zero)
            {
                delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            }

            transitionPosition += delta * direction;

            if ((direction < 0 && transitionPosition <= 0.0f) ||
                (direction > 0 && transitionPosition >= 1.0f))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0.0f, 1.0f);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only called on the screen that has the input.
        /// </summary>
        public virtual void HandleInput(InputManager input) { }

        public virtual void Draw(GameTime gameTime) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fades the screen off and then removes it; a screen with no off time goes at once.
        /// </summary>
        public void ExitScreen()
        {
            if (transitionOffTime == TimeSpan.Zero)
            {
                screenManager.RemoveScreen(this);
            }
            else
            {
                isExiting = true;
            }
        }

        #endregion
    }
}
