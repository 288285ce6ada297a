/*
 * Scrolls a list of credit labels upward through a fixed band of the screen and starts again once
 * the last label has passed the top. LoadStaticContent reads the credits description, loads its
 * fonts and textures, and builds one shared label list in a fixed order: title, title logo,
 * connecting text, then for each section its title, an optional logo and its names. LoadContent
 * sizes the band from the viewport height, and ResetCredits lays the labels out as a column in
 * that same order. Update holds the column still while it fades in during the start delay, then
 * moves it up each frame and fades labels near either edge of the band. LoadStaticContent must run
 * before LoadContent, and Update and Draw do nothing once UnloadStaticContent has run.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Fentato.Engine;
using Microsoft.Xna.Framework;

namespace AvaGlide
{
    class CreditsScreen : MenuScreen
    {
        /// <summary>
        /// We keep track of the list of credits using an index
        /// </summary>
        const int TITLE_INDEX = 0;
        const int TITLE_LOGO_INDEX = 1;
        const int DEVELOPER_INDEX = 2;
        /// <summary>
        /// FIRST_SECTION_INDEX is the count of fixed labels added ahead of the sections, so these
        /// indices hold only while LoadStaticContent adds the title, title logo and connecting text
        /// first, in that order.
        /// </summary>
        const int FIRST_SECTION_INDEX = 3;
        
        /// <summary>
        /// Static credits object
        /// </summary>
        static Credits credits;

        /// <summary>
        /// The credits fonts
        /// </summary>
        static SpriteFont titleFont;
        static SpriteFont developerFont;
        static SpriteFont sectionTitleFont;
        static SpriteFont creditFont;
        static Texture2D titleLogo;

        /// <summary>
        /// The list of credits for this element
        /// </summary>
        static List<Label> creditLabels;

        /// <summary>
        /// Set once the static content has been released
        /// </summary>
        static bool staticContentDisposed = false;

        /// <summary>
        /// Height values for the screen
        /// </summary>
        float viewingHeight;
        float topOfViewingArea;
        float bottomOfViewingArea;
        float startHeight;
        /// <summary>
        /// Pixel depth of the fade zone at each edge of the band; Update divides 0xff by it in
        /// integer arithmetic, so 50 gives a step of 5 per pixel and a fully opaque label reaches 5
        /// * 50 = 250.
        /// </summary>
        int fadeBuffer = 50;
        float initialDelay;
        /// <summary>
        /// Highest index of a label found wholly inside the band during the start delay; those
        /// labels skip the bottom-edge fade once scrolling starts, so they do not dim.
        /// </summary>
        int creditLabelsVisibleAtStart;

        /// <summary>
        /// Toggled by the Other button; Update scales the frame time by 2.5 when set, which speeds
        /// both the scroll and the countdown of the start delay.
        /// </summary>
        bool fasterScrolling;

        /// <summary>
        /// Constructor
        /// </summary>
        public CreditsScreen()
            : base("Credits")
        {
            canNavigate = false;
            // The Other button's message starts as "Faster" and HandleInput swaps it each time
            // scrolling speed is toggled.
            canOther = true;
            buttonMessages[(int)Button.Other] = "Faster";

            // Has a shorter fade out time
            TransitionOffTime = TimeSpan.FromSeconds(0.1f);
        }

        /// <summary>
        /// Load the static content that is shared by all instances of this screen
        /// </summary>
        public static void LoadStaticContent(ContentManager content)
        {
            credits = Credits.LoadCredits(content.RootDirectory + "/Text/AG2_Credits.xml");
            titleFont = content.Load<SpriteFont>(credits.TitleFont);
            developerFont = content.Load<SpriteFont>(credits.ConnectingTextFont);
            sectionTitleFont = content.Load<SpriteFont>(credits.SectionTitleFont);
            creditFont = content.Load<SpriteFont>(credits.CreditFont);
            titleLogo = content.Load<Texture2D>(credits.TitleLogoFileName);

            // The order of Add calls below must match the index constants and the walk in
            // ResetCredits, which positions labels by index alone.
            creditLabels = new List<Label>();

            creditLabels.Add(new Label(credits.Title, null, Vector2.Zero, titleFont, credits.TitleColour));
            // Image-only label: text is null and the logo texture supplies its size.
            creditLabels.Add(new Label(null, titleLogo, Vector2.Zero, titleFont, credits.TitleColour));
            creditLabels.Add(new Label(credits.ConnectingText, null, Vector2.Zero, developerFont, credits.CreditColour));
            Texture2D sectionLogo;
            foreach (CreditSection section in credits.CreditSections)
            {
                creditLabels.Add(new Label(section.SectionTitle, null, Vector2.Zero, sectionTitleFont, credits.SectionTitleColour));
                // A logo label is added only for a non-null, non-empty file name; ResetCredits
                // applies the same test so its index stays aligned with this list.
                if (section.SectionLogoFileName != null && section.SectionLogoFileName.Length > 0)
                {
                    sectionLogo = content.Load<Texture2D>(section.SectionLogoFileName);
                    creditLabels.Add(new Label(null, sectionLogo, Vector2.Zero, sectionTitleFont, credits.SectionTitleColour));
                }

                foreach (string name in section.Names)
                {
                    creditLabels.Add(new Label(name, null, Vector2.Zero, creditFont, credits.CreditColour));
                }
            }

            // Centred alignment pairs with the X of half the viewport width that ResetCredits
            // gives every label.
            foreach (Label creditLabel in creditLabels)
            {
                creditLabel.Align = Label.Alignment.Centered;
                creditLabel.DrawDropShadow = false;
            }

            staticContentDisposed = false;
        }

        /// <summary>
        /// Unload the static content
        /// </summary>
        public static void UnloadStaticContent()
        {
            credits = null;
            titleFont = null;
            developerFont = null;
            sectionTitleFont = null;
            creditFont = null;
            titleLogo.Dispose();
            titleLogo = null;
            foreach (Label creditLabel in creditLabels)
            {
                creditLabel.Dispose();
            }
            creditLabels.Clear();
            creditLabels = null;

            // Live instances check this flag and skip Update and Draw, since the label list is now
            // null.
            staticContentDisposed = true;
        }

        public override void LoadContent()
        {
            // Viewports taller than 600 get a band from 245 to 580 (height 335); others get 190 to
            // 480 (height 290).
            topOfViewingArea = ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 245 : 190;
            bottomOfViewingArea = topOfViewingArea + (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 335 : 290);
            viewingHeight = bottomOfViewingArea - topOfViewingArea;

            // StartOffset is a fraction of the band height; for example 0.5 on the tall band puts
            // the first label at 245 + 167.5 = 412.5.
            startHeight = topOfViewingArea + (viewingHeight * credits.StartOffset);

            ResetCredits();

            base.LoadContent();
        }

        /// <summary>
        /// Stacks every label in a column from startHeight: each label's Y is the previous label's
        /// Y plus its height plus a spacing fraction times the band height. For example a 40-pixel
        /// title at 412.5 with TitleSpacing 0.1 on a 335 band puts the logo at 412.5 + 40 + 33.5 =
        /// 486. It also restarts the start delay and hides every label, leaving Update to show
        /// those inside the band.
        /// </summary>
        private void ResetCredits()
        {
            initialDelay = credits.StartDelay;

            Vector2 labelPosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width * 0.5f, startHeight);

            creditLabels[TITLE_INDEX].Position = labelPosition;
            labelPosition.Y += creditLabels[TITLE_INDEX].Size.Y + (viewingHeight * credits.TitleSpacing);

            creditLabels[TITLE_LOGO_INDEX].Position = labelPosition;
            labelPosition.Y += creditLabels[TITLE_LOGO_INDEX].Size.Y + (viewingHeight * credits.TitleLogoSpacing);

            creditLabels[DEVELOPER_INDEX].Position = labelPosition;
            labelPosition.Y += creditLabels[DEVELOPER_INDEX].Size.Y + (viewingHeight * credits.ConnectingTextSpacing);

            int index = FIRST_SECTION_INDEX;
            foreach (CreditSection section in credits.CreditSections)
            {
                creditLabels[index].Position = labelPosition;
                labelPosition.Y += creditLabels[index].Size.Y + (credits.SectionTitleSpacing * viewingHeight);
                index++;

                if (section.SectionLogoFileName != null && section.SectionLogoFileName.Length > 0)
                {
                    creditLabels[index].Position = labelPosition;
                    // A section logo is followed by the section title spacing, not a separate logo
                    // spacing.
                    labelPosition.Y += creditLabels[index].Size.Y + (credits.SectionTitleSpacing * viewingHeight);
                    index++;
                }

                foreach (string name in section.Names)
                {
                    creditLabels[index].Position = labelPosition;
                    labelPosition.Y += creditLabels[index].Size.Y + (credits.CreditSpacing * viewingHeight);
                    index++;
                }

                // Adds an extra gap after the last name of each section, on top of that name's
                // credit spacing.
                labelPosition.Y += credits.SectionSpacing * viewingHeight;
            }

            foreach (Label creditLabel in creditLabels)
            {
                creditLabel.Visible = false;
            }
        }

        /// <summary>
        /// Handle user input
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputManager input)
        {
            base.HandleInput(input);

            // Toggle faster scrolling
            PlayerIndex player;
            // The toggle responds only when the action came from the controlling player.
            if (input.IsExtendedAction(ControllingPlayer, out player))
            {
                if (player == ControllingPlayer)
                {
                    fasterScrolling = !fasterScrolling;
                    buttonMessages[(int)Button.Other] = fasterScrolling ? "Slower" : "Faster";
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (staticContentDisposed)
            {
                return;
            }

            // Once the last label's top has moved above the band, the whole column is laid out
            // again and the delay restarts, looping the credits.
            if (creditLabels[creditLabels.Count - 1].Position.Y < topOfViewingArea)
            {
                ResetCredits();
            }

            // Seconds elapsed this frame, used both to count down the delay and to scale
            // scrolling.
            float scrollFraction = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (fasterScrolling)
            {
                scrollFraction *= 2.5f;
            }

            if (initialDelay > 0.0f)
            {
                // Despite its name this is time already spent in the delay; with StartDelay 3,
                // StartFadeInTime 1 and initialDelay 2.5 it is 0.5, giving alpha about 127 while
                // the screen is fully on.
                float timeToStart = credits.StartDelay - initialDelay;
                int alpha = (int)(0xff * (1.0f - TransitionPosition));
                if (timeToStart < credits.StartFadeInTime)
                {
                    alpha = (int)((timeToStart / credits.StartFadeInTime) * 0xff * (1.0f - TransitionPosition));
                }

                for (int i = 0; i < creditLabels.Count; i++)
                {
                    creditLabels[i].Alpha = (byte)alpha;

                    // A label is shown only when wholly inside the band; nothing hides labels
                    // during the delay, and as the column does not move here, those shown stay
                    // shown.
                    if (creditLabels[i].Position.Y > topOfViewingArea &&
                        creditLabels[i].Position.Y + creditLabels[i].Size.Y < bottomOfViewingArea)
                    {
                        creditLabels[i].Visible = true;
                        creditLabelsVisibleAtStart = Math.Max(creditLabelsVisibleAtStart, i);
                    }
                }

                // Clamping to zero lets the scrolling branch take over on the next frame.
                initialDelay -= scrollFraction;
                if (initialDelay < 0.0f)
                {
                    initialDelay = 0.0f;
                }
            }
            else
            {
                for (int i = 0; i < creditLabels.Count; i++)
                {
                    Vector2 position = creditLabels[i].Position;
                    // ScrollRate is in band heights per second; 0.1 on a 335-pixel band moves
                    // about 33.5 pixels per second.
                    position.Y -= credits.ScrollRate * scrollFraction * viewingHeight;
                    creditLabels[i].Position = position;

                    if (creditLabels[i].Position.Y > topOfViewingArea &&
                        creditLabels[i].Position.Y < bottomOfViewingArea - creditLabels[i].Size.Y)
                    {
                        float fadeValue = 0;
                        // fadeValue is how far into the top fade zone the label has moved; a label
                        // 10 pixels below the band top gets 40, so its alpha is 5 * 10 = 50.
                        if (creditLabels[i].Position.Y < topOfViewingArea + fadeBuffer)
                        {
                            fadeValue = topOfViewingArea + fadeBuffer - creditLabels[i].Position.Y;
                        }
                        else if (creditLabels[i].Position.Y > bottomOfViewingArea - (fadeBuffer + creditLabels[i].Size.Y) && i > creditLabelsVisibleAtStart)
                        {
                            fadeValue = creditLabels[i].Position.Y - (bottomOfViewingArea - (fadeBuffer + creditLabels[i].Size.Y));
                        }

                        creditLabels[i].Visible = true;
                        // Alpha also scales by 1 - TransitionPosition so labels fade with the
                        // screen transition.
                        creditLabels[i].Alpha = (byte)((0xff / fadeBuffer) * (fadeBuffer - fadeValue) * (1.0f - TransitionPosition));
                    }
                    else
                    {
                        creditLabels[i].Visible = false;
                    }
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
            // The label list is null after UnloadStaticContent, so drawing stops here.
            if (staticContentDisposed)
            {
                return;
            }

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            foreach (Label creditLabel in creditLabels)
            {
                creditLabel.Draw(spriteBatch, gameTime);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
