using System;
using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvaGlide
{
	/// <summary>
	/// The main menu screen is the first thing displayed when the game starts up.
	/// </summary>
	class MainMenuScreen : MenuScreen
	{
		MenuEntry purchaseMenuEntry;
		MenuEntry multiplayerMenuEntry;
		MenuEntry scoreboardsMenuEntry;

		/// <summary>
		/// Constructor fills in the menu contents.
		/// </summary>
		public MainMenuScreen() : base("Main Menu")
		{
			TransitionOnTime = TimeSpan.FromSeconds(0.10f);

			// Create our menu entries.
			MenuEntry challengesMenuEntry = new MenuEntry("Single Player", "Earn medals across various events and environments!", true, true, false);
			multiplayerMenuEntry = new MenuEntry("Multiplayer", "Compete against or alongside your friends.", true, true, false);
			scoreboardsMenuEntry = new MenuEntry("Scoreboards", "See how your performance ranks around the world!", true, true, false);
			MenuEntry optionsMenuEntry = new MenuEntry("Help & Options", "Learn how to play the game, and adjust settings.", true, true, false);
			MenuEntry exitMenuEntry = new MenuEntry("Exit Game", "Leave the game and return to the Xbox Dashboard.", true, true, false);

			// Hook up menu event handlers.
			challengesMenuEntry.Selected += ChallengesMenuEntrySelected;
			multiplayerMenuEntry.Selected += MultiplayerMenuEntrySelected;
			scoreboardsMenuEntry.Selected += ScoreboardsMenuEntrySelected;
			optionsMenuEntry.Selected += HelpAndOptionsMenuEntrySelected;
			exitMenuEntry.Selected += ExitMenuEntrySelected;

			// Add entries to the menu.
			MenuEntries.Add(challengesMenuEntry);
			MenuEntries.Add(multiplayerMenuEntry);
			MenuEntries.Add(scoreboardsMenuEntry);
			MenuEntries.Add(optionsMenuEntry);

			// In trial mode, offer the unlock entry
			if (Guide.IsTrialMode)
			{
				// This entry exists only when the game starts in trial mode. The Update method
				// removes it once the game is purchased.
				purchaseMenuEntry = new MenuEntry("Unlock Full Version", "Upgrade to the full version for just 80 Microsoft Points!", true, true, false);
				purchaseMenuEntry.Selected += PurchaseMenuEntrySelected;

				MenuEntries.Add(purchaseMenuEntry);

				// Disable multiplayer and score boards
				multiplayerMenuEntry.CanSelect = false;
				// Trial mode both greys out and blocks multiplayer and scoreboards. Update
				// restores both once the game is purchased.
				multiplayerMenuEntry.IsAvailable = false;
				scoreboardsMenuEntry.CanSelect = false;
				scoreboardsMenuEntry.IsAvailable = false;
			}

			// Add exit
			MenuEntries.Add(exitMenuEntry);

			// The main menu is the root screen, so cancelling must not close it. OnCancel is also
			// empty.
			canCancel = false;
			SelectStartingEntry();

			// The highscore component is enabled only after three seconds on this menu with a
			// valid storage device.
			enableHighscoresComponentTime = 3.0f;
		}

		float enableHighscoresComponentTime = 0;

		/// <summary>
		/// Load graphics content for the game screen.
		/// </summary>
		public override void LoadContent()
		{
			// Clear whoever's in control
			ControllingPlayer = null;

			// Base load
			base.LoadContent();
		}

		/// <summary>
		/// Allows the screen the chance to update itself.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// The countdown pauses whenever no valid storage device is present, and stops once the
			// component is enabled.
			if (HighscoreComponent.Instance.Enabled == false && StorageManager.Instance.HasValidStorageDevice)
			{
				enableHighscoresComponentTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (enableHighscoresComponentTime <= 0)
				{
					HighscoreComponent.Instance.Enabled = true;
				}
			}
			
			// Remove the purchase menu item when someone purchases the game
			if (!Guide.IsTrialMode && purchaseMenuEntry != null)
			{
				// The selection moves before the entry is removed, so it never points at the
				// removed purchase item.
				FindFirstAvailableEntry();
				
				MenuEntries.Remove(purchaseMenuEntry);
				purchaseMenuEntry = null;
				
				multiplayerMenuEntry.CanSelect = true;
				multiplayerMenuEntry.IsAvailable = true;
				scoreboardsMenuEntry.CanSelect = true;
				scoreboardsMenuEntry.IsAvailable = true;
			}

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		#region Handle Input

		/// <summary>
		/// Event handler for when the Single Player menu entry is selected.
		/// </summary>
		void ChallengesMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			// Newly initialise single player
			GamerManager.Instance.InitialiseSinglePlayer(e.PlayerIndex);

			// Set up single view
			GamerManager.Instance.ScreenArrangement = CameraArrangement.FrontSingle;

			// Go to level select
			ScreenManager.AddScreen(new LevelSelectMenuScreen(null), e.PlayerIndex);
		}

		/// <summary>
		/// Event handler for when the Free Flight menu entry is selected.
		/// </summary>
		void FreeFlightMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			// Newly initialise single player
			GamerManager.Instance.InitialiseSinglePlayer(e.PlayerIndex);

			// Set up single view
			GamerManager.Instance.ScreenArrangement = CameraArrangement.FrontSingle;

			// Go to level select
			ScreenManager.AddScreen(new LevelSelectMenuScreen("Free Flight"), e.PlayerIndex);
		}

		/// <summary>
		/// Event handler for when the Multiplayer Menu entry is selected.
		/// </summary>
		void MultiplayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			ScreenManager.AddScreen(new MultiplayerTypeMenuScreen(), e.PlayerIndex);
		}

		/// <summary>
		/// Event handler for when the How To Play menu entry is selected.
		/// </summary>
		void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			ScreenManager.AddScreen(new HowToPlayMenuScreen(), e.PlayerIndex);
		}
		
		/// <summary>
		/// Event handler for when the High Scores menu entry is selected.
		/// </summary>
		void ScoreboardsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			ScreenManager.AddScreen(new ScoreboardsMenuScreen(), e.PlayerIndex);
		}

		/// <summary>
		/// Event handler for when the Help & Options menu entry is selected.
		/// </summary>
		void HelpAndOptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			ScreenManager.AddScreen(new HelpAndOptionsMenuScreen(), e.PlayerIndex);
		}
		
		/// <summary>
		/// Event handler for when the Unlock Full Version menu entry is selected.
		/// </summary>
		void PurchaseMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			bool isSignedInToLive = false;
			SignedInGamer gamer = null;
			// The search stops at the first gamer on this controller who is signed in to Live. If
			// none is found, gamer holds the last signed-in gamer, but the sign-in branch is taken
			// instead.
			for (int iGamer = 0; iGamer < Gamer.SignedInGamers.Count; iGamer++) 
			{
				gamer = Gamer.SignedInGamers[iGamer];
				if (gamer.IsSignedInToLive && gamer.PlayerIndex == e.PlayerIndex)
				{
					isSignedInToLive = true;
					break;
				}
			}
            // Guide calls can throw, for example when the Guide is already visible. Such failures
            // are swallowed so the menu keeps running.
            try
            {
                //Sign-in 
                if (!isSignedInToLive)
                {
                    // Opens sign-in for up to four panes, limited to online-enabled profiles.
                    Guide.ShowSignIn(4, true);
                }
                //Show Market Place Blade
                else if(isSignedInToLive && gamer != null && gamer.Privileges.AllowPurchaseContent)
                {
                    Guide.ShowMarketplace(e.PlayerIndex);
                }
                //Account not allowed to purchase content
                else
                {
                    MessageBoxScreen messageBox = new MessageBoxScreen("The profile you are signed in with cannot purchase LIVE content", false);
                    ScreenManager.AddScreen(messageBox, e.PlayerIndex);
                }
            }
            catch (Exception)
            {
            }
		}

		/// <summary>
		/// Event handler for when the Exit menu entry is selected.
		/// </summary>
		void ExitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			// Highscores are queued for saving before the exit prompt, so they are saved even if
			// the prompt is then declined.
			HighscoreComponent.Instance.SaveSoon();

			// Confirm exit
			MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(
				"Are you sure you want to exit?");

			confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

			ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);
		}

		/// <summary>
		/// Cancelling the main menu does nothing.
		/// </summary>
		protected override void OnCancel(PlayerIndex playerIndex)
		{
		}

		/// <summary>
		/// Exits the game, showing an upsell first when in trial mode.
		/// </summary>
		void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
		{
			// We're in trial mode, so we want to show an upsell before exiting
			if (Guide.IsTrialMode && UpsellScreen.Instance == null)
			{
				var upsellScreen = new UpsellScreen();
				// An upsell reached from exit cannot return to the game.
				upsellScreen.AllowContinue = false;
				
				ScreenManager.AddScreen(upsellScreen, null);
			}
			else
			{
				ScreenManager.Game.Exit();
			}
		}

		#endregion
	}
}
