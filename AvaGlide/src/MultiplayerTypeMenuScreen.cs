/*
 * Offers three multiplayer modes. Each selection first sets the shared GamerManager screen
 * arrangement: side by side for both split-screen modes and single for hot-seat. Only then does it
 * build and push the next screen for the player who chose. The two split-screen entries lead to
 * the same SplitScreenMenuScreen and differ only in the cooperative flag passed to it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Fentato.Engine;

namespace AvaGlide
{
    class MultiplayerTypeMenuScreen : MenuScreen
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public MultiplayerTypeMenuScreen()
            : base("Multiplayer")
        {
            droppedEntries = 0;

            MenuEntry splitScreenCoopEntry, splitScreenEntry, hotSeatEntry;
            splitScreenCoopEntry = new MenuEntry("Split-Screen (Co-op)", "Cooperate with a friend to set a high score!", true, true, false);
            splitScreenEntry = new MenuEntry("Split-Screen (Vs)", "Play against a friend in several 1v1 duels.", true, true, false);
            hotSeatEntry = new MenuEntry("Hot-Seat", "Up to 4 players take turns to set scores.", true, true, false);

            splitScreenCoopEntry.Selected += OnSplitScreenCoopSelected;
            splitScreenEntry.Selected += OnSplitScreenSelected;
            hotSeatEntry.Selected += OnHotSeatSelected;

            MenuEntries.Add(splitScreenCoopEntry);
            MenuEntries.Add(splitScreenEntry);
            MenuEntries.Add(hotSeatEntry);

            FindFirstAvailableEntry();
        }

        /// <summary>
        /// Event handler for when the Split-Screen menu entry is selected.
        /// </summary>
        void OnSplitScreenSelected(object sender, PlayerIndexEventArgs e)
        {
            // The arrangement is set before the next screen is constructed, so
            // SplitScreenMenuScreen's constructor, which starts multiplayer setup, runs with it
            // already in place.
            GamerManager.Instance.ScreenArrangement = CameraArrangement.SideBySide;
            // Passing false selects the versus duel mode; the co-op handler passes true.
            ScreenManager.AddScreen(new SplitScreenMenuScreen(false), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Split-Screen Coop menu entry is selected.
        /// </summary>
        void OnSplitScreenCoopSelected(object sender, PlayerIndexEventArgs e)
        {
            GamerManager.Instance.ScreenArrangement = CameraArrangement.SideBySide;
            ScreenManager.AddScreen(new SplitScreenMenuScreen(true), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Hot Seat menu entry is selected.
        /// </summary>
        void OnHotSeatSelected(object sender, PlayerIndexEventArgs e)
        {
            // Hot-seat players take turns on one view, so the single arrangement is used and setup
            // moves to MultiplayerMenuScreen instead of the split-screen join screen.
            GamerManager.Instance.ScreenArrangement = CameraArrangement.Single;
            ScreenManager.AddScreen(new MultiplayerMenuScreen(), e.PlayerIndex);
        }
    }
}
