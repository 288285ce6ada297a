using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Fentato.Engine;

namespace AvaGlide
{
    /// <summary>
    /// Waits for a Start press from a controller other than the one that opened the menu, then
    /// makes sure both players are signed in with a storage device before opening level select.
    /// </summary>
    class SplitScreenMenuScreen : MenuScreen
    {
        #region Member Variables

        MenuEntry player2MenuEntry;

        bool pressedStart;
        PlayerIndex otherPlayerIndex;

        private const int CONTROLLER_COUNT = 4;

        // Name strings for the supported controllers.
        static readonly string[] playerNames =
        {
            "One", "Two", "Three", "Four"
        };

        /// <summary>
        /// One flag per controller, indexed by PlayerIndex, so the sign-in guide is shown at most
        /// once per pad while this screen is open. After that, an unsigned pad is taken as a guest.
        /// </summary>
        bool[] shownSignIn = new bool[CONTROLLER_COUNT];
        /// <summary>
        /// Slot 0 is the controlling player and slot 1 is the second player. The level select
        /// screen opens only once both are true.
        /// </summary>
        bool[] initialisedPlayers = new bool[2];

        #endregion

        #region Constructor

        public SplitScreenMenuScreen(bool cooperative)
            : base("Split-Screen")
        {
            menuEntrySpacing = 76;
            droppedEntries = 0;
            // Navigation stays off because the single entry is only a prompt. Progress comes from
            // Start presses, not from selecting the entry.
            canNavigate = false; // Player 1 is inputting

            // Create our menu entries.
            GamerManager.Instance.InitialiseMultiPlayer(ControllingPlayer.GetValueOrDefault(), 2, true, cooperative);

            initialisedPlayers[0] = false;
            player2MenuEntry = new MenuEntry(
                "Player 2 Press Start",
                "Set which controller Player 2 is using.",
                true, false, false);
            initialisedPlayers[1] = false;

            for (int i = 0; i < CONTROLLER_COUNT; ++i)
                shownSignIn[i] = false;

            MenuEntries.Add(player2MenuEntry);

            FindFirstAvailableEntry();
        }
        #endregion

        #region Handle Input

        public override void Update(GameTime gameTime,
                                    bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Nothing advances while the Guide is up. The Guide covers storage prompts and
            // sign-in, and this screen keeps polling until they are closed.
            if (!IsExiting && !Guide.IsVisible)
            {
                if (!initialisedPlayers[0])
                {
                    // Player one is input via the existing Start press that brought up this menu.
                    initialisedPlayers[0] = InitialisePlayer(0, ControllingPlayer.GetValueOrDefault());
                    GamerManager.Instance.CurrentPlayer = 0;
                }
                else if(!initialisedPlayers[1])
                {
                    // It doesn't make any sense to pause this game (unless you're both at the same desk!)
                    // so we only need to watch for another start button press for the second player.
                    PlayerIndex tempPlayerIndex = PlayerIndex.One;
                    // Start from the controlling pad is ignored, so the press that opened this
                    // menu can't also count as player two.
                    if (InputManager.Instance.IsNewButtonPress(Buttons.Start, null, out tempPlayerIndex) && tempPlayerIndex != ControllingPlayer)
                    {
                        // Player two controller detected.
                        // If there's a controller that's found a start button in the controller menu
                        // that's free and we've not dropped into the game yet,
                        // start the loading screen after player two's gamer storage was set up.
                        pressedStart = true;
                        otherPlayerIndex = tempPlayerIndex;
                        // This can return false while a storage or sign-in prompt is pending.
                        // pressedStart and otherPlayerIndex then let the next frames retry with
                        // the same pad without another Start press.
                        initialisedPlayers[1] = InitialisePlayer(1, tempPlayerIndex);
                    }
                    else if (pressedStart && !Guide.IsVisible)
                    {
                        initialisedPlayers[1] = InitialisePlayer(1, otherPlayerIndex);
                    }
                }

                // Reached on the same frame the second player succeeds. ExitScreen runs after
                // AddScreen, so the player never lands on an empty screen stack.
                if(initialisedPlayers[0] && initialisedPlayers[1])
                {
                    // Dropping into the game!
                    SoundManager.Instance.PlayCue("MenuSelect");
                    ScreenManager.AddScreen(new LevelSelectMenuScreen(null), ControllingPlayer);
                    ExitScreen();
                }
            }            

            // Allow base processing
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Returns true only when the pad's player is recorded in GamerManager. A false return
        /// means a prompt was raised and the caller must call again later.
        /// </summary>
        private bool InitialisePlayer(int player, PlayerIndex gamePadIndex)
        {
            bool signedIn = false;
            bool signedInLive = false;

            for (int i = 0; i < Gamer.SignedInGamers.Count; ++i)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[i];
                if (gamer.PlayerIndex == gamePadIndex)
                {
                    // Guests and pads whose storage choice was already rejected are let through
                    // without a device. Everyone else is prompted until a valid device exists.
                    if (!StorageManager.Instance.HasValidPlayerStorageDevice(gamePadIndex) && !StorageManager.Instance.PlayerDeviceRejected(gamePadIndex) && !gamer.IsGuest)
                        // If the storage device is rejected because of user input we use the guest state instead,
                        // however, guests cannot enter our high score table so the UI looks different. 
                        // The guest avatar also looks different from the old avatar but we accept this minor issue.
                    {
                        StorageManager.Instance.PromptForPlayerDevice(gamePadIndex);
                        return false; // Must return until storage info is valid! So that the working screen doesn't appear!
                    }

                    signedIn = true;
                    signedInLive = gamer.IsSignedInToLive;
                    break;
                }
            }

            // The sign-in guide appears only on the first attempt for this pad. On later attempts
            // the player continues as a guest with signedIn false.
            if (!signedIn && !shownSignIn[(int)gamePadIndex])
            {
                // This controller isn't in our player list, 
                // so bring up the sign in interface and ask the user to sign on this controller to become a player.
                try
                {
                    shownSignIn[(int)gamePadIndex] = true;
                    // 4 is the maximum panes the guide may show, not a pad index. Guide exceptions
                    // are swallowed so that a failed guide call still returns false and retries on
                    // the next frame.
                    Guide.ShowSignIn(4, false);
                }
                catch (Exception)
                {
                }
                return false; // Must return until storage info is valid! So that the working screen doesn't appear!
            }
            else if (!signedIn)
            {
                // They are guest, don't show that they are logged into live!
                signedInLive = false;
            }

            GamerManager.Instance.SetMultiPlayerControl(player, gamePadIndex, signedIn, signedInLive);
            return true;
        }

        #endregion
    }
}
