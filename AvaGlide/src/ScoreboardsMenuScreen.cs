/*
 * Displays a paged high-score table chosen by three selectors: level, event and a filter of
 * Global, Local or Friends. Left and right on each selector entry cycle its value, reset to page 1
 * and call UpdateScores. UpdateScores gathers a score list for every level and event pair the
 * selection covers, sums scores per gamer whenever a total is chosen, and recomputes the page
 * count. LoadContent subscribes to highscore and sign-in events and lowers the save interval;
 * UnloadContent undoes both. Draw shows the selector values and ten rows of the current page, and
 * the extended action jumps to the page holding the controlling player's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using Fentato.Engine;
using AvaGlide.Gameplay;

namespace AvaGlide
{
    /// <summary>
    /// Scoreboards menu screen to show high scores
    /// </summary>
    class ScoreboardsMenuScreen : MenuScreen
    {
        // Content manager
        ContentManager content;

        // Graphics assets
        Texture2D scoreboardBackground;

        // Menu selection variables
        int selectedEvent = 0;
        /// <summary>
        /// Values 0 to Length - 1 pick one world, and Length itself means the "Total" across all
        /// worlds, which is the starting choice.
        /// </summary>
        int selectedWorld = WorldManager.Instance.WorldList.Length;
        /// <summary>
        /// Index into filterList; UpdateScores and Draw go by the string at this index, not by the
        /// number.
        /// </summary>
        int selectedFilter = 0;
        /// <summary>
        /// Compared against Highscore.Gamer both to highlight rows and to find the player's page;
        /// refreshed on sign-in and sign-out.
        /// </summary>
        string controllingPlayersName;

        // Filters
        string[] filterList = { "Global", "Local", "Friends" };

        // Paging
        int selectedPage = 1;
        /// <summary>
        /// Pages are 1-based, and UpdateScores keeps totalPages at 1 or more, even when there are
        /// no scores.
        /// </summary>
        int totalPages = 1;

        // Scoreboard contents
        List<Highscore> highScores = null;

        /// <summary>
        /// selectedEvent uses one index space: 0 to N - 1 pick one challenge from
        /// FullChallengeList, N is the co-op total and N + 1 is the solo total, where the screen
        /// starts.
        /// </summary>
        public ScoreboardsMenuScreen()
            : base("Scoreboards")
        {
            // Start at all events
            selectedEvent = AllSinglePlayerEventsEvent();

            // Set menu entry spacing
            menuEntrySpacing = 60;

            // Set border boundaries
            droppedEntries = 0;

            // Set up other stuff
            canOther = true;

            // Create our menu entries
            MenuEntry worldMenuEntry = new MenuEntry("Level", "View combined or level specific scoreboards.", true, false, true);
            // Every entry here reacts only to left and right changes, and the order they are added
            // below sets their on-screen order: level, event, filter, page.
            MenuEntry eventMenuEntry = new MenuEntry("Event", "View combined or event specific scoreboards.", true, false, true);
            MenuEntry filterMenuEntry = new MenuEntry("Filter", "View local, friends, or global scoreboards.", true, false, true);
            MenuEntry pageMenuEntry = new MenuEntry("Page", "Scroll through the scoreboard pages.", true, false, true);

            // Hook up menu event handlers
            eventMenuEntry.ChangeLeft += EventMenuEntryPrevious;
            eventMenuEntry.ChangeRight += EventMenuEntryNext;
            worldMenuEntry.ChangeLeft += WorldMenuEntryPrevious;
            worldMenuEntry.ChangeRight += WorldMenuEntryNext;
            filterMenuEntry.ChangeLeft += FilterMenuEntryPrevious;
            filterMenuEntry.ChangeRight += FilterMenuEntryNext;
            pageMenuEntry.ChangeLeft += PageMenuEntryPrevious;
            pageMenuEntry.ChangeRight += PageMenuEntryNext;

            // Add entries to the menu
            MenuEntries.Add(worldMenuEntry);
            MenuEntries.Add(eventMenuEntry);
            MenuEntries.Add(filterMenuEntry);
            MenuEntries.Add(pageMenuEntry);

            SelectStartingEntry();

            // Change button messages
            buttonMessages[3] = "Find Me";

            // Lower the highscore save interval to gracefully handle changes in gamer gamertag data
            HighscoreComponent.Instance.TimeBetweenSaves = 60.0f;
        }

        /// <summary>
        /// The content manager is created once and reused if content is loaded again. Subscriptions
        /// made here are removed in UnloadContent.
        /// </summary>
        public override void LoadContent()
        {
            // Lazy load content
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);
            }

            // Load assets
            scoreboardBackground = content.Load<Texture2D>("Textures/FE/ScoreboardBackground");

            // The name is read before UpdateScores runs, so the first Draw can already highlight
            // the player's row.
            controllingPlayersName = GamerManager.Instance.NameFromPlayer(ControllingPlayer.GetValueOrDefault());

            // Add an event handler to update highscores
            HighscoreComponent.Instance.HighscoresChanged += Scoreboard_HighscoresChanged;
            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;

            UpdateScores();
        }

        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // A null ControllingPlayer compares as PlayerIndex.One here, through
            // GetValueOrDefault.
            if (e.Gamer.PlayerIndex == ControllingPlayer.GetValueOrDefault())
            {
                controllingPlayersName = e.Gamer.Gamertag;
            }
        }

        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (e.Gamer.PlayerIndex == ControllingPlayer.GetValueOrDefault())
            {
                // On sign-out the name is re-read from GamerManager rather than cleared, so
                // highlighting follows whatever name it now reports.
                controllingPlayersName = GamerManager.Instance.NameFromPlayer(ControllingPlayer.GetValueOrDefault());
            }
        }

        public override void UnloadContent()
        {
            // Disposed by hand before content.Unload below; the texture is loaded again on the
            // next LoadContent.
            scoreboardBackground.Dispose();
            scoreboardBackground = null;

            // Change highscore saving interval back to when its default
            HighscoreComponent.Instance.TimeBetweenSaves = 120.0f;

            // Remove our event handler
            HighscoreComponent.Instance.HighscoresChanged -= Scoreboard_HighscoresChanged;
            SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
            SignedInGamer.SignedOut -= SignedInGamer_SignedOut;

            content.Unload();
        }

        private int AllSinglePlayerEventsEvent()
        {
            // With 5 challenges, indices 0 to 4 are single events, 5 is the co-op total and 6 is
            // the solo total.
            return ChallengeManager.Instance.FullChallengeList.Length + 1;
        }

        private int AllCoopEventsEvent()
        {
            return ChallengeManager.Instance.FullChallengeList.Length;
        }

        public override void HandleInput(InputManager input)
        {
            // Base input runs first, so the selector and page handlers may already have changed
            // the state this method reads.
            base.HandleInput(input);

            PlayerIndex playerIndex;

            // Look up inputs for extended action
            if (input.IsExtendedAction(ControllingPlayer, out playerIndex))
            {
                // ControllingPlayer is nullable; when it is null the lifted comparison is false
                // and the search is skipped.
                if (playerIndex == ControllingPlayer &&
                    controllingPlayersName != null)
                {
                    bool found = false;

                    // Find our own name in the list of highscores
                    for (int i = 0; highScores != null && i < highScores.Count; i++)
                    {
                        if (highScores[i].Gamer == controllingPlayersName)
                        {
                            int numberOfScoresPerPage = 10;
                            // This is a rounded-up division that turns a 0-based position into a
                            // 1-based page. Position 9 gives 10 / 10 = 1 with no remainder, so
                            // page 1. Position 10 gives 11 / 10 = 1 with remainder 1, so page 2.
                            selectedPage = (i + 1) / numberOfScoresPerPage;

                            if ((i + 1) % numberOfScoresPerPage > 0)
                            {
                                selectedPage++;
                            }

                            if (selectedPage == 0)
                            {
                                selectedPage = 1;
                            }
                            else if (selectedPage > totalPages)
                            {
                                selectedPage = totalPages;
                            }

                            found = true;
                            break;
                        }
                    }


                    // Both outcomes play the same cue, and a message box is added only when the
                    // name isn't in the current list.
                    if (found)
                    {
                        SoundManager.Instance.PlayCue("MenuCancel");
                    }
                    else
                    {
                        SoundManager.Instance.PlayCue("MenuCancel");
                        MessageBoxScreen confirmMessageBox = new MessageBoxScreen("You weren't found on this scoreboard.", false);
                        ScreenManager.AddScreen(confirmMessageBox, null);
                    }
                }
            }
        }

        private void EventMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            // The cycle covers indices 0 through N + 1, so stepping down from 0 lands on the solo
            // total and passes the co-op total on the way.
            selectedEvent--;

            // Loopback
            if (selectedEvent < 0) 
                selectedEvent = AllSinglePlayerEventsEvent();

            // Page 1 is set before UpdateScores, which then clamps against the new page count.
            selectedPage = 1;
            UpdateScores();
        }

        private void EventMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            selectedEvent++;

            // Loopback
            if (selectedEvent > AllSinglePlayerEventsEvent()) 
                selectedEvent = 0;

            selectedPage = 1;
            UpdateScores();
        }

        private void WorldMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            selectedWorld--;

            // Loopback
            if (selectedWorld < 0) 
                selectedWorld = WorldManager.Instance.WorldList.Length;

            selectedPage = 1;
            UpdateScores();
        }

        private void WorldMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            selectedWorld++;

            // Loopback
            if (selectedWorld > WorldManager.Instance.WorldList.Length) 
                selectedWorld = 0;

            selectedPage = 1;
            UpdateScores();
        }

        private void FilterMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            selectedFilter--;

            // Loopback
            if (selectedFilter < 0) 
                selectedFilter = filterList.Length - 1;

            selectedPage = 1;
            UpdateScores();
        }

        private void FilterMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            selectedFilter++;

            // Loopback
            if (selectedFilter >= filterList.Length) 
                selectedFilter = 0;

            selectedPage = 1;
            UpdateScores();
        }

        /// <summary>
        /// Create a scoreboard from the current selected options
        /// </summary>
        private void UpdateScores()
        {
            // A single event and single world give one list used as returned. Any total gathers
            // one list per level and event pair and merges them. A null result means nothing came
            // back, and the page state is then forced to 1 of 1.
            List<Highscore> newHighScores = null;
            List<string> events = new List<string>();
            List<string> worlds = new List<string>();

            // Solo
            if (selectedEvent == AllSinglePlayerEventsEvent())
            {
                for (int i = 0; i < ChallengeManager.Instance.FullChallengeList.Length; i++)
                    if (ChallengeManager.Instance.EventsSolo[i + 1])
                        events.Add(ChallengeManager.Instance.FullChallengeList[i]);
            }
            // Total
            else if (selectedEvent == AllCoopEventsEvent())
            {
                for (int i = 0; i < ChallengeManager.Instance.FullChallengeList.Length; i++)
                    if (ChallengeManager.Instance.EventsCoop[i + 1])
                        events.Add(ChallengeManager.Instance.FullChallengeList[i]);
            }
            else
            {
                // Only reached with selectedEvent below N, so it is a valid index into
                // FullChallengeList.
                events.Add(ChallengeManager.Instance.FullChallengeList[selectedEvent]);
            }

            // Extract individually selected worlds or all if total is selected
            if (selectedWorld == WorldManager.Instance.WorldList.Length)
            {
                for (int k = 0; k < WorldManager.Instance.WorldList.Length; k++)
                {
                    worlds.Add(WorldManager.Instance.WorldList[k]);
                }
            }
            else
            {
                worlds.Add(WorldManager.Instance.WorldList[selectedWorld]);
            }

            // Each score table is keyed by the short challenge name followed by the short world
            // name, so with 3 worlds and 4 events this makes 12 lookups.
            for (int j = 0; j < worlds.Count; j++)
            {
                for (int i = 0; i < events.Count; i++)
                {
                    List<Highscore> worldEventScores = null;

                    // Create names
                    if (filterList[selectedFilter] == "Global")
                    {
                        worldEventScores = HighscoreComponent.Instance.GetGlobalHighscores(ChallengeManager.Instance.ShortChallengeNameList[events[i]] + WorldManager.Instance.ShortWorldNameList[worlds[j]]);
                    }
                    else if (filterList[selectedFilter] == "Local")
                    {
                        worldEventScores = HighscoreComponent.Instance.GetLocalHighscores(ChallengeManager.Instance.ShortChallengeNameList[events[i]] + WorldManager.Instance.ShortWorldNameList[worlds[j]]);
                    }
                    else if (filterList[selectedFilter] == "Friends")
                    {
                        // The friends lookup is the only one that depends on the controlling
                        // player.
                        worldEventScores = HighscoreComponent.Instance.GetFriendsHighscores(ChallengeManager.Instance.ShortChallengeNameList[events[i]] + WorldManager.Instance.ShortWorldNameList[worlds[j]], ControllingPlayer, true);
                    }
                    
                    // Null results are skipped, so newHighScores stays null until at least one
                    // lookup returns a list.
                    if (worldEventScores != null)
                    {

                        if (newHighScores == null)
                            newHighScores = new List<Highscore>();

                        newHighScores.AddRange(worldEventScores);
                    }
                }

            }

            // A single event and level is selected, use the list as it is
            if (selectedEvent < ChallengeManager.Instance.FullChallengeList.Length &&
                selectedWorld < WorldManager.Instance.WorldList.Length)
            {
                // Ranks from a single table are kept as the component returned them.
                highScores = newHighScores;
            }
            // Totals merge each gamer's scores and sort the list
            else
            {
                // Whenever either selector is a total, the combined lists can hold one gamer
                // several times, so they are summed and re-ranked.
                highScores = DuplicateMergeAndSortScores(newHighScores);
            }

            // No scores available
            if (highScores == null)
            {
                selectedPage = 1;
                totalPages = 1;
                return;
            }

            int scoresPerPage = 10;

            // The page count is rounded up: 25 scores give 2 full pages plus 1 for the remainder,
            // so 3 pages. An empty but non-null list gives 0, which the next check raises to 1.
            totalPages = highScores.Count / scoresPerPage;

            if (highScores.Count % scoresPerPage > 0)
                totalPages++;

            if (totalPages == 0)
                totalPages = 1;

            // The clamp matters when scores change under a fixed page, for example through
            // Scoreboard_HighscoresChanged, which doesn't reset selectedPage.
            if (selectedPage < 1)
            {
                selectedPage = 1;
            }
            else if (selectedPage > totalPages)
            {
                selectedPage = totalPages;
            }
        }

        /// <summary>
        /// Duplicate the list of scores, sum the gamer scores and sort it
        /// </summary>
        /// <param name="newHighScores">The new list of scores to work with</param>
        /// <returns>A new sorted list of scores with each gamer's scores summed</returns>
        private List<Highscore> DuplicateMergeAndSortScores(List<Highscore> newHighScores)
        {
            // Null passes through, and UpdateScores treats that as "no scores".
            if (newHighScores == null)
            {
                return null;
            }
            else
            {
                // Deep copy the list so we don't modify the original
                List<Highscore> newList = new List<Highscore>(newHighScores.Count);

                foreach (Highscore score in newHighScores)
                {
                    // Summing writes into the elements of newList, so they are clones rather than
                    // the elements returned by HighscoreComponent.
                    newList.Add(score.Clone());
                }

                // Add up the duplicated user scores
                for (int i = 0; i < newList.Count; i++)
                {
                    Highscore score = newList[i];

                    // Each later entry with the same gamer is folded into the first one. For
                    // example, A:100, B:50, A:30 becomes A:130, B:50. After RemoveAt, j is stepped
                    // back so the element that shifted into slot j is still checked.
                    for (int j = i + 1; j < newList.Count; j++)
                    {
                        Highscore otherScore = newList[j];

                        if (otherScore.Gamer == score.Gamer)
                        {
                            // Add the scores together
                            score.Score += otherScore.Score;

                            // Remove the duplicate and make sure not to skip an element
                            newList.RemoveAt(j);
                            j--;
                        }
                    }
                }

                // Sort the list
                newList.Sort();

                // Fix ranks after a merge
                for (int i = 0; i < newList.Count; i++)
                {
                    // The order comes from Highscore's own comparison, and ranks are then set from
                    // position, starting at 1.
                    newList[i].Rank = i + 1;
                }


                return newList;
            }
        }

        private void PageMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            // Paging only moves through the list already built, so no UpdateScores call is needed;
            // Draw reads selectedPage directly.
            selectedPage--;

            // Loopback
            if (selectedPage < 1)
                selectedPage = totalPages;
        }

        private void PageMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            selectedPage++;

            // Loopback
            if (selectedPage > totalPages)
                selectedPage = 1;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont spriteFont = ScreenManager.FontSegoeSmall;
            float fontScale = 1.0f;
            // Both text colours are scaled by TransitionAlpha, so they fade in and out with the
            // screen transition.
            Color color = Color.White * (TransitionAlpha / 255f);
            Color myColor = new Color(255, 224, 0) * (TransitionAlpha / 255f);

            spriteBatch.Begin();

            Vector2 position;

            // Draw world name
            position = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width * 0.1f, ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 285 : 225);

            string worldName = null;

            if (selectedWorld == WorldManager.Instance.WorldList.Length)
            {
                worldName = "Total";
            }
            else
            {
                worldName = WorldManager.Instance.WorldList[selectedWorld];
            }

            spriteBatch.DrawString(spriteFont, worldName, position, color, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

            // Draw challenge name
            int yOffset = menuEntrySpacing;

            if (ScreenManager.GraphicsDevice.Viewport.Height > 600)
                yOffset += 8;

            position.Y += yOffset;

            string chalengeName = null;

            // Solo
            if (selectedEvent == AllSinglePlayerEventsEvent())
            {
                chalengeName = "Solo Total";
            }
            // Total
            else if (selectedEvent == AllCoopEventsEvent())
            {
                chalengeName = "Co-op Total";
            }
            else
            {
                // Single events show a display name looked up through the challenge's full name.
                chalengeName = ChallengeManager.Instance.ChallengeDisplayNames[ChallengeManager.Instance.FullChallengeList[selectedEvent]];
            }

            spriteBatch.DrawString(spriteFont, chalengeName, position, color, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

            // Draw filter
            position.Y += yOffset;
            spriteBatch.DrawString(spriteFont, filterList[selectedFilter], position, color, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

            // Draw page
            position.Y += yOffset;
            string page = string.Format("{0}/{1}", selectedPage, totalPages);
            spriteBatch.DrawString(spriteFont, page, position, color, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

            // Draw background
            Rectangle scoreboardRect = new Rectangle(ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 400 : 320, ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 245 : 200, ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 520 : 420, ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 320 : 260);
            spriteBatch.Draw(scoreboardBackground, scoreboardRect, Color.White * (TransitionAlpha / 255f));

            Vector2 origin = Vector2.Zero;

            // Draw "no highscore" if none are available
            if (highScores == null || 
                (highScores != null && highScores.Count < 1))
            {
                // The origin is set to half the measured text size, which centres the message in
                // the scoreboard rectangle.
                string noHighscoreAvailable = "No " + filterList[selectedFilter] + " scores available";
                position = new Vector2(scoreboardRect.X + scoreboardRect.Width / 2, scoreboardRect.Y + scoreboardRect.Height / 2);
                origin = spriteFont.MeasureString(noHighscoreAvailable) / 2;
                spriteBatch.DrawString(spriteFont, noHighscoreAvailable, position, color, 0, origin, 1.0f, SpriteEffects.None, 0);
            }

            // Draw highscores

            // How spaced apart the scores are
            yOffset = ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 26 : 22;

            // Find the start of the current page
            int numberOfScoresPerPage = 10;
            // On page 3, rows show list indices 20 to 29.
            int firstHighscore = (selectedPage - 1) * numberOfScoresPerPage;

            Color rowColor = color;

            int nameX = ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 480 : 380;

            // Draw the scores
            for (int i = 0; i < numberOfScoresPerPage && highScores != null; i++)
            {
                position = new Vector2(ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 420 : 340, (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 275 : 220) + (i * yOffset));

                // Rows past the end of the list are left blank, but the index still advances.
                if (firstHighscore < highScores.Count)
                {
                    rowColor = color;

                    // Rows whose gamer matches the controlling player's name are drawn in the
                    // yellow highlight colour.
                    if (highScores[firstHighscore].Gamer == controllingPlayersName)
                        rowColor = myColor;

                    position.X += (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 10 : 5);
                    // Shifting down by half a row while the origin sits at half the text height
                    // centres each row's text vertically in its slot.
                    position.Y += yOffset / 2;

                    // Cache the int string instead of casting it
                    string rank = StringManager.Instance.IntStrings[highScores[firstHighscore].Rank];

                    // Left align rank, centered vertically
                    origin = spriteFont.MeasureString(rank) / 2;
                    // A zero horizontal origin left-aligns the rank at the row position.
                    origin.X = 0;
                    spriteBatch.DrawString(spriteFont, rank, position, rowColor, 0, origin, fontScale, SpriteEffects.None, 0);

                    position.X += (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 55 : 45);
                    string gamer = highScores[firstHighscore].Gamer;

                    // The gamer name reuses the rank's origin, so it is also left-aligned and
                    // vertically centred.
                    spriteBatch.DrawString(spriteFont, gamer, position, rowColor, 0, origin, fontScale, SpriteEffects.None, 0);

                    string score = highScores[firstHighscore].Score.ToString("N0");

                    // Right align score
                    origin.X = spriteFont.MeasureString(score).X;

                    position.X += (nameX - (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 75 : 55));

                    spriteBatch.DrawString(spriteFont, score, position, rowColor, 0, origin, fontScale, SpriteEffects.None, 0);
                }

                // The index advances on every pass, so the loop always steps through exactly one
                // page's ten slots.
                firstHighscore++;
            }

            spriteBatch.End();
        }

        #region Event Handlers

        /// <summary>
        /// Scores are rebuilt whenever the highscore component raises its change event; the current
        /// page is kept and then clamped.
        /// </summary>
        void Scoreboard_HighscoresChanged(HighscoreComponent sender)
        {
            // Reload content for new scoreboard score after it has finished saving
            UpdateScores();
        }

        void Scoreboard_CurrentPlayerChanged(int newPlayer)
        {
            // The name is updated only when the current player controller matches this screen's
            // controlling player.
            if (GamerManager.Instance.CurrentPlayerController == ControllingPlayer.GetValueOrDefault())
                controllingPlayersName = GamerManager.Instance.CurrentPlayerName;
        }

        #endregion

    }
}
