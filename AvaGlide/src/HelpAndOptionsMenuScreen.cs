using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Fentato.Engine;

namespace AvaGlide
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    class HelpAndOptionsMenuScreen : MenuScreen
    {
        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public HelpAndOptionsMenuScreen()
            : base("Help & Options")
        {
            // Menu opened over the main menu that links to the how-to-play, controls, options and
            // credits screens. Every entry passes on the selecting player's index.
            droppedEntries = 0;

            // Create our menu entries.
            MenuEntry credits, controlsHelp, options, howToPlay;
            howToPlay = new MenuEntry("How To Play", "Learn how to fly a hang glider.", true, true, false);
            controlsHelp = new MenuEntry("Controls", "View the controller layout.", true, true, false);
            options = new MenuEntry("Options", "Adjust game and sound settings.", true, true, false);
            credits = new MenuEntry("Credits", "See our names scroll up the screen!", true, true, false);

            // Hook up menu event handlers.
            howToPlay.Selected += HowToPlayMenuEntrySelected;
            controlsHelp.Selected += ControlsHelpMenuEntrySelected;
            options.Selected += OptionsMenuEntrySelected;
            credits.Selected += CreditsMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(howToPlay);
            MenuEntries.Add(controlsHelp);
            MenuEntries.Add(options);
            MenuEntries.Add(credits);

            // This calls SelectStartingEntry, unlike the multiplayer menus, which use
            // FindFirstAvailableEntry.
            SelectStartingEntry();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Game Help menu entry is selected.
        /// </summary>
        void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new HowToPlayMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Controls Help menu entry is selected.
        /// </summary>
        void ControlsHelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The new screen is tied to e.PlayerIndex, so only the controller that chose the entry
            // drives it.
            ScreenManager.AddScreen(new ControlsScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the show Credits menu entry is selected.
        /// </summary>
        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsScreen(), e.PlayerIndex);
        }

        #endregion
    }
}
