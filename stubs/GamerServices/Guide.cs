// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.Guide (Xbox LIVE Guide and
// marketplace): the Guide never opens and no purchase completes, so the title stays in trial
// mode. Only a caller's own SimulateTrialMode = false gives the purchased state.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system Guide: sign-in, marketplace and the title's licence.
    /// </summary>
    public static class Guide
    {
        #region Fields

        private static bool simulateTrialMode = true;

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether the title runs as an unpaid trial. True unless SimulateTrialMode was set to
        /// false.
        /// </summary>
        public static bool IsTrialMode { get { return simulateTrialMode; } }

        /// <summary>
        /// Gets or sets whether the title acts as a trial. It starts true (unpaid); setting it
        /// false acts as if the full version had been bought.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return simulateTrialMode; }
            set { simulateTrialMode = value; }
        }

        /// <summary>
        /// Gets whether the Guide is showing. It never opens here, so this is always false.
        /// </summary>
        public static bool IsVisible { get { return false; } }

        #endregion

        #region Methods

        /// <summary>
        /// Would open the sign-in panes. No sign-in service runs here, so nothing opens and nobody
        /// signs in.
        /// </summary>
        /// <param name="paneCount">The number of sign-in panes, 1, 2 or 4.</param>
        /// <param name="onlineOnly">Whether only LIVE profiles may sign in.</param>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>
        /// Would open the marketplace offer of this title for a player. No marketplace runs here,
        /// so nothing opens and the title stays in trial mode.
        /// </summary>
        /// <param name="player">The controller of the gamer who would buy.</param>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        #endregion
    }
}
