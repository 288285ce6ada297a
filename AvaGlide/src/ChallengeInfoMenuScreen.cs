using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

using AvaGlide.Gameplay;

using Fentato.Engine;

namespace AvaGlide
{
    class ChallengeInfoMenuScreen : MenuScreen
    {
        #region Fields
        /// <summary>
        /// Content manager for gameplay screen specific items
        /// </summary>
        ContentManager content;
        /// <summary>
        /// Set when a ghost is selected via the ChooseGhostScreen
        /// </summary>
        ScoreWithGhost ghost = null;
        /// <summary>
        /// The clean name of the event (e.g. no "_Main" appended to it)
        /// </summary>
        string eventName;
        /// <summary>
        /// The selected world that will be played on
        /// </summary>
        string worldName;
        /// <summary>
        /// The selected weather that will be used on the level
        /// </summary>
        string weatherName;
        /// <summary>
        /// The index of the chosen event in the scoreboard (or all events if index is past the final event)
        /// </summary>        
        int selectedEvent = ChallengeManager.Instance.FullChallengeList.Length;
        /// <summary>
        /// The index of the chosen world in the scoreboard (or all events if index is past the final event)
        /// </summary>  
        int selectedWorld = WorldManager.Instance.WorldList.Length;
        /// <summary>
        /// The names of the possible scoreboard filters
        /// </summary>
        string[] filterList = new string[] { "Global", "Local", "Friends" };
        /// <summary>
        /// The currently active filter
        /// </summary>
        MenuEntry filterMenuEntry;
        /// <summary>
        /// The currently active page
        /// </summary>
        MenuEntry pageMenuEntry;
        /// <summary>
        /// The index of the selected filter
        /// </summary>
        int selectedFilter = 0;
        /// <summary>
        /// The index of the selected page
        /// </summary>
        int selectedPage = 1;
        /// <summary>
        /// The total number of pages available
        /// </summary>
        int totalPages = 1;

        /// <summary>
        /// A short version of the event and world name for identification purposes
        /// </summary>
        string shortEventName;
        /// <summary>
        /// The score of the current user
        /// </summary>
        Highscore eventScore;
        /// <summary>
        /// The gamertag of the current player
        /// </summary>
        string controllingPlayersName;
        /// <summary>
        /// The array of highscores that the scoreboards will show
        /// </summary>
        List<Highscore> highScores = null;

        /// <summary>
        /// The texture that contains the background for the scoreboards
        /// </summary>
        Texture2D scoreboardBackground;

        /// <summary>
        /// Whether the static content has been disposed of
        /// </summary>
        static bool staticContentDisposed = false;

        /// <summary>
        /// The medals images that are to be shown next to the scoreboards
        /// </summary>
        static Texture2D[] medalImages;
        #endregion

        #region Initialization
        /// <summary>
        /// A menu screen that prepares then displays the interface for challenge info
        /// </summary>
        public ChallengeInfoMenuScreen(string eventName, string worldName, string weatherName)
            : base("Challenge Info")
        {
            this.eventName = eventName;
            this.worldName = worldName;
            this.weatherName = weatherName;

            // Take local values and get relevant objects to
            shortEventName = ChallengeManager.Instance.ShortChallengeNameList[eventName] + WorldManager.Instance.ShortWorldNameList[worldName];
            
            // Get the score information
            eventScore = HighscoreComponent.Instance.GetPlayerScore(shortEventName, GamerManager.Instance.CurrentPlayer);
            
            menuEntrySpacing = 60;
            droppedEntries = 0;

            // Find the selection menu information
            for (int i = 0; i < ChallengeManager.Instance.FullChallengeList.Length; i++)
            {
                if (ChallengeManager.Instance.FullChallengeList[i] == eventName)
                {
                    selectedEvent = i;
                    break;
                }
            }

            for (int i = 0; i < WorldManager.Instance.WorldList.Length; i++)
            {
                if (WorldManager.Instance.WorldList[i] == worldName)
                {
                    selectedWorld = i;
                    break;
                }
            }

            // Create the menu entries
            MenuEntry changeEvent = new MenuEntry("Event", "View combined or event specific scoreboards.", false, false, true);
            MenuEntry changeWorld = new MenuEntry("Level", "View combined or level specific scoreboards.", false, false, true);
            filterMenuEntry = new MenuEntry("Filter", "View local, friends, or global scoreboards.", true, false, true);
            pageMenuEntry = new MenuEntry("Page", "Scroll through the scoreboard pages.", true, false, true);
            MenuEntry selectGhostMenuEntry = new MenuEntry("Start", "Start the challenge.", true, true, false);

            // Hook up menu event handlers.
            filterMenuEntry.ChangeLeft += FilterMenuEntryPrevious;
            filterMenuEntry.ChangeRight += FilterMenuEntryNext;
            pageMenuEntry.ChangeLeft += PageMenuEntryPrevious;
            pageMenuEntry.ChangeRight += PageMenuEntryNext;
            selectGhostMenuEntry.Selected += OnStart;

            // Add entries to the menu.
            MenuEntries.Add(changeWorld);
            MenuEntries.Add(changeEvent);
            MenuEntries.Add(filterMenuEntry);
            MenuEntries.Add(pageMenuEntry);
            MenuEntries.Add(selectGhostMenuEntry);

            // The schmick precaching system means that we have to poll the entires for it
            FindLastAvailableEntry();

            // An extra screen to choose ghosts
            if (!GamerManager.Instance.SplitScreen || !GamerManager.Instance.Cooperative)
            {
                canOther = true;
                buttonMessages[3] = "Select Ghost";
            }
            
            // Increase the rate in which score updates are downloaded
            HighscoreComponent.Instance.TimeBetweenSaves = 60;
        }

        /// <summary>
        /// Load graphics content for the static aspects.
        /// </summary>
        public static void LoadStaticContent(ContentManager content)
        {
            // Slot 0 holds the "no medal" image. Draw loops from 1, so only the four earned medals
            // appear, and currentMedal is shifted by one to match these slots.
            medalImages = new Texture2D[5];
            medalImages[0] = content.Load<Texture2D>("Textures/Frontend/Medals_None");
            medalImages[1] = content.Load<Texture2D>("Textures/Frontend/Medals_Bronze");
            medalImages[2] = content.Load<Texture2D>("Textures/Frontend/Medals_Silver");
            medalImages[3] = content.Load<Texture2D>("Textures/Frontend/Medals_Gold");
            medalImages[4] = content.Load<Texture2D>("Textures/Frontend/Medals_Platinum");
            // Clears the flag so that Draw, which bails out while the textures are disposed,
            // starts drawing again after a reload.
            staticContentDisposed = false;
        }

        public static void UnloadStaticContent()
        {
            for(int i = 0; i < medalImages.Length; ++i)
            {
                medalImages[i].Dispose();
                medalImages[i] = null;
            }
            medalImages = null;
            staticContentDisposed = true;
        }

        /// <summary>
        /// Load graphics content for this screen. This uses a ContentManager
        /// owned by this screen, which is unloaded when the screen is unloaded.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only once, so repeated LoadContent calls reuse the
            // same instance.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);
            }

            scoreboardBackground = content.Load<Texture2D>("Textures/FE/ChallengeInfoBackground");

            // A null ControllingPlayer falls back to PlayerIndex.One through GetValueOrDefault.
            // The same fallback is used in the sign-in handlers.
            controllingPlayersName = GamerManager.Instance.NameFromPlayer(ControllingPlayer.GetValueOrDefault());

            // These subscriptions are removed in UnloadContent. Each one must stay paired there,
            // or the screen will keep receiving events after it is gone.
            HighscoreComponent.Instance.HighscoresChanged += Scoreboard_HighscoresChanged;
            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;
            // Fills the board immediately instead of waiting for the first HighscoresChanged
            // event.
            UpdateScores();
        }

        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            if (e.Gamer.PlayerIndex == ControllingPlayer.GetValueOrDefault())
            {
                controllingPlayersName = e.Gamer.Gamertag;
            }
        }
        
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (e.Gamer.PlayerIndex == ControllingPlayer.GetValueOrDefault())
            {
                // On sign-out the name is asked for again from GamerManager rather than cleared,
                // so some name is still available to draw.
                controllingPlayersName = GamerManager.Instance.NameFromPlayer(ControllingPlayer.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Unload graphics content used by this screen.
        /// </summary>
        public override void UnloadContent()
        {
            HighscoreComponent.Instance.TimeBetweenSaves = 120;
            HighscoreComponent.Instance.HighscoresChanged -= Scoreboard_HighscoresChanged;

            SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
            SignedInGamer.SignedOut -= SignedInGamer_SignedOut;
            content.Unload();
        }
        #endregion

        #region Scoreboards
        /// <summary>
        /// Selects or clears a ghost when the controlling player uses the extended action
        /// </summary>
        public override void HandleInput(InputManager input)
        {
            base.HandleInput(input);

            PlayerIndex player = PlayerIndex.One;

            if (!GamerManager.Instance.SplitScreen || !GamerManager.Instance.Cooperative)
            {
                // Any player may press the action, but only the controlling player toggles the
                // ghost.
                if (input.IsExtendedAction(ControllingPlayer, out player))
                {
                    if (player == ControllingPlayer)
                    {
                        // Clear the chosen ghost if there is one, otherwise choose one
                        ghost = ChooseGhostScreen.GetChosenGhostWithScoreForEvent(eventName, worldName);
                        if (ghost != null)
                        {
                            SoundManager.Instance.PlayCue("MenuCancel");
                            ChooseGhostScreen.ClearGhost();
                        }
                        else
                        {
                            SoundManager.Instance.PlayCue("MenuSelect");
                            FindLastAvailableEntry();
                            ScreenManager.AddScreen(new ChooseGhostScreen(eventName, worldName), ControllingPlayer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for when the Filter menu entry is changed to the left.
        /// </summary>
        void FilterMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            // Switch what scoreboard is going to be viewed
            selectedFilter--;
            if (selectedFilter < 0)
            {
                selectedFilter = filterList.Length - 1;
            }

            // When the choice switches, we should revert to the first page
            selectedPage = 1;

            // Update the scoreboard
            UpdateScores();
        }

        /// <summary>
        /// Event handler for when the Filter menu entry is changed to the right.
        /// </summary>
        void FilterMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            // Switch what scoreboard is going to be viewed
            selectedFilter++;
            if (selectedFilter >= filterList.Length)
            {
                selectedFilter = 0;
            }

            // When the choice switches, we should revert to the first page
            selectedPage = 1;

            // Update the scoreboard
            UpdateScores();
        }

        /// <summary>
        /// Event handler for when the Page menu entry is changed to the left.
        /// </summary>
        void PageMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            // Switch what page of the scoreboard is being viewed
            selectedPage--;
            // Page browsing wraps in both directions. Going back from page 1 lands on totalPages.
            if (selectedPage < 1)
            {
                selectedPage = totalPages;
            }
        }

        /// <summary>
        /// Event handler for when the Page menu entry is changed to the right.
        /// </summary>
        void PageMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            // Switch what page of the scoreboard is being viewed
            selectedPage++;
            if (selectedPage > totalPages)
            {
                selectedPage = 1;
            }
        }

        /// <summary>
        /// Event handler for when the Start option is selected.
        /// </summary>
        void OnStart(object sender, PlayerIndexEventArgs e)
        {
            GameScreen NewGameplayScreen = null;

            // Cooperative split screen never passes a ghost. Every other mode picks up whichever
            // ghost is currently chosen for this event and world.
            if (GamerManager.Instance.SplitScreen && GamerManager.Instance.Cooperative)
            {
                NewGameplayScreen = new GameplaySplitScreen(worldName, weatherName, eventName, 0, "Music_Gameplay1",GamerManager.Instance.ScreenArrangement);
            }
            else
            {
                // Clear previous score and set the player to the controlling player
                GamerManager.Instance.CurrentPlayer = 0;
                NewGameplayScreen = new GameplayScreen(worldName, weatherName, eventName, 0, "Music_Gameplay1", ChooseGhostScreen.GetChosenGhostWithScoreForEvent(eventName, worldName));
            }

            LoadingScreen.Load(ScreenManager, true, ChallengeManager.Instance.GetHintsAndTips(eventName), e.PlayerIndex, NewGameplayScreen);
        }

        /// <summary>
        /// Updates the highscore list based on inputs
        /// </summary>
        void UpdateScores()
        {
            // Create list to start with
            List<Highscore> allEventScores = null;

            // Accumulate all events so that scores can be combined, or just the selected one
            List<string> eventNames = new List<string>();
            // An index equal to the list length is the "all events" marker. The fields start at
            // that value and keep it when the constructor finds no matching name.
            if (selectedEvent == ChallengeManager.Instance.FullChallengeList.Length)
            {
                for (int i = 0; i < ChallengeManager.Instance.FullChallengeList.Length; i++)
                {
                    eventNames.Add(ChallengeManager.Instance.FullChallengeList[i]);
                }
            }
            else
            {
                eventNames.Add(ChallengeManager.Instance.FullChallengeList[selectedEvent]);
            }

            // Accumulate all the worlds so that scores can be combined, or just the selected one
            List<string> worldNames = new List<string>();
            // The world index follows the same rule: length means every world is combined into the
            // board.
            if (selectedWorld == WorldManager.Instance.WorldList.Length)
            {
                for (int i = 0; i < WorldManager.Instance.WorldList.Length; i++)
                {
                    worldNames.Add(WorldManager.Instance.WorldList[i]);
                }
            }
            else
            {
                worldNames.Add(WorldManager.Instance.WorldList[selectedWorld]);
            }

            // Get every world and event from the current range
            for (int world = 0; world < worldNames.Count; world++)
            {
                for (int eventid = 0; eventid < eventNames.Count; eventid++)
                {
                    // Get informaiton
                    List<Highscore> eventScores = null;
                    // The filter is chosen by comparing the display strings in filterList, so
                    // renaming an entry there also means changing these comparisons.
                    if (filterList[selectedFilter] == "Global")
                    {
                        eventScores = HighscoreComponent.Instance.GetGlobalHighscores(ChallengeManager.Instance.ShortChallengeNameList[eventNames[eventid]] + WorldManager.Instance.ShortWorldNameList[worldNames[world]]);
                    }
                    else if (filterList[selectedFilter] == "Local")
                    {
                        eventScores = HighscoreComponent.Instance.GetLocalHighscores(ChallengeManager.Instance.ShortChallengeNameList[eventNames[eventid]] + WorldManager.Instance.ShortWorldNameList[worldNames[world]]);
                    }
                    else if (filterList[selectedFilter] == "Friends")
                    {
                        eventScores = HighscoreComponent.Instance.GetFriendsHighscores(ChallengeManager.Instance.ShortChallengeNameList[eventNames[eventid]] + WorldManager.Instance.ShortWorldNameList[worldNames[world]], ControllingPlayer, true);
                    }

                    // Add the information 
                    if (eventScores != null)
                    {
                        if (allEventScores == null)
                        {
                            allEventScores = new List<Highscore>();
                        }
                        allEventScores.AddRange(eventScores);
                    }
                }
            }

            // Sort the array if it is not just a simple case of getting a scoreboard
            if (selectedEvent >= ChallengeManager.Instance.FullChallengeList.Length || selectedWorld >= WorldManager.Instance.WorldList.Length)
            {
                highScores = DuplicateMergeAndSortScores(allEventScores);
            }
            else
            {
                highScores = allEventScores;
            }

            if (highScores == null)
            {
                selectedPage = 1;
                totalPages = 1;
            }
            else
            {
                const int maxScores = 5;

                // Page count is a ceiling division over five rows. For example, 12 scores give 12
                // / 5 = 2 with remainder 2, so there are 3 pages.
                totalPages = highScores.Count / maxScores;
                if ((highScores.Count % maxScores) > 0)
                {
                    totalPages++;
                }

                // An empty list still counts as one page, so the "1/1" display and the wrap-around
                // in the page handlers never reach page 0.
                if (totalPages == 0)
                {
                    totalPages = 1;
                }

                // Clamps the page after the list is rebuilt. A refresh that shrinks the list would
                // otherwise leave the screen on a page past the end.
                if (selectedPage < 1)
                {
                    selectedPage = 1;
                }
                else if (selectedPage > totalPages)
                {
                    selectedPage = totalPages;
                }
            }
        }

        /// <summary>
        /// Processes a highscore list by merging scores of the same user and then
        /// updating the ranks accordingly
        /// </summary>
        /// <returns>The new and chanaged list</returns>
        List<Highscore> DuplicateMergeAndSortScores(List<Highscore> newHighScores)
        {
            // Returns null rather than an empty list when no scoreboard query produced a result,
            // so UpdateScores keeps its single-page, no-scores state.
            if (newHighScores == null)
            {
                return null;
            }

            // Duplicate the list and its contents
            List<Highscore> tempHighScores = new List<Highscore>(newHighScores.Count);
            foreach (Highscore newHighScore in newHighScores)
            {
                tempHighScores.Add(newHighScore.Clone());
            }

            // Merge users that are in more than one world
            // SCORES ARE UNSORTED SO NEED A FULL COMPARISON PASS
            {
                List<Highscore> mergedList = tempHighScores;

                // The first user gets their score combined, the second deleted
                for (int i = 0; i < mergedList.Count; i++)
                {
                    Highscore currentScore = mergedList[i];
                    for (int j = i + 1; j < mergedList.Count; j++)
                    {
                        Highscore secondScore = mergedList[j];
                        // Entries with the same gamer string are treated as one player, so a
                        // player listed on three worlds ends up as one row holding the sum of all
                        // three scores.
                        if (secondScore.Gamer == currentScore.Gamer)
                        {
                            currentScore.Score += secondScore.Score;
                            // Removing the later duplicate and stepping j back by one keeps the
                            // scan from skipping the entry that shifts down into slot j.
                            mergedList.RemoveAt(j);
                            j--;
                        }

                    }
                }

                // Sort and assign new ranking values
                mergedList.Sort();
                for (int i = 0; i < mergedList.Count; i++)
                {
                    mergedList[i].Rank = i + 1;
                }

                return mergedList;
            }
        }
        #endregion

        #region Update and Drawing

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update the score displayed to the curently chosen one
            ghost = ChooseGhostScreen.GetChosenGhostWithScoreForEvent(eventName, worldName);
            if (ghost != null)
            {
                // Diable filters and pagination
                filterMenuEntry.IsAvailable = false;
                pageMenuEntry.IsAvailable = false;

                // Enhance the choose ghost screen action
                buttonMessages[3] = "Clear Ghost";
            }
            else
            {
                // When it no longer has ghost data, re-enable filters and pagination
                filterMenuEntry.IsAvailable = true;
                pageMenuEntry.IsAvailable = true;

                // Enhance the choose ghost screen action
                buttonMessages[3] = "Select Ghost";
            }
        }

        /// <summary>
        /// Draw the menu together with the scoreboard and medal information
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // If the data has been deleted, then don't display
            if (ChallengeInfoMenuScreen.staticContentDisposed)
            {
                return;
            }

            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont spriteFont = ScreenManager.FontSegoeSmall;

            // Generic Y value used to count downwards the scoreboard
            float position = 1f;

            // Get default text colour
            Color textColor = Color.White * (TransitionAlpha / 255f);

            // Get default text colour
            Color myNameColor = new Color(255, 224, 0) * (TransitionAlpha / 255f);
            
            //------------------Draw Scoreboard------------------//
            spriteBatch.Begin();

            // Draws the level name
            Vector2 textPosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width * 0.1f, ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 225 : 285));
            string levelNameText = null;
            if (selectedWorld == WorldManager.Instance.WorldList.Length)
            {
                levelNameText = "Total";
            }
            else
            {
                levelNameText = WorldManager.Instance.WorldList[selectedWorld];
            }
            spriteBatch.DrawString(spriteFont, levelNameText, textPosition, textColor, 0f, Vector2.Zero, position, SpriteEffects.None, 0f);

            // Add a spacer
            int spacing = menuEntrySpacing;
            if(ScreenManager.GraphicsDevice.Viewport.Height > 600)
            {
                spacing = menuEntrySpacing + 8;
            }
            textPosition.Y += spacing;

            // Draws the event name
            string eventNameText = null;
            if (selectedEvent == ChallengeManager.Instance.FullChallengeList.Length)
            {
                eventNameText = "Total";
            }
            else
            {
                eventNameText = ChallengeManager.Instance.ChallengeDisplayNames[ChallengeManager.Instance.FullChallengeList[selectedEvent]];
            }
            spriteBatch.DrawString(spriteFont, eventNameText, textPosition, textColor, 0f, Vector2.Zero, position, SpriteEffects.None, 0f);

            // Draws the filter type
            textPosition.Y += spacing;
            spriteBatch.DrawString(spriteFont, filterList[selectedFilter], textPosition, textColor, 0f, Vector2.Zero, position, SpriteEffects.None, 0f);

            // Draws the current page out of the total
            textPosition.Y += spacing;
            string scoreboardPageText = string.Format("{0}/{1}", selectedPage, totalPages);
            spriteBatch.DrawString(spriteFont, scoreboardPageText, textPosition, textColor, 0f, Vector2.Zero, position, SpriteEffects.None, 0f);

            //---------------Draw Scoreboard Background---------------//
            Rectangle background = new Rectangle(((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 320 : 400), ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 190 : 245), ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 420 : 520), ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 270 : 320));
            spriteBatch.Draw(scoreboardBackground, background, Color.White * (TransitionAlpha / 255f));

            int columnX = ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 380 : 480); 
            Vector2 textOrigin = Vector2.Zero;

            // Display cup score and user information
            int currentMedal = (HighscoreComponent.Instance.GetCurrentMedal(shortEventName, eventScore.Score) + 1);
            string myScoreText = eventScore.Score.ToString("N0");
            string[] medalScoreTexts = new string[medalImages.Length];
            Color medalColor = textColor * (TransitionAlpha / 255f);

            // Draw scores for next medal and for current medal
            float medalScale = ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 0.6f : 0.7f);
            // Each target is looked up from the previous one, so the thresholds are visited in
            // increasing order starting from 0.
            long previousScore = 0;
            for (int i = 1; i < medalImages.Length; i++)
            {
                previousScore = HighscoreComponent.Instance.GetScoreForNextMedal(shortEventName, previousScore);
                medalScoreTexts[i] = previousScore.ToString("N0");

				textPosition = new Vector2(((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 290 : 375) + (i * ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 96 : 115)), ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 245 : 312));

                // Draw the medal image
                spriteBatch.Draw(medalImages[i], textPosition, null, (i == currentMedal) ? textColor : medalColor, 0f,
                    new Vector2(medalImages[i].Width / 2f, medalImages[i].Height / 2f), 
                    (i == currentMedal) ? medalScale :  medalScale * 0.8f, 
                    SpriteEffects.None, 0f);

                // Draw the score below the medal image
                textOrigin = spriteFont.MeasureString(medalScoreTexts[i]) / 2;
                spriteBatch.DrawString(spriteFont, (i == currentMedal) ? myScoreText : medalScoreTexts[i], 
                    new Vector2(textPosition.X, textPosition.Y + ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 24 : 32)),
                    (i == currentMedal) ? textColor : textColor * (TransitionAlpha / 255f) * 0.5f, 0f, textOrigin, 
                    ((i == currentMedal) ? position : position * 0.8f), SpriteEffects.None, 1f);
            }

            // Draw users personal score on the right hand side
            textPosition = new Vector2(((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 345 : 430), ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 309 : 386));
            textOrigin = spriteFont.MeasureString(controllingPlayersName) / 2;
            textOrigin.X = 0;
            spriteBatch.DrawString(spriteFont, controllingPlayersName, textPosition, myNameColor, 0f, textOrigin, position, SpriteEffects.None, 0f);

            // Sets the origin to the text's full width, so the score is right-aligned at this X
            // position.
            textOrigin.X = spriteFont.MeasureString(myScoreText).X;
            textPosition.X += (columnX - ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 10 : 20));
            spriteBatch.DrawString(spriteFont, myScoreText, textPosition, myNameColor, 0f, textOrigin, position, SpriteEffects.None, 0f);
			
			spacing = ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 22 : 26);

            // Draws the scoreboard
            const int maxScores = 5;

            // The first score shown on the current page
            int startScore = (selectedPage - 1) * maxScores;
            // This lookup uses the displayed level text, not worldName. When the level selector
            // reads "Total", the key is that text.
            ghost = ChooseGhostScreen.GetChosenGhostWithScoreForEvent(eventName, levelNameText);
			if(ghost == null)
			{
				// Checks to see whether the browser has returned what it was asked for (i.e. scores exist)
				if (highScores == null || (highScores != null && highScores.Count < 1))
				{
					// Display that no scores exist for the query
					string scores = "No " + filterList[selectedFilter] + " scores available";
					textPosition = new Vector2(background.X + (background.Width / 2), ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 332f : 414f) + (5 * spacing / 2));
					textOrigin = spriteFont.MeasureString(scores) / 2;
					spriteBatch.DrawString(spriteFont, scores, textPosition, textColor, 0f, textOrigin, 1f, SpriteEffects.None, 0f);
				}

				// Display all scores generated by the browser
				for (int scoreNumber = 0; scoreNumber < maxScores && highScores != null; scoreNumber++)
				{
					textPosition = new Vector2(((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 340 : 420), ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 332f : 414f) + (scoreNumber * spacing));
					// A row is drawn only while the index is still inside the list, so the last
					// page can show fewer than five entries.
					if (startScore < highScores.Count)
					{
						// Draw rank
						textPosition.X += ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 5 : 10);
						textPosition.Y += spacing / 2;
						// The rank is used directly as an index into IntStrings, so every rank
						// must fall within that table.
						string rank = StringManager.Instance.IntStrings[highScores[startScore].Rank];
						textOrigin = spriteFont.MeasureString(rank) / 2;
						textOrigin.X = 0;
						spriteBatch.DrawString(spriteFont, rank, textPosition, textColor, 0f, textOrigin, position, SpriteEffects.None, 0f);

						// Draw name
						textPosition.X += ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 45 : 55);
						string name = highScores[startScore].Gamer;
						spriteBatch.DrawString(spriteFont, name, textPosition, textColor, 0f, textOrigin, position, SpriteEffects.None, 0f);

						// Draw score
						string score = highScores[startScore].Score.ToString("N0");
						textOrigin.X = spriteFont.MeasureString(score).X;
						textPosition.X += (columnX - ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 55 : 75));
						spriteBatch.DrawString(spriteFont, score, textPosition, textColor, 0f, textOrigin, position, SpriteEffects.None, 0f);
					}
					startScore++;
				}
			}
			else
			{
                // Choose prepopulated score text
                textPosition = new Vector2(((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 345 : 430), ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 343 : 427));
                textOrigin.X = 0;
                textOrigin.Y = spriteFont.MeasureString("Ghost Selected").Y / 2;
                spriteBatch.DrawString(spriteFont, "Ghost Selected", textPosition, textColor, 0f, textOrigin, 1f, SpriteEffects.None, 0f);
                textPosition.Y += spacing;
				
                // Draw rank
                string rank = StringManager.Instance.IntStrings[ghost.Score.Rank];
                textOrigin = spriteFont.MeasureString(rank) / 2;
                textOrigin.X = 0;
                spriteBatch.DrawString(spriteFont, rank, textPosition, textColor, 0f, textOrigin, position, SpriteEffects.None, 0f);

                // Draw name
                textPosition.X += ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 45 : 55);
                string name = ghost.Score.Gamer;
                spriteBatch.DrawString(spriteFont, name, textPosition, textColor, 0f, textOrigin, position, SpriteEffects.None, 0f);

                // Draw score
                string score = ghost.Score.Score.ToString("N0");
                textOrigin.X = spriteFont.MeasureString(score).X;
                textPosition.X += (columnX - ((ScreenManager.GraphicsDevice.Viewport.Height <= 600) ? 55 : 75));
                spriteBatch.DrawString(spriteFont, score, textPosition, textColor, 0f, textOrigin, position, SpriteEffects.None, 0f);
			}

            spriteBatch.End();
        }

        #endregion


        #region Events

        /// <summary>
        /// Any change to the high scores rebuilds the board using the current event, world, filter
        /// and page.
        /// </summary>
        void Scoreboard_HighscoresChanged(HighscoreComponent sender)
        {
            UpdateScores();
        }

        /// <summary>
        /// Event that is triggered ALSO if GamerManager.CurrentPlayer is already the one that has switched
        /// </summary>
        void Scoreboard_CurrentPlayerChanged(int newPlayer)
        {
            // The name is updated only when the controller that switched belongs to this screen.
            if (GamerManager.Instance.CurrentPlayerController == ControllingPlayer.GetValueOrDefault())
            {
                controllingPlayersName = GamerManager.Instance.CurrentPlayerName;
            }
        }
        #endregion
    }
}
