/*
 * Shows a series of help images over the game HUD and lets the player page through them. The set
 * holds up to five basic pages plus two pages for one challenge type. The screen closes itself
 * after the last page, or at once when there is nothing to show. The constructor registers a
 * single menu entry whose left and right changes call the paging handlers. LoadContent fixes the
 * page count and loads the images into one array, basics first. The handlers move currentPage and
 * update the labels, and Draw renders the current image with a page counter.
 */
namespace AvaGlide
{
    #region Using Statements
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
    using Fentato.Engine;
    using System;
    #endregion

    /// <summary>
    /// How to play menu which plays over the top of the HUD. Asks the player whether or not
    /// they wanna learn how to play after the countdown.
    /// </summary>
    internal class InGameHowToPlayMenuScreen : MenuScreen
    {
        /// <summary>
        /// Created on the first load and owned by this screen. UnloadContent releases everything
        /// loaded through it.
        /// </summary>
        private ContentManager content;

        // Entries in this menu.
        private MenuEntry pageMenuEntry;

        // Graphics which are flicked through to inform the gamer.
        private Texture2D[] htpTextures;

        // Graphics for title and infobar.
        private Texture2D infoBar, titleBar;

        // Text for page count.
        private string pageOfTotalPages = "";

        /// <summary>
        /// The count is 2, 5 or 7, or 0 when neither basics nor a challenge is requested.
        /// </summary>
        private int totalPages;
        private int currentPage;

        /// <summary>
        /// Selects which pair of challenge pages to load; None means no challenge pages.
        /// </summary>
        private Gameplay.ChallengeTypesPlayedFlags challengeToShow;
        private bool showBasics;

        public InGameHowToPlayMenuScreen(Gameplay.ChallengeTypesPlayedFlags challengeToShow,
            bool showBasics)
            : base("How To Play")
        {
            this.challengeToShow = challengeToShow;
            this.showBasics = showBasics;

            canNavigate = false;

            droppedEntries = 0;

            // The only entry in this menu; its left and right changes step backward and forward
            // through the pages.
            pageMenuEntry = new MenuEntry("", "Scroll through the help pages.", true,
                false, true);
            pageMenuEntry.ChangeLeft += new System.EventHandler<PlayerIndexEventArgs>(
                PageMenuEntryPrevious);
            pageMenuEntry.ChangeRight += new System.EventHandler<PlayerIndexEventArgs>(
                PageMenuEntryNext);
            MenuEntries.Add(pageMenuEntry);

            // Only buttons 1 and 4 are offered, labelled for paging and skipping. The label of
            // button 1 changes on the last page.
            buttonAvailable[0] = false;
            buttonAvailable[1] = true;
            buttonAvailable[2] = false;
            buttonAvailable[3] = false;
            buttonAvailable[4] = true;
            buttonMessages[1] = "Previous/Next";
            buttonMessages[4] = "Skip";

            SelectStartingEntry();
        }

        public override void LoadContent()
        {
            // Created only once, so a later load reuses the same manager.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);
            }

            infoBar = content.Load<Texture2D>("Textures/FE/InfoBar");
            titleBar = content.Load<Texture2D>("Textures/FE/TitleBar");

            // Example: a challenge with basics gives 7 pages, with the basics at 0–4 and the
            // challenge pages at 5 and 6. A challenge alone gives 2 pages, at 0 and 1.
            this.totalPages = 0;
            if (challengeToShow != Gameplay.ChallengeTypesPlayedFlags.None)
            {
                this.totalPages += 2;
            }
            if (this.showBasics)
            {
                this.totalPages += 5;
            }

            htpTextures = new Texture2D[this.totalPages];

            int start;
            // Load the basic pages if requested.
            if (showBasics)
            {
                for (start = 0; start < 5; start++)
                {
                    htpTextures[start] = content.Load<Texture2D>("Textures/FE/HowToPlay/HowToPlay" +
                        (start + 1));
                }
            }

            // Load the challenge ones if we're asking for one.
            string suffix = "Textures/FE/HowToPlay/HowToPlay_";
            // Appends the mode and challenge name to the path. A value that matches no case keeps
            // the bare prefix.
            switch (challengeToShow)
            {
                case Gameplay.ChallengeTypesPlayedFlags.RingRush:
                    suffix += "Solo_RingRush";
                    break;
                case Gameplay.ChallengeTypesPlayedFlags.Delivery:
                    suffix += "Solo_Delivery";
                    break;
                case Gameplay.ChallengeTypesPlayedFlags.Collector:
                    suffix += "Solo_Collector";
                    break;
                case Gameplay.ChallengeTypesPlayedFlags.CoopRingRush:
                    suffix += "Coop_RingRush";
                    break;
                case Gameplay.ChallengeTypesPlayedFlags.CoopDelivery:
                    suffix += "Coop_Delivery";
                    break;
                case Gameplay.ChallengeTypesPlayedFlags.CoopCollector:
                    suffix += "Coop_Collector";
                    break;
                case Gameplay.ChallengeTypesPlayedFlags.VsRingRush:
                    suffix += "Vs_RingRush";
                    break;
                case Gameplay.ChallengeTypesPlayedFlags.VsDelivery:
                    suffix += "Vs_Delivery";
                    break;
                case Gameplay.ChallengeTypesPlayedFlags.VsCollector:
                    suffix += "Vs_Collector";
                    break;
            }

            // Indexing from the end puts the pair after the basics when both are shown, and at the
            // start otherwise.
            if (challengeToShow != Gameplay.ChallengeTypesPlayedFlags.None)
            {
                htpTextures[this.totalPages - 2] = content.Load<Texture2D>(suffix + "1");
                htpTextures[this.totalPages - 1] = content.Load<Texture2D>(suffix + "2");
            }

            currentPage = 0;
            // The counter is 1-based, for example "1/7" on the first of seven pages.
            pageOfTotalPages = ((currentPage + 1).ToString() + "/" + totalPages.ToString());

            // With nothing to page through, the screen closes at once; Draw also returns early in
            // this case.
            if (totalPages == 0)
            {
                ExitScreen();
            }
        }

        public override void UnloadContent()
        {
            // Explicitly unload the textures.
            for (int i = 0; i < htpTextures.GetLength(0); i++)
            {
                // Every slot is disposed without a null check, so each one must have been loaded.
                // content.Unload then releases the rest.
                htpTextures[i].Dispose();
                htpTextures[i] = null;
            }
            htpTextures = null;
            infoBar = null;
            titleBar = null;

            content.Unload();
        }

        private void PageMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            currentPage--;

            // Clamped at the first page, so going back never closes the screen.
            if (currentPage < 0)
            {
                currentPage = 0;
            }

            pageOfTotalPages = ((currentPage + 1).ToString() + "/" + totalPages.ToString());

            // Going back always restores the Next label, since only the last page shows Start
            // Game.
            buttonMessages[1] = "Previous/Next";
        }
        private void PageMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            currentPage++;

            // Example with 7 pages: stepping from index 5 to 6 shows "Previous/Start Game".
            // Stepping again reaches 7, which is past the end, so the page is clamped back to 6
            // and the screen closes.
            if (currentPage >= (totalPages - 1))
            {
                buttonMessages[1] = "Previous/Start Game";
            }
            else
            {
                buttonMessages[1] = "Previous/Next";
            }

            if (currentPage > (totalPages - 1))
            {
                // We've finished the pages - close.
                currentPage = totalPages - 1;

                ExitScreen();
            }
            
            // Computed after the clamp, so the counter still reads "7/7" while the screen
            // transitions out.
            pageOfTotalPages = ((currentPage + 1).ToString() + "/" + totalPages.ToString());
        }

        public override void Draw(GameTime gameTime)
        {
            // Abort quickly if nothing to show.
            if (totalPages == 0)
            {
                return;
            }

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Vector2 position;
            // A viewport 600 or fewer pixels high uses the 0.9 factor below, which shrinks the
            // page image and the counter but not the bars.
            Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;

            // Scale down on smaller screens.
            float scaleFactor = viewport.Height > 600 ? 1.0f : 0.9f;

            // First draw the title bar and the info bar.
            spriteBatch.Begin();

            // The title bar sits at a fixed pixel position chosen by viewport height and is drawn
            // at its native size.
            spriteBatch.Draw(titleBar, new Rectangle(viewport.Height > 600 ? 640 : 440,
                viewport.Height > 600 ? 135 : 100,
                titleBar.Width, titleBar.Height),
                Color.White);

            // A full-width info bar whose bottom edge sits 12% of the height above the screen's
            // bottom. For a 720-high viewport the bottom edge is at 634.
            spriteBatch.Draw(infoBar, new Rectangle(0, viewport.Height -
                (int)(viewport.Height * 0.12f) - infoBar.Height, viewport.Width,
                infoBar.Height), Color.White);

            // The batch ends before base.Draw, so the menu entries draw over the bars and under
            // the page image drawn next.
            spriteBatch.End();

            // Now draw the menu entries.
            base.Draw(gameTime);

            spriteBatch.Begin();

            int htpTextureY = 0;
            // Top edge of the page image: 260 or 190 depending on viewport height.
            htpTextureY = viewport.Height > 600 ? 260 : 190;
            position = new Vector2((float)(viewport.Width / 2), htpTextureY);

            // The origin at half the width and the top edge centres the image horizontally on the
            // viewport. Dividing TransitionAlpha by 255 gives a 0–1 colour multiplier, so the page
            // fades with the screen transition.
            spriteBatch.Draw(htpTextures[currentPage], position, null,
                Color.White * (TransitionAlpha / (float)byte.MaxValue),
                0.0f, new Vector2(htpTextures[currentPage].Width / 2, 0),
                scaleFactor,
                SpriteEffects.None, 0.0f);


            SpriteFont font = ScreenManager.FontSegoeSmall;
            Vector2 stringLength = font.MeasureString(pageOfTotalPages);
            float imageHalfWidth = htpTextures[currentPage].Width / 2;
            // Places the counter near the image's top-right corner, with its right end 33 units in
            // from the edge and 27 down, all scaled. Example: for an 800-wide image and 40-wide
            // text at scale 1, the text starts 327 right of centre.
            Vector2 textPos = position + new Vector2(imageHalfWidth * scaleFactor -
                (33.0f + stringLength.X) * scaleFactor, 27.0f * scaleFactor);
            DrawOutlinedString(font,
                pageOfTotalPages, textPos,
                Color.White * (TransitionAlpha / (float)byte.MaxValue), 0,
                Vector2.Zero, scaleFactor,
                0.5f, Color.Black * (TransitionAlpha / (float)byte.MaxValue));

            spriteBatch.End();
        }
    }
}
