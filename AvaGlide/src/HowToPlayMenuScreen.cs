using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;

namespace AvaGlide
{
    /// <summary>
    /// A menu showing the how to play pages.
    /// </summary>
    class HowToPlayMenuScreen : MenuScreen
    {
        MenuEntry pageMenuEntry;

        /// <summary>
        /// The order of these arrays fixes the page order and the texture file names.
        /// </summary>
        static string[] gameTypes = { "Solo", "Vs", "Coop" };
        static string[] gameModes = { "RingRush", "Delivery", "Collector" };

        /// <summary>
        /// Five general pages plus two pages per game type and mode: 5 + 3 * 3 * 2 = 23.
        /// </summary>
        static int totalPages = 5 + gameTypes.Length * gameModes.Length * 2;
        static Texture2D[] htpTextures;

        /// <summary>
        /// Lets Draw skip rendering after the shared textures are disposed, since the screen may
        /// outlive them.
        /// </summary>
        static bool staticContentDisposed = false;

        int currentPage = 0;
        string pageOfTotalPages = "";

        /// <summary>
        /// Constructor.
        /// </summary>
        public HowToPlayMenuScreen()
            : base("How To Play")
        {
            // No need for navigation
            this.canNavigate = false;

            // An entry is shown before options...so make sure no entries
            // are dropped from the top.
            this.droppedEntries = 0;

            // Settings
            pageMenuEntry = new MenuEntry("", "Scroll through the help pages.",
                    true, false, true);
            pageMenuEntry.ChangeLeft += new EventHandler<PlayerIndexEventArgs>(PageMenuEntryPrevious);
            pageMenuEntry.ChangeRight += new EventHandler<PlayerIndexEventArgs>(PageMenuEntryNext);
            MenuEntries.Add(pageMenuEntry);

            buttonMessages[(int)ButtonFunction.B] = "Navigate";

            // Select the starting entry
            SelectStartingEntry();

            // Select first page
            currentPage = 0;
            pageOfTotalPages = (currentPage + 1).ToString() + '/' + totalPages.ToString();
        }

        /// <summary>
        /// Static content loader.
        /// </summary>
        public static void LoadStaticContent(ContentManager content)
        {
            // Load the relevant texture
            htpTextures = new Texture2D[totalPages];

            int i;
            for (i = 0; i < 5; i++)
            {
                // Pages 0 to 4 are the general pages; the loop leaves i at 5 for the mode pages
                // that follow.
                htpTextures[i] = content.Load<Texture2D>("Textures/FE/HowToPlay/HowToPlay" + (i + 1).ToString());
            }

            for (int t = 0; t < gameTypes.Length; t++)
            {
                for (int m = 0; m < gameModes.Length; m++)
                {
                    // Mode pages follow in type-major order, two per mode, e.g. Solo_RingRush1 and
                    // Solo_RingRush2 at indices 5 and 6.
                    htpTextures[i++] = content.Load<Texture2D>("Textures/FE/HowToPlay/HowToPlay_" + gameTypes[t] + "_" + gameModes[m] + "1");
                    htpTextures[i++] = content.Load<Texture2D>("Textures/FE/HowToPlay/HowToPlay_" + gameTypes[t] + "_" + gameModes[m] + "2");
                }
            }

            staticContentDisposed = false;
        }

        /// <summary>
        /// Static content unloader.
        /// </summary>
        public static void UnloadStaticContent()
        {
            // Textures are shared by every instance of this screen, so unloading affects all of
            // them until LoadStaticContent runs again.
            for (int i = 0; i < htpTextures.GetLength(0); i++)
            {
                htpTextures[i].Dispose();
                htpTextures[i] = null;
            }
            htpTextures = null;

            staticContentDisposed = true;
        }

        /// <summary>
        /// An event handler for when the page is manually decremented.
        /// </summary>
        void PageMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            currentPage--;
            // Paging wraps in both directions, e.g. back from page 1 goes to page 23.
            if (currentPage < 0)
            {
                currentPage = totalPages - 1;
            }

            pageOfTotalPages = (currentPage + 1).ToString() + '/' + totalPages.ToString();
        }

        /// <summary>
        /// An event handler for when the page is manually incremented.
        /// </summary>
        void PageMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            currentPage++;
            if (currentPage > totalPages - 1)
            {
                currentPage = 0;
            }

            pageOfTotalPages = (currentPage + 1).ToString() + '/' + totalPages.ToString();
        }

        /// <summary>
        /// Renders the help page.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (staticContentDisposed)
                return;

            base.Draw(gameTime);

            // Get the screen project.
            Viewport viewport = ScreenManager.Game.GraphicsDevice.Viewport;

            // Check whether we need to resize the text
            float textScale = (viewport.Height > 600 ? 1.0f : 0.9f);

            // Setup the batch
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            // Draw the slide
            int pageTop = (viewport.Height > 600 ? 260 : 190);
            Vector2 pagePosition = new Vector2(viewport.Width / 2, pageTop);
            // The texture origin is its top centre, so the page is centred horizontally at pageTop
            // and fades with the screen transition.
            spriteBatch.Draw(htpTextures[currentPage], pagePosition, null, Color.White * (TransitionAlpha / 255f), 0, new Vector2(htpTextures[currentPage].Width / 2, 0), textScale, SpriteEffects.None, 0);

            // Draw the page of total pages
            SpriteFont textFont = ScreenManager.FontSegoeSmall;
            Vector2 ofSize = textFont.MeasureString(pageOfTotalPages);
            float halfWidth = htpTextures[currentPage].Width / 2;
            // The page counter is right-aligned 33 scaled pixels inside the page's right edge and
            // 26 scaled pixels below its top.
            Vector2 ofPosition = pagePosition + new Vector2(halfWidth * textScale - (33 + ofSize.X) * textScale, 26 * textScale);
            
            DrawOutlinedString(textFont, pageOfTotalPages,
                ofPosition,
                Color.White * (TransitionAlpha / 255f), 0, Vector2.Zero, textScale, 0.5f,
                Color.Black * (TransitionAlpha / 255f));
            spriteBatch.End();

        }
    }
}
