/*
 * Shows a paged list of recorded ghosts for one challenge and world, read from either the global
 * or the local highscores, and lets the player pick one with the menu keys. LoadContent builds the
 * list and subscribes to highscore changes so the list is rebuilt when scores change;
 * UnloadContent undoes both. The list and the chosen index are static, so they outlive the screen.
 * Select leaves them set, Cancel clears them, and GetChosenGhostWithScoreForEvent reads them back
 * later. Paging keeps topOfPageGhost and bottomOfPageGhost in step with selectedPage, and
 * CorrectSelectedGhost keeps the selection inside that page.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AvaGlide.Gameplay;
using Fentato.Engine;

namespace AvaGlide
{
    internal class ChooseGhostScreen : MenuScreen
    {
        /// <summary>
        /// Index into ghosts of the chosen entry, or -1 for none. It is static so it survives after
        /// the screen exits and can be read by GetChosenGhostWithScoreForEvent.
        /// </summary>
        private static int selectedGhost = -1;
        /// <summary>
        /// Ghosts for the current event and filter, in the order the highscore query returned them.
        /// Only scores that have ghost data are kept.
        /// </summary>
        private static List<ScoreWithGhost> ghosts = null;

        /// <summary>
        /// UpdateGhosts compares the selected entry with the literal "Global", so any other entry
        /// reads the local highscores.
        /// </summary>
        private string[] filterList = { "Global", "Local" };
        private int selectedFilter = 0;

        private ContentManager content;
        private Texture2D scoreboardBackground;

        /// <summary>
        /// Pages are 1-based, and totalPages is at least 1 even when there are no ghosts.
        /// </summary>
        private int selectedPage = 1;
        private int totalPages = 1;

        /// <summary>
        /// Inclusive index range of the page shown. With no ghosts, bottomOfPageGhost becomes -1,
        /// which is below the top.
        /// </summary>
        private int topOfPageGhost = 0;
        private int bottomOfPageGhost = 0;

        private string challengeName;
        private string worldName;
        private string eventName;

        /// <summary>
        /// Clears the chosen ghost.
        /// </summary>
        public static void ClearGhost()
        {
            selectedGhost = -1;
        }

        /// <summary>
        /// Get the chosen ghost and its score.
        /// </summary>
        public static ScoreWithGhost GetChosenGhostWithScoreForEvent(string challengeName, string worldName)
        {
            // If there are no ghosts, return nothing.
            if (ghosts == null || ghosts.Count <= 0 || selectedGhost < 0 || selectedGhost >= ghosts.Count)
            {
                return null;
            }

            // Builds the same event key as the constructor, so a ghost picked for another
            // challenge or world yields null instead of being reused.
            string eventName = ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[worldName];
            Highscore score = ghosts[selectedGhost].Score;
            if (score.EventName != eventName)
            {
                return null;
            }

            return ghosts[selectedGhost];
        }

        /// <summary>
        /// The event key is the short challenge name followed by the short world name. It is the
        /// key used for every highscore and ghost query on this screen.
        /// </summary>
        public ChooseGhostScreen(string challengeName, string worldName)
            : base("Choose Ghost")
        {
            this.challengeName = challengeName;
            this.worldName = worldName;
            eventName = ChallengeManager.Instance.ShortChallengeNameList[challengeName]
                + WorldManager.Instance.ShortWorldNameList[worldName];


            // Set text offset and spacing.
            menuHorizontalOffset = -170;
            menuEntrySpacing = 60;
            droppedEntries = 0;


            // Create the menu entries.
            MenuEntry testBoardEntry = new MenuEntry(
                "Event",
                "View combined or event specific scoreboards.",
                false,
                false,
                false);

            MenuEntry testActEntry = new MenuEntry(
                "Level",
                "View combined or level specific scoreboards.",
                false,
                false,
                false);

            MenuEntry testFilterEntry = new MenuEntry(
                "Filter",
                "View local or global ghosts.",
                true,
                true,
                true);

            MenuEntry pageSelectEntry = new MenuEntry(
                "Page",
                "Scroll through the scoreboard pages.",
                false,
                false,
                false);

            // Add entries to the menu.
            MenuEntries.Add(testActEntry);
            MenuEntries.Add(testBoardEntry);
            MenuEntries.Add(testFilterEntry);
            MenuEntries.Add(pageSelectEntry);

            // Hint labels pair with the buttonIcons set below, index by index; Draw decides which
            // ones are shown through buttonAvailable.
            buttonMessages[0] = "Filter";
            buttonMessages[1] = "Ghost";
            buttonMessages[2] = "Select";
            buttonMessages[3] = "Cancel";

            // Give each button a hintIcon
            buttonIcons[0] = 12; // Arrows left-right
            buttonIcons[1] = 13; // Arrows up-down
            buttonIcons[2] = 2; // A
            buttonIcons[3] = 3; // B

            // Drops any list from an earlier visit, so GetChosenGhostWithScoreForEvent returns
            // null until LoadContent rebuilds it.
            ghosts = null;

            selectedFilter = 0;

            SelectStartingEntry();
        }

        public override void LoadContent()
        {
            // Creates the content manager only on the first load, so a later load reuses it.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);
            }

            scoreboardBackground = content.Load<Texture2D>("Textures/FE/ScoreboardBackground");

            // Update ghosts when score change is detected.
            HighscoreComponent.Instance.HighscoresChanged += new HighscoresChanged(ChooseGhost_HighscoresChanged);


            // Fills the list now for the starting filter. Later rebuilds come from filter changes
            // and the HighscoresChanged event.
            UpdateGhosts();
        }

        public override void UnloadContent()
        {
            scoreboardBackground.Dispose();
            scoreboardBackground = null;

            // Removing a newly built delegate works because delegates for the same method and
            // target compare equal, so the handler added in LoadContent is detached.
            HighscoreComponent.Instance.HighscoresChanged -= new HighscoresChanged(ChooseGhost_HighscoresChanged);
            content.Unload();
        }

        void ChooseGhost_HighscoresChanged(HighscoreComponent sender)
        {
            UpdateGhosts();
        }


        public override void HandleInput(InputManager input)
        {
            if (IsExiting)
                return;

            PlayerIndex playerIndex = ControllingPlayer.GetValueOrDefault();

            // Only one branch runs per call, and left/right filter changes take precedence over
            // up/down ghost moves.
            if (input.IsChangeLeft(ControllingPlayer, out playerIndex))
            {
                SoundManager.Instance.PlayCue("MenuIncrement");
                FilterMenuEntryPrevious();
            }
            else if (input.IsChangeRight(ControllingPlayer, out playerIndex))
            {
                SoundManager.Instance.PlayCue("MenuIncrement");
                FilterMenuEntryNext();
            }
            else if (input.IsMenuUp(ControllingPlayer))
            {
                SoundManager.Instance.PlayCue("MenuIncrement");
                GhostEntryPrevious();
            }
            else if (input.IsMenuDown(ControllingPlayer))
            {
                SoundManager.Instance.PlayCue("MenuIncrement");
                GhostEntryNext();
            }
            else if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                SoundManager.Instance.PlayCue("MenuSelect");

                // Select leaves ghosts and selectedGhost set, so the choice can be read after the
                // screen closes.
                ExitScreen();
            }
            else if(input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                SoundManager.Instance.PlayCue("MenuCancel");

                // Cancel clears the shared list and index, so GetChosenGhostWithScoreForEvent
                // returns null afterwards.
                ghosts = null;
                selectedGhost = -1;

                ExitScreen();
            }
        }




        /// <summary>
        /// Rebuilds the ghost list from scratch for eventName and the current filter. It resets the
        /// selection to none and the view to page 1. If the query returns null, it returns with an
        /// empty list and 1 of 1 pages.
        /// </summary>
        private void UpdateGhosts()
        {
            ghosts = new List<ScoreWithGhost>();
            selectedGhost = -1;
            selectedPage = 1;
            totalPages = 1;

            List<Highscore> scores = null;
            bool global = true;
            if (filterList[selectedFilter] == "Global")
            {
                global = true;
                scores = HighscoreComponent.Instance.GetGlobalHighscores(eventName);
            }
            else
            {
                global = false;
                scores = HighscoreComponent.Instance.GetLocalHighscores(eventName);
            }

            if (scores == null)
            {
                return;
            }

            // Ghost data comes from the ghost-aware highscore component, reached through the same
            // singleton.
            GhostHighscoreComponent component = HighscoreComponent.Instance as GhostHighscoreComponent;
            byte[] ghostData;
            foreach (Highscore score in scores)
            {
                ghostData = null;
                if (global)
                {
                    ghostData = component.GetGlobalGhost(eventName, score.Gamer);
                }
                else
                {
                    ghostData = component.GetLocalGhost(eventName, score.Gamer);
                }

                // Scores without a recorded ghost are skipped, so list positions need not match
                // rank.
                if (ghostData != null)
                {
                    ghosts.Add(new ScoreWithGhost(score, ghostData));
                }
            }


            // Ceiling division: 23 ghosts give 23 / 10 = 2 with remainder 3, so 3 pages. 0 ghosts
            // give 0, which is raised to 1 below.
            int ghostsPerPage = 10;
            totalPages = ghosts.Count / ghostsPerPage;
            if (ghosts.Count % ghostsPerPage > 0)
            {
                totalPages++;
            }
            if (totalPages == 0)
            {
                totalPages = 1;
            }

            // Keeps the page within 1..totalPages.
            if (selectedPage < 1)
            {
                selectedPage = 1;
            }
            else if (selectedPage > totalPages)
            {
                selectedPage = totalPages;
            }

            // Page bounds must be set before CorrectSelectedGhost, which uses them. With
            // selectedGhost at -1, the selection lands on the first ghost of the page.
            UpdateTopAndBottomGhosts();
            CorrectSelectedGhost();
        }


        /// <summary>
        /// Cycles the filter backwards, wrapping from the first filter to the last. It then
        /// rebuilds the list, which restarts at page 1 with the first ghost selected.
        /// </summary>
        private void FilterMenuEntryPrevious()
        {
            selectedFilter--;
            if (selectedFilter < 0)
            {
                selectedFilter = filterList.Length - 1;
            }

            selectedPage = 1;

            UpdateGhosts();

            UpdateTopAndBottomGhosts();
            CorrectSelectedGhost();
        }

        /// <summary>
        /// Same as FilterMenuEntryPrevious but forwards, wrapping from the last filter to the
        /// first.
        /// </summary>
        private void FilterMenuEntryNext()
        {
            selectedFilter++;
            if (selectedFilter >= filterList.Length)
            {
                selectedFilter = 0;
            }

            selectedPage = 1;

            UpdateGhosts();

            UpdateTopAndBottomGhosts();
            CorrectSelectedGhost();
        }

        /// <summary>
        /// Steps back one page, wrapping from page 1 to the last page, then moves the selection
        /// onto the new page.
        /// </summary>
        private void PageMenuEntryPrevious()
        {
            selectedPage--;
            if (selectedPage < 1)
            {
                selectedPage = totalPages;
            }

            UpdateTopAndBottomGhosts();
            CorrectSelectedGhost();
        }

        /// <summary>
        /// Steps forward one page, wrapping past the last page to page 1, then moves the selection
        /// onto the new page.
        /// </summary>
        private void PageMenuEntryNext()
        {
            selectedPage++;
            if (selectedPage > totalPages)
            {
                selectedPage = 1;
            }

            UpdateTopAndBottomGhosts();
            CorrectSelectedGhost();
        }

        /// <summary>
        /// Page p covers indices 10*(p-1) to 10*(p-1)+9, cut at the last ghost. For example, page 3
        /// of 23 ghosts gives 20 to 22.
        /// </summary>
        private void UpdateTopAndBottomGhosts()
        {
            int ghostsPerPage = 10;
            topOfPageGhost = ghostsPerPage * (selectedPage - 1);
            bottomOfPageGhost = topOfPageGhost + ghostsPerPage - 1;

            if (bottomOfPageGhost >= ghosts.Count)
            {
                bottomOfPageGhost = ghosts.Count - 1;
            }
        }

        /// <summary>
        /// Moves the selection onto the current page while keeping its row. Ghost 14 taken to page
        /// 3 becomes 20 + 14 % 10 = 24, which is clamped to the bottom, 22. With no selection it
        /// takes the page's first ghost, and with no ghosts it becomes -1.
        /// </summary>
        private void CorrectSelectedGhost()
        {
            int ghostsPerPage = 10;
            if (ghosts.Count > 0)
            {
                if (selectedGhost < 0)
                {
                    selectedGhost = topOfPageGhost;
                }
                else
                {
                    selectedGhost = topOfPageGhost + selectedGhost % ghostsPerPage;
                }

                if (selectedGhost > bottomOfPageGhost)
                {
                    selectedGhost = bottomOfPageGhost;
                }
            }
            else
            {
                selectedGhost = -1;
            }


        }

        /// <summary>
        /// Moves down one ghost. Past the page's last ghost it turns the page, wrapping to page 1,
        /// and selects that page's first ghost, overriding the row kept by CorrectSelectedGhost.
        /// With 23 ghosts, moving next from 22 goes to page 1 and ghost 0.
        /// </summary>
        private void GhostEntryNext()
        {
            selectedGhost++;

            if (selectedGhost > bottomOfPageGhost)
            {
                PageMenuEntryNext();
                selectedGhost = topOfPageGhost;
            }
        }

        /// <summary>
        /// Moves up one ghost. Before the page's first ghost it turns back a page, wrapping to the
        /// last page, and selects that page's last ghost. With 23 ghosts, moving previous from 0
        /// lands on page 3, ghost 22.
        /// </summary>
        private void GhostEntryPrevious()
        {
            selectedGhost--;
            if (selectedGhost < topOfPageGhost)
            {
                PageMenuEntryPrevious();
                selectedGhost = bottomOfPageGhost;
            }
        }


        public override void Draw(GameTime gameTime)
        {
            // Button availability is recomputed every frame from the list. Ghost scrolling needs
            // more than one ghost, and selecting needs at least one.
            bool ghostsAvailable = ghosts != null && ghosts.Count > 0;
            buttonAvailable[0] = true;
            buttonAvailable[1] = ghostsAvailable && ghosts.Count > 1;
            buttonAvailable[2] = ghostsAvailable;
            buttonAvailable[3] = false;
            buttonAvailable[4] = true;

            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.FontSegoeSmall;

            Vector2 labelPosition;
            int yStep;
            float characterScale = 1.0f;
            // Both colours fade with the screen transition, with TransitionAlpha scaled from
            // 0..255 to 0..1. Since they are equal, the selected row stands out only through the
            // pulsing scale below.
            Color color = Color.White * (TransitionAlpha / 255f);
            Color activeColor = Color.White * (TransitionAlpha / 255f);


            spriteBatch.Begin();

            // The layout switches on viewport height: above 600 pixels, the larger positions and
            // spacings are used throughout Draw.
            labelPosition = new Vector2(
                ScreenManager.GraphicsDevice.Viewport.Width * 0.1f,
                ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 285 : 225);

            spriteBatch.DrawString(
                font,
                worldName,
                labelPosition,
                color,
                0.0f,
                Vector2.Zero,
                characterScale,
                SpriteEffects.None,
                0.0f);


            // Label rows in the left column are spaced by the menu entry spacing, 60 pixels, plus
            // 8 on the taller layout.
            yStep = menuEntrySpacing;
            if (ScreenManager.GraphicsDevice.Viewport.Height > 600)
            {
                yStep += 8;
            }

            // Go to the first menu selection start line.
            labelPosition.Y += yStep;

            // Write challenge name
            string challengeName = ChallengeManager.Instance.ChallengeDisplayNames[this.challengeName];
            spriteBatch.DrawString(
                font, challengeName,
                labelPosition,
                color,
                0.0f,
                Vector2.Zero,
                characterScale,
                SpriteEffects.None,
                0.0f);
            labelPosition.Y += yStep;

            // Write filter name
            spriteBatch.DrawString(
                font,
                filterList[selectedFilter],
                labelPosition,
                color,
                0.0f,
                Vector2.Zero,
                characterScale,
                SpriteEffects.None,
                0.0f);
            labelPosition.Y += yStep;

            // Write page number
            string pageString = selectedPage + "/" + totalPages;
            spriteBatch.DrawString(
                font, pageString,
                labelPosition,
                color,
                0.0f,
                Vector2.Zero,
                characterScale,
                SpriteEffects.None,
                0.0f);

            // Scoreboard panel rectangle as x, y, width and height, chosen for the taller or
            // shorter layout.
            Rectangle backgroundRect = new Rectangle(
                ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 400 : 320,
                ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 245 : 200,
                ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 520 : 420,
                ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 320 : 260);




            spriteBatch.Draw(scoreboardBackground, backgroundRect, Color.White * (TransitionAlpha / 255f));



            Vector2 spriteSize = Vector2.Zero;



            yStep = ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 26 : 22;
            int ghostsPerPage = 10;

            if (!ghostsAvailable)
            {
                string str = "No " + filterList[selectedFilter] + " ghosts available";
                // Setting the origin at half the measured string size centres the message on the
                // panel's centre.
                labelPosition = new Vector2(backgroundRect.X + backgroundRect.Width / 2, backgroundRect.Y + backgroundRect.Height / 2);
                spriteSize = font.MeasureString(str) / 2;

                spriteBatch.DrawString(
                    font,
                    str,
                    labelPosition,
                    color,
                    0.0f,
                    spriteSize,
                    1f,
                    SpriteEffects.None,
                    0.0f);
            }


            // Index of the first ghost on the current page, the same value as topOfPageGhost.
            int ghostsToDrawIndex = (selectedPage - 1) * ghostsPerPage;

            Color testColor = color;
            int rightScoreNegativeOffset = ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 480 : 380;

            double time = gameTime.TotalGameTime.TotalSeconds;
            // sin(6t) swings between -1 and 1, so the selected gamer tag scales between 0.99 and
            // 1.05, about once per second.
            float pulsate = (float)System.Math.Sin(time * 6);
            float scaleModifier = 1.02f + (pulsate * 0.03f);
            float characterScaleModifier = 1f;
            // Draws at most ten rows, stopping early on a partial last page or when the list is
            // null.
            for (int i = 0; i < ghostsPerPage && ghosts != null && ghostsToDrawIndex < ghosts.Count; ghostsToDrawIndex++, i++)
            {
                labelPosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 420 : 340, (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 275 : 220) + i * yStep);
                characterScaleModifier = 1f;
                testColor = color;
                if (ghostsToDrawIndex == selectedGhost)
                {
                    testColor = activeColor;
                    characterScaleModifier = scaleModifier;
                }

                // Ghost rank
                labelPosition.X += ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 10 : 5;
                // Moves to the row's vertical middle; the half-height origin then centres the rank
                // text on it.
                labelPosition.Y += yStep / 2;
                string ghostRank = StringManager.Instance.IntStrings[ghosts[ghostsToDrawIndex].Score.Rank];
                spriteSize.X = 0;
                spriteSize.Y = font.MeasureString(ghostRank).Y / 2;
                spriteBatch.DrawString(
                    font,
                    ghostRank,
                    labelPosition,
                    testColor,
                    0.0f,
                    spriteSize,
                    1f,
                    SpriteEffects.None,
                    0.0f);

                // Ghost gamer tag
                labelPosition.X += ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 55 : 45;
                // Reuses the rank's origin, so the gamer tag is vertically centred too. Only this
                // column uses the pulsing scale.
                string ghostGamerTag = ghosts[ghostsToDrawIndex].Score.Gamer;
                spriteBatch.DrawString(
                    font,
                    ghostGamerTag,
                    labelPosition,
                    testColor,
                    0.0f,
                    spriteSize,
                    characterScaleModifier,
                    SpriteEffects.None,
                    0.0f);

                // Ghost score
                string ghostScore = ghosts[ghostsToDrawIndex].Score.Score.ToString("N0");

                // N0 formats the score with group separators and no decimals. An origin at the
                // full width right-aligns the score at labelPosition.X.
                spriteSize.X = font.MeasureString(ghostScore).X;

                // Right edge of the score column: 480 - 75 = 405 pixels past the gamer tag on the
                // taller layout, and 380 - 55 = 325 on the shorter one.
                labelPosition.X += rightScoreNegativeOffset - (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 75 : 55);

                spriteBatch.DrawString(
                    font,
                    ghostScore,
                    labelPosition,
                    testColor,
                    0.0f,
                    spriteSize,
                    1f,
                    SpriteEffects.None,
                    0.0f);
            }

            spriteBatch.End();
        }

    }
}
