/*
 * Runs a two-stage player setup. First the player count, 2 to 4, is chosen with left and right on
 * a single menu entry and shown as a row of silhouettes. PlayersSelected then swaps that entry for
 * a "Player N" prompt and starts a multiplayer session in GamerManager, and Update records a
 * controller for each player in turn when A, or A or Enter on a keyboard, is pressed. A signed-in
 * gamer without a storage device is asked for one and a controller with no signed-in gamer gets
 * one sign-in prompt; neither press is counted. When every player has a controller the level
 * select screen is added and this screen exits.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Fentato.Engine;

#endregion

namespace AvaGlide
{
    class MultiplayerMenuScreen : MenuScreen
    {
        MenuEntry numberOfPlayersMenuEntry;
        MenuEntry pressAOnSelectedController;

        /// <summary>
        /// Zero until a count is confirmed; a nonzero value switches Update and Draw to the
        /// controller stage.
        /// </summary>
        int numberOfPlayers = 0;
        /// <summary>
        /// Index of the player now choosing a controller, which also counts the players already
        /// done.
        /// </summary>
        int numberOfPlayersChosenController = 0;
        int selectedPlayerCount = 2;
        /// <summary>
        /// Indexed by PlayerIndex; the sign-in guide is shown at most once per controller per
        /// session.
        /// </summary>
        bool[] shownSignIn = new bool[4];
        /// <summary>
        /// Player that first claimed each controller, or -1; only that player gets the controller's
        /// connected and Live flags.
        /// </summary>
        int[] primaryPlayerOnController = new int[4];

        /// <summary>
        /// Static content for the player silhouettes
        /// </summary>
        static Texture2D playerSilhouette;
        static Texture2D playerSilhouetteSelected;

        /// <summary>
        /// Set once the static content has been released
        /// </summary>
        static bool staticContentDisposed = false;

        /// <summary>
        /// Indexed by the current player, giving the "Player One" to "Player Four" prompt text.
        /// </summary>
        static private string[] playerNames = new string[] { "One", "Two", "Three", "Four" };

        #region Initialization

        public MultiplayerMenuScreen()
            : base("Player Setup")
        {
            menuEntrySpacing = 76;
            droppedEntries = 0;
            canNavigate = false;

            // This entry raises Selected, ChangeLeft and ChangeRight, which confirm and adjust
            // selectedPlayerCount.
            numberOfPlayersMenuEntry = new MenuEntry(
                "Number of Players",
                "Set the number of players competing in this session.",
                true,
                true,
                true);

            numberOfPlayersMenuEntry.Selected += OnNumberOfPlayersSelected;
            numberOfPlayersMenuEntry.ChangeLeft += OnNumberOfPlayersPrevious;
            numberOfPlayersMenuEntry.ChangeRight += OnNumberOfPlayersNext;
            MenuEntries.Add(numberOfPlayersMenuEntry);

            numberOfPlayers = 0;
            numberOfPlayersChosenController = 0;

            // Built here but added to the menu only when PlayersSelected removes the count entry.
            pressAOnSelectedController = new MenuEntry(
                "Player One",
                "Choose a controller for this player.",
                true,
                true,
                false);

            SelectStartingEntry();
        }

        /// <summary>
        /// Load the static content that is shared by all instances of this screen
        /// </summary>
        public static void LoadStaticContent(ContentManager content)
        {
            playerSilhouette = content.Load<Texture2D>("Textures/FrontEnd/PlayerSilhouette");
            playerSilhouetteSelected = content.Load<Texture2D>("Textures/FrontEnd/PlayerSilhouetteSelected");
            
            staticContentDisposed = false;
        }

        /// <summary>
        /// Unload the static content
        /// </summary>
        public static void UnloadStaticContent()
        {
            playerSilhouette.Dispose();
            playerSilhouetteSelected.Dispose();
            playerSilhouette = null;
            playerSilhouetteSelected = null;

            staticContentDisposed = true;
        }

        #endregion

        void OnNumberOfPlayersPrevious(object sender, PlayerIndexEventArgs e)
        {
            selectedPlayerCount--;
            // Clamps to a minimum of two players.
            if (selectedPlayerCount < 2)
            {
                selectedPlayerCount = 2;
            }
        }

        void OnNumberOfPlayersNext(object sender, PlayerIndexEventArgs e)
        {
            selectedPlayerCount++;
            // Clamps to a maximum of four, matching the four-slot arrays and names.
            if (selectedPlayerCount > 4)
            {
                selectedPlayerCount = 4;
            }
        }

        void OnNumberOfPlayersSelected(object sender, PlayerIndexEventArgs e)
        {
            PlayersSelected(selectedPlayerCount);
        }

        /// <summary>
        /// Enters the controller stage for count players, clearing the per-controller tables so a
        /// controller may be claimed and prompted afresh.
        /// </summary>
        public void PlayersSelected(int count)
        {
            numberOfPlayers = count;
            numberOfPlayersChosenController = 0;
            MenuEntries.Remove(numberOfPlayersMenuEntry);
            MenuEntries.Add(pressAOnSelectedController);

            droppedEntries = 0;
            canNavigate = false;
            FindFirstAvailableEntry();

            // GetValueOrDefault gives PlayerIndex.One when no controlling player is set.
            GamerManager.Instance.InitialiseMultiPlayer(ControllingPlayer.GetValueOrDefault(), numberOfPlayers);
            GamerManager.Instance.CurrentPlayer = 0;

            for (int i = 0; i < 4; i++)
            {
                shownSignIn[i] = false;
                primaryPlayerOnController[i] = -1;
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (numberOfPlayers > 0 && !IsExiting)
            {
                // Every player has a controller, so the next screen is added, this one exits, and
                // base.Update still runs before returning so the transition advances.
                if (numberOfPlayersChosenController == numberOfPlayers)
                {
                    ScreenManager.AddScreen(new LevelSelectMenuScreen(null), ControllingPlayer);

                    ExitScreen();
                    base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                    return;
                }

                pressAOnSelectedController.Text = String.Format("Player {0}", playerNames[numberOfPlayersChosenController]);

                PlayerIndex playerIndex = PlayerIndex.One;
                // A null controlling player accepts a press from any controller; the first check
                // that succeeds sets playerIndex to whoever pressed.
                if (InputManager.Instance.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                    InputManager.Instance.IsNewKeyPress(Keys.A, null, out playerIndex) ||
                    InputManager.Instance.IsNewKeyPress(Keys.Enter, null, out playerIndex))
                {
                    bool controllerConnected = false;
                    bool liveConnected = false;

                        SignedInGamer gamer = null;
                        for (int g = 0; g < SignedInGamer.SignedInGamers.Count; g++)
                        {
                            gamer = SignedInGamer.SignedInGamers[g];
                            if (gamer.PlayerIndex == playerIndex)
                            {
                                // Check for valid storage device
                                if (!StorageManager.Instance.HasValidPlayerStorageDevice(playerIndex) &&
                                    !StorageManager.Instance.PlayerDeviceRejected(playerIndex) &&
                                    !gamer.IsGuest)
                                {
                                    StorageManager.Instance.PromptForPlayerDevice(playerIndex);
                                    return;
                                }

                                controllerConnected = true;
                                liveConnected = gamer.IsSignedInToLive;
                                break;
                            }
                        }

                        // No gamer is signed in on this controller, so the sign-in guide opens in
                        // up to four panes, not limited to online profiles, and the press is
                        // dropped; exceptions from the guide are ignored.
                        if (!controllerConnected && !shownSignIn[(int)playerIndex])
                        {
                            try
                            {
                                shownSignIn[(int)playerIndex] = true;
                                Guide.ShowSignIn(4, false);
                            }
                            catch (System.Exception)
                            {
                            }

                            return;
                        }

                        // A later press from the same controller, or from one still not signed in
                        // after its one prompt, reaches the else branch and records the player
                        // with both flags false.
                        if (controllerConnected && primaryPlayerOnController[(int)playerIndex] == -1)
                        {
                            controllerConnected = true;
                            primaryPlayerOnController[(int)playerIndex] = numberOfPlayersChosenController;
                        }
                        else
                        {
                            controllerConnected = false;
                            liveConnected = false;
                        }


                        GamerManager.Instance.SetMultiPlayerControl(numberOfPlayersChosenController, playerIndex, controllerConnected, liveConnected);

                        SoundManager.Instance.PlayCue("MenuSelect");

                        // Advances to the next player; the prompt text updates next frame, or
                        // setup ends when all are assigned.
                        numberOfPlayersChosenController++;
                }
            }

            // Now do the standard update (handle screen covering and fades)
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (staticContentDisposed)
            {
                return;
            }

            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Count stage: draws selectedPlayerCount silhouettes left to right from 10% of the
            // screen width, each one texture width apart.
            if (numberOfPlayers == 0)
            {
                spriteBatch.Begin();

                Vector2 playerLocation = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width * 0.1f,
                    ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 300 : 240);
                for (int i = 0; i < selectedPlayerCount; i++)
                {
                    // Multiplying White by TransitionAlpha / 255 fades the silhouettes with the
                    // screen transition.
                    spriteBatch.Draw(playerSilhouette, playerLocation, null, Color.White * (TransitionAlpha / 255f), 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    playerLocation.X = playerLocation.X + playerSilhouette.Width;
                }

                spriteBatch.End();
            }
            else if (numberOfPlayersChosenController < numberOfPlayers)
            {
                SpriteFont font = ScreenManager.BodySmallFont;
                Color color = Color.WhiteSmoke * (TransitionAlpha / 255f);

                spriteBatch.Begin();

                Vector2 position = Vector2.Zero;

                Vector2 playerLocation = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width * 0.1f,
                    ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 300 : 240);
                // Controller stage: the current player's silhouette uses the selected texture;
                // after all are assigned only the base menu is drawn.
                for (int i = 0; i < numberOfPlayers; i++)
                {
                    if (i == numberOfPlayersChosenController)
                    {
                        spriteBatch.Draw(playerSilhouetteSelected, playerLocation, null, Color.White * (TransitionAlpha / 255f), 0, position, 1, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(playerSilhouette, playerLocation, null, Color.White * (TransitionAlpha / 255f), 0, position, 1, SpriteEffects.None, 0);
                    }

                    playerLocation.X = playerLocation.X + playerSilhouette.Width;
                }

                spriteBatch.End();
            }
        }
    }
}
