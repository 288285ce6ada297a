/*
 * Shows one row of event cards for the chosen play mode, each with the player's medal and best
 * score, and routes the pick to the next screen. Textures are shared by every instance:
 * LoadStaticContent must run before any instance draws, and after UnloadStaticContent Draw does
 * nothing. In trial mode only events in the trial list can be picked and the others get locked
 * textures. Update watches for the switch to the full version and then reloads the textures and
 * enables every entry. The constructor builds a map from menu positions to full event indices,
 * which input handling, selection and drawing all read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using Fentato.Engine;

using AvaGlide.Gameplay;
using AvaGlide.HUD;

namespace AvaGlide
{
    /// <summary>
    /// Uses MenuEntries for the events that can be played in the current mode, while
    /// eventMenuEntry, eventScores and the event textures are indexed by position in the full
    /// challenge list.
    /// </summary>
    class EventSelectMenuScreen : MenuScreen
    {
        // A menu with all the main game modes in.

        //textures
        static Texture2D[] eventTextures;
        /// <summary>
        /// Set by UnloadStaticContent so Draw stops touching the released texture arrays. Cleared
        /// again by LoadStaticContent.
        /// </summary>
        static bool staticContentDisposed = false;
        /// <summary>
        /// Records that the shared textures were loaded with locked variants, so Update knows they
        /// must be reloaded once the game leaves trial mode.
        /// </summary>
        static bool staticContentIsTrial = false;
        /// <summary>
        /// Kept from LoadStaticContent so Update can reload the full textures later without being
        /// given a content manager.
        /// </summary>
        static ContentManager backgroundScreenContent;
        /// <summary>
        /// Holds five images: index 0 means no medal, then bronze up to platinum. Draw indexes it
        /// with a medal number plus one.
        /// </summary>
        static Texture2D[] medalImages;

        //menu entries
        MenuEntry[] eventMenuEntry;
        /// <summary>
        /// Indexed by position in ChallengeManager's challenge list, so the order must match that
        /// list and there must be at least as many strings as challenges.
        /// </summary>
        static string[] eventHelpText = { "No rules, no scoring - just enjoy the sky!",
                                          "Race through a simple course while grabbing stars.",
                                          "Race through a trickier course while grabbing stars.",
                                          "Race through a tough course while grabbing stars.",
                                          "Test your aim by dropping crates onto targets.",
                                          "Collect scattered stars to earn a high score.",
                                          "Work together to complete the course and grab stars.",
                                          "Combine your efforts to accurately hit the targets.",
                                          "Collaborate and collect as many stars as possible."};

        //Event display
        string levelName;
        string weatherName;
        static string[] medalNames = {"No Medal","Bronze", "Silver", "Gold", "Platinum" };
        /// <summary>
        /// One score per event in the full list, filled by UpdateScores. Free Flight's slot, and
        /// every slot when no level is set, is never assigned.
        /// </summary>
        Highscore[] eventScores;
        /// <summary>
        /// Holds the same array as ChallengeManager.Instance.ChallengeList. A menu position is
        /// turned into an event name through eventIDs and then this array.
        /// </summary>
        string[] fullEventList;
        /// <summary>
        /// Maps a position in MenuEntries to an index in fullEventList. Slots past the number of
        /// added entries stay -1, and Draw skips them.
        /// </summary>
        int[] eventIDs;

        /// <summary>
        /// Per-instance flag, separate from the shared staticContentIsTrial. The shared textures
        /// may already have been reloaded by another instance, but this screen's own entries still
        /// need enabling.
        /// </summary>
        bool createdInTrialMode = false;
        

        /// <summary>
        /// A null levelName means no level has been picked yet, so selecting an event goes on to
        /// level selection instead of gameplay.
        /// </summary>
        public EventSelectMenuScreen( string levelName, string weatherName)
            : base("Select Event")
        {
            this.levelName = levelName;
            this.weatherName = weatherName;

            //check which multiplayer mode is selected
            if (GamerManager.Instance.SplitScreen && GamerManager.Instance.Cooperative)
            {
                // Single-player keeps the "Select Event" title passed to the base constructor.
                menuTitle = "Select Co-op Event";
            }
            else if (GamerManager.Instance.SplitScreen && !GamerManager.Instance.Cooperative)
            {
                menuTitle = "Select Vs Event";
            }
            else if ( !GamerManager.Instance.SinglePlayer && !GamerManager.Instance.SplitScreen)
            {
                menuTitle = "Select Hot-Seat Event";
            }

            //increase space between menu items
            menuEntrySpacing = 85;

            droppedEntries = 0;


            //// Create the menu entries for the modes
            fullEventList = ChallengeManager.Instance.ChallengeList;
            // All three arrays are sized to the full challenge list. Entries are created for every
            // event, even those that are then left out of the menu.
            eventMenuEntry = new MenuEntry[fullEventList.Length];
            eventScores = new Highscore[fullEventList.Length];
            eventIDs = new int[fullEventList.Length];

            for (int i = 0; i < eventMenuEntry.Length; ++i)
            {
                // Clearing every slot to -1 marks the positions that no added entry fills.
                eventIDs[i] = -1;

                //don't add the event if using Hot-Seat and it's not playable in Hot-Seat

                eventMenuEntry[i] = new MenuEntry("", eventHelpText[i],true,true,false);
                eventMenuEntry[i].Selected += OnEventSelected;

                // An event is added only if its flag for the current mode is set. For example, if
                // only events 0 and 2 pass, MenuEntries holds two entries and eventIDs starts {0,
                // 2, -1, ...}.
                if( (GamerManager.Instance.SinglePlayer && ChallengeManager.Instance.EventsSolo[i]) ||
                    (GamerManager.Instance.SplitScreen  && GamerManager.Instance.Cooperative && ChallengeManager.Instance.EventsCoop[i]) ||
                    (GamerManager.Instance.SplitScreen  && !GamerManager.Instance.Cooperative && ChallengeManager.Instance.EventsVersus[i]) ||
                    (!GamerManager.Instance.SinglePlayer && !GamerManager.Instance.SplitScreen && ChallengeManager.Instance.EventsHotSeat[i]) )
                {
                    // MenuEntries.Count is read before the Add, so it is the position the new
                    // entry is about to take.
                    eventIDs[MenuEntries.Count] = i;
                    MenuEntries.Add(eventMenuEntry[i]);
                }
           
                // Runs once per loop pass, refreshing all scores each time. The result after the
                // loop is the same as one call.
                UpdateScores();
            }

            createdInTrialMode = false;
            // In trial mode every entry is first disabled, then only those whose name appears in
            // the trial list are enabled again. HandleInput skips the unavailable ones.
            if ( Guide.IsTrialMode )
            {
                createdInTrialMode = true;

                for (int i = 0; i < eventMenuEntry.Length; ++i)
                {
                    eventMenuEntry[i].CanSelect = false;
                    eventMenuEntry[i].IsAvailable = false;

                    //in trial mode, show events that are unlocked:
                    for (int s = 0; s < ChallengeManager.Instance.TrialChallengeList.Length; s++)
                    {
                        if (ChallengeManager.Instance.ChallengeList[i] == ChallengeManager.Instance.TrialChallengeList[s])
                        {
                            eventMenuEntry[i].CanSelect = true;
                            eventMenuEntry[i].IsAvailable = true;
                        }
                    }
                }
            }

            // Runs after availability is set, so the starting choice can take locked entries into
            // account.
            SelectStartingEntry();
        }

        /// <summary>
        /// Loads one texture per challenge, in challenge-list order, from a path built from the
        /// challenge name. Also loads the five medal images.
        /// </summary>
        public static void LoadStaticContent(ContentManager content)
        {
            eventTextures = new Texture2D[ChallengeManager.Instance.ChallengeList.Length];

            string texName = "";
            for (int i = 0; i < eventTextures.Length; ++i)
            {
                texName = "Textures/FE/Events/" + ChallengeManager.Instance.ChallengeList[i];
                // Assigned on every pass with the same value, so after the loop it holds the
                // content manager that Update will use for reloading.
                backgroundScreenContent = content;

                if (Guide.IsTrialMode)
                {
                    bool unlocked = false;
                    for (int s = 0; s < ChallengeManager.Instance.TrialChallengeList.Length; s++)
                    {
                        if (ChallengeManager.Instance.ChallengeList[i] == ChallengeManager.Instance.TrialChallengeList[s])
                        {
                            unlocked = true;
                            break;
                        }
                    }
                    if (!unlocked)
                    {
                        // Events outside the trial list load a "_Locked" variant of their texture
                        // instead.
                        texName += "_Locked";
                    }
                    // The flag ends up reflecting the trial state at the last loop pass. When the
                    // challenge list is empty it is left unchanged.
                    staticContentIsTrial = true;
                }
                else
                {
                    staticContentIsTrial = false;
                }

                eventTextures[i] = content.Load<Texture2D>(texName);
            }

            //medals
            medalImages = new Texture2D[5];
            // The order here sets the index meaning that Draw relies on: 0 is no medal, 4 is
            // platinum.
            medalImages[0] = content.Load<Texture2D>("Textures/Frontend/Medals_None");
            medalImages[1] = content.Load<Texture2D>("Textures/Frontend/Medals_Bronze");
            medalImages[2] = content.Load<Texture2D>("Textures/Frontend/Medals_Silver");
            medalImages[3] = content.Load<Texture2D>("Textures/Frontend/Medals_Gold");
            medalImages[4] = content.Load<Texture2D>("Textures/Frontend/Medals_Platinum");


            staticContentDisposed = false;
        }

        /// <summary>
        /// Disposes and nulls every shared texture. LoadStaticContent must run again before any
        /// instance can draw.
        /// </summary>
        public static void UnloadStaticContent()
        {
            for (int i = 0; i < eventTextures.Length; ++i)
            {
                eventTextures[i].Dispose();
                eventTextures[i] = null;
            }
            eventTextures = null;
            for( int i = 0; i < medalImages.Length; ++i)
            {
                medalImages[i].Dispose();
                medalImages[i] = null;
            }
            medalImages = null;
            staticContentDisposed = true;
        }

        /// <summary>
        /// Left and right move the selection around the row, wrapping at both ends and skipping
        /// unavailable entries. For example, with three entries, the first one selected and the
        /// third locked, left steps 0 → 2 (locked) → 1 and selects 1. If nothing else is available
        /// the loop stops back at the current entry, so the selection stays put.
        /// </summary>
        public override void HandleInput(InputManager input)
        {
            PlayerIndex playerIndex;
            if (input.IsChangeLeft(ControllingPlayer, out playerIndex) && MenuEntries.Count > 0)
            {
                SoundManager.Instance.PlayCue("MenuModify");
                int i = SelectedEntry;
                do
                {
                    --i;
                    if (i < 0)
                        i = MenuEntries.Count - 1;

                } while (i != SelectedEntry && !MenuEntries[i].IsAvailable);
                SelectedEntry = i;
            }
            else if( input.IsChangeRight(ControllingPlayer, out playerIndex) && MenuEntries.Count > 0)
            {
                SoundManager.Instance.PlayCue("MenuModify");
                int i = SelectedEntry;
                do
                {
                    ++i;
                    if (i >= MenuEntries.Count)
                        i = 0;

                } while (i != SelectedEntry && !MenuEntries[i].IsAvailable);
                SelectedEntry = i;
            }

            // Select needs at least one entry. Cancel works even on an empty menu.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex) && MenuEntries.Count > 0)
            {
                OnSelectEntry(SelectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Routes by context. With no level chosen it opens level selection. Free Flight starts
        /// play at once. Hot-seat and versus start play at once on a single or split view. Co-op
        /// and single-player open the challenge info screen first.
        /// </summary>
        public void OnEventSelected(object sender, PlayerIndexEventArgs e)
        {
            // SelectedEntry is a menu position, so it goes through eventIDs to get the index in
            // the full event list.
            string eventName = fullEventList[eventIDs[SelectedEntry]];
            string[] hintsAndTips = ChallengeManager.Instance.GetHintsAndTips( eventName );

            if( levelName != null )
            {
                if (eventName == "Free Flight")
                {
                    //in freeflight mode, highscores are not saved out
                    GamerManager.Instance.CurrentPlayer = 0;

                    GameplayScreen screen = new GameplayScreen(levelName, weatherName, eventName, 0, "FreeFlightMusic", null);
                    LoadingScreen.Load(ScreenManager, true, hintsAndTips, (PlayerIndex?)e.PlayerIndex, screen);


                }
                else if ( GamerManager.Instance.NumberOfPlayers > 1)
                {
                    // The condition is true for hot-seat and versus. Co-op split-screen falls
                    // through to the challenge info screen, as single-player does.
                    if (!GamerManager.Instance.SplitScreen || !GamerManager.Instance.Cooperative)
                    {
                        //in multiplayer modes, the player index should be set to 0 so that only one set
                        //of highscores is stored
                        GamerManager.Instance.CurrentPlayer = 0;

                        // Any arrangement except a single view uses the split-screen gameplay
                        // screen. Hot-seat's single view uses the ordinary GameplayScreen.
                        if (GamerManager.Instance.ScreenArrangement != CameraArrangement.Single)
                        {
                            GameplaySplitScreen screen = new GameplaySplitScreen(levelName, weatherName, eventName, 0, "Music_Gameplay1", GamerManager.Instance.ScreenArrangement);
                            LoadingScreen.Load(ScreenManager, true, hintsAndTips, (PlayerIndex?)e.PlayerIndex, screen);
                        }
                        else
                        {
                            GameplayScreen screen = new GameplayScreen(levelName, weatherName, eventName, 0, "Music_Gameplay1", null);
                            LoadingScreen.Load(ScreenManager, true, hintsAndTips, (PlayerIndex?)e.PlayerIndex, screen);
                        }
                    }
                    else
                    {
                        ScreenManager.AddScreen(new ChallengeInfoMenuScreen(eventName, levelName, weatherName), e.PlayerIndex);
                    }
                }
                else
                {
                    ScreenManager.AddScreen(new ChallengeInfoMenuScreen(eventName, levelName, weatherName), e.PlayerIndex);
                }
            }
            else
            {
                // No level yet: the event name is handed to level selection, which picks the world
                // next.
                ScreenManager.AddScreen(new LevelSelectMenuScreen(eventName), e.PlayerIndex);
            }
        }

        /// <summary>
        /// Runs every frame. The reload is done once for all instances via the shared flag, and
        /// backgroundScreenContent must be set and the textures not unloaded. Scores are refreshed
        /// each frame before the base update.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The textures are loaded with their normal names, with no "_Locked" suffix, replacing
            // the locked variants loaded in trial mode.
            if (staticContentIsTrial && !Guide.IsTrialMode)
            {
                //if the game was launched in trial mode and has now switched to the full version, reload the images and enable all events
                if (backgroundScreenContent != null && !staticContentDisposed)
                {
                    string texName = "";
                    for (int i = 0; i < eventTextures.Length; ++i)
                    {
                        texName = "Textures/FE/Events/" + ChallengeManager.Instance.ChallengeList[i];
                        eventTextures[i] = backgroundScreenContent.Load<Texture2D>(texName);
                        eventMenuEntry[i].CanSelect = true;
                        eventMenuEntry[i].IsAvailable = true;
                    }
                    staticContentIsTrial  = false;
                }
            }

            // Covers the case where another instance already did the shared reload, which would
            // leave this screen's entries disabled.
            if (createdInTrialMode && !Guide.IsTrialMode)
            {
                for (int i = 0; i < eventMenuEntry.Length; ++i)
                {
                    eventMenuEntry[i].CanSelect = true;
                    eventMenuEntry[i].IsAvailable = true;
                }
                createdInTrialMode = false;
            }

            UpdateScores();
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Fills eventScores by full event index from the leaderboard whose name joins the event's
        /// short name and the level's short world name, for the current player. Free Flight has no
        /// leaderboard, and nothing is read while no level is set.
        /// </summary>
        public void UpdateScores()
        {
            // Update the overall highscore rating
            for (int i = 0; i < eventMenuEntry.Length; ++i)
            {
                if (fullEventList[i] != "Free Flight" && levelName != null)
                {
                    string leaderboardName = ChallengeManager.Instance.ShortChallengeNameList[fullEventList[i]] + 
                        WorldManager.Instance.ShortWorldNameList[levelName];

                    eventScores[i] = HighscoreComponent.Instance.GetPlayerScore(leaderboardName, GamerManager.Instance.CurrentPlayer);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // After UnloadStaticContent the texture arrays are null, so drawing now would fail.
            if (staticContentDisposed)
            {
                return;
            }
            // Make sure our entries are in the right place before we draw them
            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // TransitionAlpha is on a 0–255 scale and is turned into a 0–1 factor that fades
            // everything drawn here.
            float alpha = TransitionAlpha / 255f;
            Color color = Color.White * alpha;
            float scale = 1.0f;
            SpriteFont medalFont = ScreenManager.FontSegoeSmall;


            // The cards sit in a row centred on the screen, spaced 150 pixels apart on viewports
            // taller than 600 and 116 otherwise. For example, on a 1280×720 viewport with three
            // entries the first card's centre is at 640 - 150*2/2 = 490, then 640 and 790, all at
            // y 400.
            spriteBatch.Begin();

            // Draw each menu entry in turn.
            Vector2 position = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2 -
                (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 150 : 116) * (MenuEntries.Count - 1) / 2, 
                ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 400 : 325);

            for (int i = 0; i < MenuEntries.Count; ++i)
            {
                // A -1 here means no event is mapped to this position, so nothing is drawn and the
                // x position does not advance.
                if (eventIDs[i] >= 0)
                {
                    // Set our button colours based on how highlighted the entry is
                    byte colourByte = (byte)(192 + MenuEntries[i].SelectionFade * (255 - 192));
                    // The grey level runs from 192 when not highlighted to 255 when fully
                    // selected, then is scaled by the transition alpha. For example, a selection
                    // fade of 0.5 gives 192 + 31 = 223.
                    color.R = (byte)(colourByte * alpha);
                    color.G = (byte)(colourByte * alpha);
                    color.B = (byte)(colourByte * alpha);

                    // Update the selection effect.
                    // You could trivially add extra effect here to make selected entries
                    // glow, pulsate, etc.
                    float pulsate = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6);
                    // Unselected cards draw at 0.9 (0.75 on small viewports). A fully selected
                    // card adds 0.1 plus a pulse of up to ±0.01, so a large-viewport card swings
                    // between 0.99 and 1.01.
                    scale = (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 0.9f : 0.75f) +
                        MenuEntries[i].SelectionFade * (0.1f + 0.01f * pulsate);
                    int bmpID = eventIDs[i];
                    //move the choice of letter into the centre
                    if (GamerManager.Instance.Cooperative && GamerManager.Instance.SplitScreen)
                    {
                        if (i == 0)
                        {
                            bmpID = 2;
                        }
                    }
                    // The origin is the texture's centre, so position marks the middle of each
                    // card.
                    spriteBatch.Draw(eventTextures[bmpID], position, null,
                        color, 0, new Vector2(eventTextures[eventIDs[i]].Width / 2f, eventTextures[eventIDs[i]].Height / 2f),
                        scale, 0, 0);

                    if (fullEventList[eventIDs[i]] != "Free Flight" && levelName != null)
                    {
                        // Medals and scores are drawn except in versus split-screen.
                        if (!GamerManager.Instance.SplitScreen || GamerManager.Instance.Cooperative)
                        {
                            string leaderboardName = ChallengeManager.Instance.ShortChallengeNameList[fullEventList[eventIDs[i]]] +
                                WorldManager.Instance.ShortWorldNameList[levelName];
                            // medalNumber plus one indexes medalImages, so the medal value must be
                            // between -1 (no medal) and 3 (platinum) to stay inside the five
                            // images.
                            int medalNumber = HighscoreComponent.Instance.GetCurrentMedal(leaderboardName, eventScores[eventIDs[i]].Score);
                            string medalScore = eventScores[eventIDs[i]].Score.ToString("N0");
                            Color medalTextColour = new Color(0, 192, 255) * (TransitionAlpha / 255.0f);
                            // A negative origin Y moves the image below the card's centre: about
                            // 100 pixels before scaling. The score text below uses 90.
                            spriteBatch.Draw(medalImages[medalNumber + 1], new Vector2(position.X , position.Y), null, color, 0,
                                new Vector2(medalImages[medalNumber + 1].Width / 2f, -100),
                                scale * 0.6f, 0, 0);
                            // A zero score shows only the medal image, with no number.
                            if (eventScores[eventIDs[i]].Score > 0)
                            {
                                spriteBatch.DrawString(medalFont, medalScore, new Vector2(position.X, position.Y), medalTextColour, 0,
                                                       new Vector2(medalFont.MeasureString(medalScore).X / 2, -90), scale*1.2f, 0, 1);
                            }
                        }
                    }
                    
                    // Only drawn entries advance the position, which keeps the row evenly spaced.
                    position.X += (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 150 : 116);
                }
            }

            spriteBatch.End();
        }


    }
}
