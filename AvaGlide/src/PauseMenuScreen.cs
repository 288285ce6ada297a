/*
 * A popup menu shown over the running game that offers resume, restart and quit, with restart
 * added only in single-player or split-screen. PrepareToShow pauses every sound cue and is meant
 * to run before the screen is shown. Resuming goes through OnCancel, which resumes the cues before
 * the base cancel. Restart and quit each push a confirmation message box. Accepting restart
 * cancels this screen and pushes the stored reset screen, while accepting quit starts a loading
 * screen that rebuilds the front-end menu stack.
 */
using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AvaGlide.Gameplay;

namespace AvaGlide
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        /// <summary>
        /// Built once in the constructor and reused for every reset; DoResetScreen calls its
        /// PrepareToShow before adding it again.
        /// </summary>
        ResetScreen resetScreen;

        public PauseMenuScreen()
            : base("Paused")
        {
            IsPopup = true;

            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry("Resume Game", "", true, true, false);
            MenuEntry restartGameMenuEntry = new MenuEntry("Restart Challenge", "", true, true, false);
            MenuEntry quitGameMenuEntry = new MenuEntry("Quit Game", "", true, true, false);

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += OnCancel;
            // Resume is wired straight to OnCancel, so choosing it also resumes the sound cues
            // paused in PrepareToShow.
            restartGameMenuEntry.Selected += RestartGameMenuEntrySelected;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            // Restart only makes sense in single player and split screen
            if (GamerManager.Instance.SinglePlayer || GamerManager.Instance.SplitScreen)
                MenuEntries.Add(restartGameMenuEntry);
            // Entry order is resume, restart, quit, so quit's index shifts down by one when
            // restart is left out.
            MenuEntries.Add(quitGameMenuEntry);

            // Don't draw button prompt
            drawButtonPrompt = false;

            droppedEntries = 0;

            // Also repeated in PrepareToShow, so the starting selection is recomputed each time
            // the menu is shown again.
            FindFirstAvailableEntry();

            titleVerticalOffset = 260;
            menuVerticalOffset = 55;

            resetScreen = new ResetScreen();
        }

        /// <summary>
        /// Call before adding this screen, because it pauses all cues and OnCancel is the step in
        /// this class that resumes them.
        /// </summary>
        public void PrepareToShow()
        {
            FindFirstAvailableEntry();

            SoundManager.Instance.PauseAllCues();
        }

        /// <summary>
        /// The pause screen is cancelled first, which resumes the sound cues, and only then is the
        /// reset screen pushed. A null player becomes PlayerIndex.One through GetValueOrDefault.
        /// </summary>
        public void DoResetScreen(PlayerIndex? controllingPlayer, bool quickReset)
        {
            OnCancel(controllingPlayer.GetValueOrDefault());

            resetScreen.PrepareToShow(quickReset);

            ScreenManager.AddScreen(resetScreen, controllingPlayer);
        }

        private void RestartGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmRestartMessageBox = new MessageBoxScreen("Are you sure you want to restart?");

            confirmRestartMessageBox.Accepted += ConfirmRestartMessageBoxAccepted;

            ScreenManager.AddScreen(confirmRestartMessageBox, ControllingPlayer);
        }

        private void ConfirmRestartMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // A restart from the pause menu always asks the reset screen for a quick reset.
            DoResetScreen(e.PlayerIndex, true);
        }

        private void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen("Are you sure you want to quit this game?");

            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        private void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            string[] tipAndHint = ChallengeManager.Instance.GetHintsAndTips(null);

            MenuScreen worldSelect = null;
            MenuScreen eventSelect = null;

            // Load the world and event select screen
            worldSelect = new LevelSelectMenuScreen(null);
            // The event select screen is built from the world and weather currently loaded, so
            // after loading the player lands back on the events of the level just left.
            eventSelect = new EventSelectMenuScreen(WorldManager.Instance.World.WorldName, WorldManager.Instance.World.Weather.WeatherName);

            // Screens after the background are passed in stack order: main menu, then world
            // select, then event select. The background gets a randomly picked world and weather
            // from the manager's lists.
            LoadingScreen.Load(ScreenManager, true, tipAndHint, e.PlayerIndex,
                                               new BackgroundScreen(WorldManager.Instance.BackgroundWorldList[PseudoRandom.Next(WorldManager.Instance.BackgroundWorldList.Length)],
                                                                    WorldManager.Instance.WeatherList[PseudoRandom.Next(WorldManager.Instance.WeatherList.Length)],
                                                                    "Music_Menu1"),
                                               new MainMenuScreen(),
                                               worldSelect,
                                               eventSelect);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Resume, DoResetScreen and the base cancel input all come through here, so cues are
            // resumed on each of those exits.
            SoundManager.Instance.ResumeAllCues();

            base.OnCancel(playerIndex);
            
        }
        /// <summary>
        /// Draws the pause menu screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // The fade runs before base drawing so the menu appears on top of the darkened game;
            // at a TransitionAlpha of 255 the fade value is 255 * 2 / 3 = 170.
            base.Draw(gameTime);
        }
    }
}
