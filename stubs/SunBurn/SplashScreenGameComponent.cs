// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Core): the component that shows
// the renderer's splash screen. It shows nothing for a short time while visible (or not at all
// when it is not to be shown during development) and then reports the display complete.
using System;
using Microsoft.Xna.Framework;

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// Shows the renderer's splash while visible, then reports DisplayComplete.
    /// </summary>
    public class SplashScreenGameComponent : DrawableGameComponent
    {
        /// <summary>
        /// How long the splash shows.
        /// </summary>
        private static readonly TimeSpan displayDuration = TimeSpan.FromSeconds(2);

        private static bool displayComplete;
        private bool showDuringDevelopment;
        private TimeSpan displayedTime = TimeSpan.Zero;

        /// <summary>
        /// True once the splash has been shown, or at once when it is not to be shown.
        /// </summary>
        public static bool DisplayComplete
        {
            get { return displayComplete; }
        }

        /// <summary>
        /// Whether the splash shows in development builds.
        /// </summary>
        public bool ShowDuringDevelopment
        {
            get { return showDuringDevelopment; }
            set { showDuringDevelopment = value; }
        }

        public SplashScreenGameComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (!showDuringDevelopment)
                displayComplete = true;
        }

        /// <summary>
        /// Counts the time the splash has been visible.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            displayedTime += gameTime.ElapsedGameTime;
            if (displayedTime >= displayDuration)
                displayComplete = true;
        }
    }
}
