/*
 * Base for menu screens. It holds a list of entries and the selected index, moves the selection
 * with up and down while skipping unavailable entries, and forwards left, right and select to the
 * selected entry. A static dictionary keyed by the concrete class name remembers the last entry
 * chosen on each kind of menu, so a subclass should add its entries and then call
 * SelectStartingEntry. Update refreshes each entry and works out which button prompts apply. Draw
 * lays out the title, the entries, the selected entry's help text and the prompt row in one sprite
 * batch.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Fentato.Engine;


namespace AvaGlide
{
    /// <summary>
    /// The slots of a menu's button prompt row, indices into buttonMessages, buttonIcons and
    /// buttonAvailable.
    /// </summary>
    enum Button { Navigate, Modify, Select, Other, Cancel };

    /// <summary>
    /// The same prompt slots lettered in order from the left: A is the up/down prompt, B the
    /// left/right prompt.
    /// </summary>
    enum ButtonFunction { A, B, C, D, E };

    internal abstract class MenuScreen : GameScreen
    {
        #region Properties


        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }


        protected int SelectedEntry
        {
            get { return selectedEntry; }
            set { selectedEntry = value; }
        }


        #endregion

        /// <summary>
        /// Stored in lastSelectedEntries to mean nothing is remembered, so the first available
        /// entry is used.
        /// </summary>
        private const int SELECT_FIRST_AVAILABLE = -1;

        /// <summary>
        /// Static and keyed by GetType().Name, so all menus of the same class share one remembered
        /// position.
        /// </summary>
        private static Dictionary<string, int> lastSelectedEntries
            = new Dictionary<string, int>();

        private List<MenuEntry> menuEntries = new List<MenuEntry>();
        private int selectedEntry;
        protected string menuTitle;

        protected bool drawNavigate;
        protected bool canNavigate = true;
        protected bool canOther = false;
        protected bool canCancel = true;
        protected bool drawButtonPrompt = true;

        /// <summary>
        /// The last droppedEntries entries are placed from the bottom of the screen upward; with 1,
        /// only the final entry moves.
        /// </summary>
        protected int droppedEntries = 1; // number of entries to push to the bottom

        protected int titleVerticalOffset = 72;
        protected int menuHorizontalOffset = 0;
        protected int menuVerticalOffset = 75;
        protected int menuEntrySpacing = 44; // space between options
        /// <summary>
        /// With two columns, entries from index 4 onward go to the right column, whatever the entry
        /// count.
        /// </summary>
        protected bool twoColumns = false; // true to split list in half for two columns

        protected string[] buttonMessages = { "Navigate", "Modify", "Select", "Other", "Cancel" };
        /// <summary>
        /// Indices into ScreenManager.buttonIcons. The three arrays are parallel and ordered like
        /// the Button enum.
        /// </summary>
        protected int[] buttonIcons = { 13, 12, 2, 4, 3 };
        /// <summary>
        /// Overwritten on every Update, so these values hold only until the first update.
        /// </summary>
        protected bool[] buttonAvailable = { true, true, true, false, true };


        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            // add menu to list of starting places
            string classname = GetType().Name;
            // Only the first instance of a class registers it, so later instances keep the
            // remembered entry.
            if (!lastSelectedEntries.ContainsKey(classname))
            {
                lastSelectedEntries.Add(classname, SELECT_FIRST_AVAILABLE);
            }

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }


        #region Screen manipulation


        /// <summary>
        /// Uses the remembered index if it is still inside the list, otherwise the first available
        /// entry. The remembered entry is not checked for availability.
        /// </summary>
        public void SelectStartingEntry()
        {
            string classname = GetType().Name;
            int entry = lastSelectedEntries[classname];
            if (entry >= 0 && entry < MenuEntries.Count)
            {
                SelectedEntry = entry;
            }
            else
            {
                FindFirstAvailableEntry();
            }
        }


        /// <summary>
        /// If no entry is available, or the list is empty, selectedEntry stays 0.
        /// </summary>
        public void FindFirstAvailableEntry()
        {
            selectedEntry = 0;
            if (MenuEntries.Count > 0 && !MenuEntries[selectedEntry].IsAvailable)
            {
                for (int n = 0; n < MenuEntries.Count; n++)
                {
                    if (MenuEntries[n].IsAvailable)
                    {
                        selectedEntry = n;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// For an empty list this leaves -1. If nothing is available it stays on the last index.
        /// </summary>
        public void FindLastAvailableEntry()
        {
            selectedEntry = MenuEntries.Count - 1;
            if (MenuEntries.Count > 0 && !MenuEntries[selectedEntry].IsAvailable)
            {
                for (int n = MenuEntries.Count - 1; n >= 0 ; n--)
                {
                    if (MenuEntries[n].IsAvailable)
                    {
                        selectedEntry = n;
                        break;
                    }
                }
            }
        }


        #endregion


        #region Handle input


        public override void HandleInput(InputManager input)
        {
            PlayerIndex playerIndex;

            // Up, down, left and right form one else-if chain, so at most one of them acts per
            // frame.
            if (input.IsMenuUp(ControllingPlayer) && MenuEntries.Count > 0 && canNavigate)
            {
                SoundManager.Instance.PlayCue("MenuModify");

                int tempSelectedEntry = selectedEntry;
                // Steps back with wraparound until it reaches an available entry or returns to the
                // start. With four entries, 0 selected and entry 3 unavailable, up tries 3 and
                // then lands on 2. If no other entry is available the selection stays put, though
                // the cue still plays.
                do
                {
                    tempSelectedEntry--;

                    if (tempSelectedEntry < 0)
                    {
                        tempSelectedEntry = MenuEntries.Count - 1;
                    }
                } while (tempSelectedEntry != selectedEntry
                    && !MenuEntries[tempSelectedEntry].IsAvailable);

               selectedEntry = tempSelectedEntry;
            }
            else if (input.IsMenuDown(ControllingPlayer) && MenuEntries.Count > 0 && canNavigate)
            {
                SoundManager.Instance.PlayCue("MenuModify");

                int tempSelectedEntry = selectedEntry;
                // The same walk forward, wrapping from the last entry to 0.
                do
                {
                    tempSelectedEntry++;

                    if (tempSelectedEntry >= MenuEntries.Count)
                    {
                        tempSelectedEntry = 0;
                    }
                } while (tempSelectedEntry != selectedEntry
                    && !MenuEntries[tempSelectedEntry].IsAvailable);

                selectedEntry = tempSelectedEntry;
            }
            else if (input.IsChangeLeft(ControllingPlayer, out playerIndex) && MenuEntries.Count > 0)
            {
                OnChangeLeft(selectedEntry, playerIndex);
            }
            else if (input.IsChangeRight(ControllingPlayer, out playerIndex) && MenuEntries.Count > 0)
            {
                OnChangeRight(selectedEntry, playerIndex);
            }
            
            // Select and cancel are checked apart from the movement chain, so a move and a select
            // can happen in one frame, and the select acts on the new entry. Cancel runs only when
            // select did not.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex) && MenuEntries.Count > 0)
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }


        /// <summary>
        /// Acts on selectedEntry, which HandleInput also passes as entryIndex. The cue plays only
        /// for modifiable entries, but the entry is told of the change either way.
        /// </summary>
        protected virtual void OnChangeLeft(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries[selectedEntry].CanModify)
            {
                SoundManager.Instance.PlayCue("MenuDecrement");
            }
            menuEntries[selectedEntry].OnChangeLeft(playerIndex);
        }
        protected virtual void OnChangeRight(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries[selectedEntry].CanModify)
            {
                SoundManager.Instance.PlayCue("MenuIncrement");
            }
            menuEntries[selectedEntry].OnChangeRight(playerIndex);
        }
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (menuEntries[selectedEntry].CanSelect)
            {
                SoundManager.Instance.PlayCue("MenuSelect");

                // Remembers the entry only when it can be selected, so returning to this menu
                // starts there.
                string classname = GetType().Name;
                lastSelectedEntries[classname] = selectedEntry;
            }
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            // Checking IsExiting keeps a repeated cancel during the exit transition from replaying
            // the cue and calling ExitScreen again.
            if (!IsExiting)
            {
                if (canCancel)
                {
                    SoundManager.Instance.PlayCue("MenuCancel");

                    string className = GetType().Name;
                    // Clears the remembered entry, so the next visit starts at the first available
                    // one.
                    lastSelectedEntries[className] = SELECT_FIRST_AVAILABLE;
                    ExitScreen();
                }
            }
        }
        /// <summary>
        /// Has the event-handler shape with PlayerIndexEventArgs, so it can be attached to an
        /// event.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }


        #endregion


        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Only the active screen shows a selected entry.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }

            // Indices follow the Button enum. Modify and Select read the selected entry, so
            // selectedEntry must be a valid index whenever the list has entries.
            buttonAvailable[0] = canNavigate && drawNavigate;
            buttonAvailable[1] = MenuEntries.Count > 0 && MenuEntries[selectedEntry].CanModify;
            buttonAvailable[2] = MenuEntries.Count > 0 && MenuEntries[selectedEntry].CanSelect;
            buttonAvailable[3] = canOther;
            buttonAvailable[4] = canCancel;
        }


        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont fontSegoeSmall = ScreenManager.FontSegoeSmall;
            SpriteFont fontOrbitron = ScreenManager.FontOrbitronLarge;

            // position of each entry
            Vector2 entryPosition
                = new Vector2(
                    ScreenManager.GraphicsDevice.Viewport.Width * 0.08f,
                    ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 270: 210);

            // if one column left-handed, if two columns right-handed
            float widthPosition
                = ScreenManager.GraphicsDevice.Viewport.Width * 0.40f
                + ScreenManager.GraphicsDevice.Viewport.Width * 0.08f;

            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
            // The title is anchored by its right edge, since the origin is its measured width, so
            // it ends at 92% of the viewport width. Viewports over 600 px tall use a lower row and
            // a larger scale.
            Vector2 position = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width * 0.92f,  ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 137 : 105);

            Color titleColor = Color.White * (TransitionAlpha / 255f);
            spriteBatch.DrawString(fontOrbitron, menuTitle, position, titleColor, 0, new Vector2(fontOrbitron.MeasureString(menuTitle).X,0), ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 0.9f : 0.75f, SpriteEffects.None, 1);
            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // Unlike in Update, an unavailable entry is never drawn as selected.
                bool isSelected = IsActive && (i == selectedEntry) && menuEntry.IsAvailable;

                // move dropped entries to the bottom of the screen
                if (i >= menuEntries.Count - droppedEntries)
                {
                    // Counts up from the bottom. For a 720 px viewport with six entries and one
                    // dropped, entry 5 sits at 720 - 150 = 570, then moves up 24 more to 546. Each
                    // entry above it adds menuEntrySpacing plus 10.
                    entryPosition.Y = ScreenManager.GraphicsDevice.Viewport.Height - 150 - ((menuEntries.Count - 1 - i) * menuEntrySpacing);
                    if (ScreenManager.GraphicsDevice.Viewport.Height > 600) {
                        entryPosition.Y -= (24 + (10 * (menuEntries.Count - 1 - i)));
                    }
                }
                // move to right side if split into two columns
                else if (twoColumns && i >= 4)
                {
                    // Entry 4 restarts at the top row, and it and every later entry take the right
                    // column's x of 48% of the viewport width.
                    if (i == 4)
                    {
                        entryPosition.Y = ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 270 : 210;
                    }
                    entryPosition.X = widthPosition;
                }

                menuEntry.Draw(this, entryPosition, isSelected, gameTime);

                // draw help text
                if (isSelected)
                {
                    Color color = Color.White * menuEntry.SelectionFade;
                    // The help text sits above the prompt row. For a 720 px viewport, 720 - 57.6
                    // truncates to 662, and subtracting 68 gives 594.
                    Vector2 subtitlePosition
                        = new Vector2((int)(ScreenManager.GraphicsDevice.Viewport.Width * 0.08f),
                                      (int)(ScreenManager.GraphicsDevice.Viewport.Height
                                                - (ScreenManager.GraphicsDevice.Viewport.Height * 0.08f)) - (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 68 : 64));
                    spriteBatch.DrawString(fontSegoeSmall, menuEntry.HelpText,
                           subtitlePosition, color, 0, Vector2.Zero, 1,
                                           SpriteEffects.None, 1);
                }

                // Each entry steps down by menuEntrySpacing, plus 8 px on viewports over 600 px,
                // so 52 px with the default spacing of 44.
                entryPosition.Y += menuEntrySpacing;
                if (ScreenManager.GraphicsDevice.Viewport.Height > 600)
                {
                    entryPosition.Y += 8;
                }
            }


            // draw button prompt lines
            if (drawButtonPrompt)
            {
                Vector2 buttonPosition
                    = new Vector2((int)(ScreenManager.GraphicsDevice.Viewport.Width * 0.08f),
                        (int)(ScreenManager.GraphicsDevice.Viewport.Height
                              - (ScreenManager.GraphicsDevice.Viewport.Height * 0.08f)));

                // draw the available buttons
                for (int i = 0; i < buttonAvailable.Length; i++)
                {
                    // Only available prompts are drawn, and each advances x by its own width, so
                    // later prompts shift left to fill any gap.
                    if (buttonAvailable[i])
                    {
                        // The 40 px icon starts 20 px above the row so it is centred on it; the
                        // label's origin at half its height centres it as well.
                        spriteBatch.Draw(
                            ScreenManager.buttonIcons[buttonIcons[i]],
                            new Rectangle((int)buttonPosition.X, (int)buttonPosition.Y - 20, 40, 40),
                            Color.White * (TransitionAlpha / 255f));
                        buttonPosition.X += 44;
                        Color textColor = Color.White * (TransitionAlpha / 255f);
                        spriteBatch.DrawString(fontSegoeSmall, buttonMessages[i], buttonPosition,
                                               textColor, 0,
                                               new Vector2(0, fontSegoeSmall.MeasureString(buttonMessages[i]).Y / 2),
                                                1, SpriteEffects.None, 1);
                        // Moves past the label plus a 32 px gap before the next icon.
                        buttonPosition.X += fontSegoeSmall.MeasureString(buttonMessages[i]).X + 32;
                    }
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws a string over a one pixel (scaled) outline of four offset copies in the outline
        /// colour, into the already begun ScreenManager.SpriteBatch. The parameters follow
        /// SpriteBatch.DrawString.
        /// </summary>
        protected void DrawOutlinedString(SpriteFont font, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, float layerDepth, Color outlineColor)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // The outline offset equals the scale, so at scale 0.75 the four copies sit 0.75 px
            // off diagonally. The real text is drawn last.
            float border = scale;

            spriteBatch.DrawString(font, text, position + new Vector2(border, border), outlineColor, rotation, origin, scale, SpriteEffects.None, layerDepth);
            spriteBatch.DrawString(font, text, position + new Vector2(-border, -border), outlineColor, rotation, origin, scale, SpriteEffects.None, layerDepth);
            spriteBatch.DrawString(font, text, position + new Vector2(-border, border), outlineColor, rotation, origin, scale, SpriteEffects.None, layerDepth);
            spriteBatch.DrawString(font, text, position + new Vector2(border, -border), outlineColor, rotation, origin, scale, SpriteEffects.None, layerDepth);
            spriteBatch.DrawString(font, text, position, color, rotation, origin, scale, SpriteEffects.None, layerDepth);
        }
    }
}
