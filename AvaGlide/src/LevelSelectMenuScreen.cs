/*
 * Shows a horizontal row of level preview images, one menu entry per world, where the player steps
 * between worlds, cycles each world's weather variant and picks one. Preview textures are static
 * and shared by all instances. LoadStaticContent loads one per world and weather,
 * UnloadStaticContent frees them, and Draw skips everything while they are unloaded. In trial mode
 * only the first world and worlds in the trial list stay selectable, and locked textures are
 * loaded; once the trial ends, Update swaps in full textures and unlocks entries. Selecting an
 * entry hands the chosen world and weather to the next screen, chosen by event type and player
 * setup.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;

using SynapseGaming.LightingSystem.Core;
using Fentato;
using Fentato.Engine;
using AvaGlide.Gameplay;

namespace AvaGlide
{
    class LevelSelectMenuScreen : MenuScreen
    {
        /// <summary>
        /// Indexed [world, weather], in the order of WorldList and WeatherList at load time.
        /// </summary>
        static Texture2D[,] levelTextures;
        MenuEntry[] levelMenuEntry;
        /// <summary>
        /// Per-world index into WeatherList; starts at 0 for every world and is cycled by the
        /// extended action in HandleInput.
        /// </summary>
        int[] selectedLevelVariant;

        /// <summary>
        /// A null value sends selection to event choice instead of starting gameplay.
        /// </summary>
        string eventType = "Free Flight";

        /// <summary>
        /// Set when entries were locked at construction, so Update can unlock them once the trial
        /// ends.
        /// </summary>
        bool createdInTrialMode;

        public LevelSelectMenuScreen(string eventType)
            : base("Select Level")
        {
            this.eventType = eventType;

            menuEntrySpacing = 85;

            droppedEntries = 0;

            // The base title stays for single player; split-screen co-op, split-screen versus and
            // non-split multiplayer (hot-seat) each get their own title.
            if (GamerManager.Instance.SplitScreen && GamerManager.Instance.Cooperative)
                menuTitle = "Select Co-op Level";


            else if (GamerManager.Instance.SplitScreen && !GamerManager.Instance.Cooperative)
                menuTitle = "Select Vs Level";

            else if (!GamerManager.Instance.SinglePlayer && !GamerManager.Instance.SplitScreen)
                menuTitle = "Select Hot-Seat Level";

            // Enables the extra button prompt for the extended action, which cycles weather in
            // HandleInput.
            canOther = true;
            buttonMessages[3] = "Change Time";

            selectedLevelVariant = new int[WorldManager.Instance.WorldList.Length];

            levelMenuEntry = new MenuEntry[WorldManager.Instance.WorldList.Length];

            // Every entry starts on WeatherList[0], so its help text reads the first weather name,
            // then " flight at ", then the world name.
            for (int i = 0; i < levelMenuEntry.Length; i++)
            {
                string messageText = WorldManager.Instance.WeatherList[selectedLevelVariant[i]] + " flight at " + WorldManager.Instance.WorldList[i];
                levelMenuEntry[i] = new MenuEntry("", messageText, true, true, false);
                levelMenuEntry[i].Selected += OnLevelSelected;
                MenuEntries.Add(levelMenuEntry[i]);
            }

            createdInTrialMode = false;

            if (Guide.IsTrialMode)
            {
                createdInTrialMode = true;

                // Starts at 1, so the first world always stays selectable in trial; any other
                // world is enabled only if its name appears in TrialWorldList.
                for (int i = 1; i < levelMenuEntry.Length; i++)
                {
                    levelMenuEntry[i].CanSelect = false;
                    levelMenuEntry[i].IsAvailable = false;

                    for (int j = 0; j < WorldManager.Instance.TrialWorldList.Length; j++)
                    {
                        if (WorldManager.Instance.WorldList[i] == WorldManager.Instance.TrialWorldList[j])
                        {
                            levelMenuEntry[i].CanSelect = true;
                            levelMenuEntry[i].IsAvailable = true;
                        }

                    }
                }
            }

            // Called last so it sees the final availability flags.
            SelectStartingEntry();
        }

        /// <summary>
        /// Starts true, so Draw does nothing until LoadStaticContent has run.
        /// </summary>
        static bool staticContentDisposed = true;

        /// <summary>
        /// Records whether the loaded textures include locked variants; Update checks it to reload
        /// them.
        /// </summary>
        static bool staticContentIsTrial;





        /// <summary>
        /// Kept from the last LoadStaticContent call, so Update can reload textures without a
        /// content manager of its own.
        /// </summary>
        static ContentManager backgroundScreenContent;
        /// <summary>
        /// Loads "Textures/FE/Worlds/&lt;world&gt;_&lt;weather&gt;" for each pair; in trial mode,
        /// worlds absent from TrialWorldList get the "_Locked" asset instead. Must run before any
        /// instance draws, since instances read the shared array.
        /// </summary>
        public static void LoadStaticContent(ContentManager content)
        {
            levelTextures = new Texture2D[WorldManager.Instance.WorldList.Length, WorldManager.Instance.WeatherList.Length];

            string loadString = "";

            for (int j = 0; j < WorldManager.Instance.WorldList.Length; j++)
            {
                for (int i = 0; i < WorldManager.Instance.WeatherList.Length; i++)
                {
                    loadString = "Textures/FE/Worlds/" + WorldManager.Instance.WorldList[j] + "_" + WorldManager.Instance.WeatherList[i];

                    backgroundScreenContent = content;

                    if (Guide.IsTrialMode)
                    {
                        bool loadNormal = false;

                        for (int k = 0; k < WorldManager.Instance.TrialWorldList.Length; k++)
                        {
                            if (WorldManager.Instance.WorldList[j] == WorldManager.Instance.TrialWorldList[k])
                                loadNormal = true;
                        }


                        if (!loadNormal)
                            loadString += "_Locked";

                        // Set on every pass, so the final value reflects the trial state during
                        // this load.
                        staticContentIsTrial = true;
                    }
                    else
                    {
                        staticContentIsTrial = false;
                    }

                    levelTextures[j, i] = content.Load<Texture2D>(loadString);
                }

            }

            staticContentDisposed = false;

        }

        /// <summary>
        /// Disposes and clears every texture, then marks content disposed so Draw returns early.
        /// Expects a prior LoadStaticContent, since it walks levelTextures directly.
        /// </summary>
        public static void UnloadStaticContent()
        {
            for (int j = 0; j < levelTextures.GetLength(0); j++)
            {
                for (int i = 0; i < levelTextures.GetLength(1); i++)
                {
                    levelTextures[j, i].Dispose();
                    levelTextures[j, i] = null;
                }

            }

            levelTextures = null;
            staticContentDisposed = true;
        }

        public override void HandleInput(InputManager input)
        {

            PlayerIndex playerIndex;

            // Left and right move the selection with wraparound, skipping unavailable entries; the
            // loop stops back at the start entry if no other is available, so it cannot spin
            // forever.
            if (input.IsChangeLeft(ControllingPlayer, out playerIndex) && MenuEntries.Count > 0)
            {
                SoundManager.Instance.PlayCue("MenuModify");
                int startEntry = SelectedEntry;
                do
                {
                    SelectedEntry--;
                    if (SelectedEntry < 0)
                        SelectedEntry = MenuEntries.Count - 1;
                }
                while (SelectedEntry != startEntry && !MenuEntries[SelectedEntry].IsAvailable);
            }
            else if (input.IsChangeRight(ControllingPlayer, out playerIndex) && MenuEntries.Count > 0)
            {
                SoundManager.Instance.PlayCue("MenuModify");
                int startEntry = SelectedEntry;
                do
                {
                    SelectedEntry++;
                    if (SelectedEntry >= MenuEntries.Count)
                        SelectedEntry = 0;
                }
                while (SelectedEntry != startEntry && !MenuEntries[SelectedEntry].IsAvailable);
            }


            // Cycles the current world's weather variant, wrapping past the last weather back to
            // 0, and refreshes that entry's help text to match; with 3 weathers, variant 2 goes to
            // 0.
            if (input.IsExtendedAction(ControllingPlayer, out playerIndex))
            {
                selectedLevelVariant[SelectedEntry]++;
                if (selectedLevelVariant[SelectedEntry] > levelTextures.GetLength(1) - 1)
                    selectedLevelVariant[SelectedEntry] = 0;

                levelMenuEntry[SelectedEntry].HelpText = WorldManager.Instance.WeatherList[selectedLevelVariant[SelectedEntry]] 
                    + " flight at " + WorldManager.Instance.WorldList[SelectedEntry];
                

            }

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
        /// Routes the chosen world and weather. A null event type opens event selection, and Free
        /// Flight starts a GameplayScreen. Multiplayer that is not split-screen co-op starts
        /// gameplay directly. Single player and split-screen co-op go through
        /// ChallengeInfoMenuScreen first.
        /// </summary>
        public void OnLevelSelected(object sender, PlayerIndexEventArgs e)
        {
            string[] tipsAndHints = ChallengeManager.Instance.GetHintsAndTips(eventType);
            
            if (eventType == null)
            {
                ScreenManager.AddScreen(new EventSelectMenuScreen(WorldManager.Instance.WorldList[SelectedEntry], 
                    WorldManager.Instance.WeatherList[selectedLevelVariant[SelectedEntry]]), e.PlayerIndex);
            }
            else
            {
                if (eventType == "Free Flight")
                {
                    // Free flight always starts from player 0.
                    GamerManager.Instance.CurrentPlayer = 0;

                    GameplayScreen gameplay = new GameplayScreen(WorldManager.Instance.WorldList[SelectedEntry],
                            WorldManager.Instance.WeatherList[selectedLevelVariant[SelectedEntry]], eventType, 0, "FreeFlightMusic", null);
                    LoadingScreen.Load(ScreenManager, true, tipsAndHints, e.PlayerIndex, gameplay);
                }
                else
                {

                    if (GamerManager.Instance.NumberOfPlayers > 1 &&
                        (!GamerManager.Instance.SplitScreen || !GamerManager.Instance.Cooperative))
                    {
                        GameplaySplitScreen gameplay = null;
                        GamerManager.Instance.CurrentPlayer = 0;

                        // A camera arrangement means split views; without one the players share a
                        // single GameplayScreen, as in hot-seat play.
                        if (GamerManager.Instance.ScreenArrangement != CameraArrangement.None)
                        {
                            gameplay = new GameplaySplitScreen(WorldManager.Instance.WorldList[SelectedEntry],
                                WorldManager.Instance.WeatherList[selectedLevelVariant[SelectedEntry]], 
                                eventType, 0, "Music_Gameplay1", GamerManager.Instance.ScreenArrangement);

                            LoadingScreen.Load(ScreenManager, true, tipsAndHints, e.PlayerIndex, gameplay);
                        }
                        else
                        {


                            GameplayScreen gameplayS = new GameplayScreen(WorldManager.Instance.WorldList[SelectedEntry],
                            WorldManager.Instance.WeatherList[selectedLevelVariant[SelectedEntry]], eventType, 0, "Music_Gameplay1", null);
                            LoadingScreen.Load(ScreenManager, true, tipsAndHints, e.PlayerIndex, gameplayS);
                        }

                    }
                    else
                    {
                        ChallengeInfoMenuScreen challengeInfoScreen = new ChallengeInfoMenuScreen(eventType,
                           WorldManager.Instance.WorldList[SelectedEntry], WorldManager.Instance.WeatherList[selectedLevelVariant[SelectedEntry]]);
                        ScreenManager.AddScreen(challengeInfoScreen, e.PlayerIndex);
                    }
                }

            }
        }

        public override void Update(GameTime gameTime,
                                     bool otherScreenHasFocus,
                                     bool coveredByOtherScreen)
        {

            // Textures were loaded in trial mode and the game is now unlocked. Reloads every
            // texture without the "_Locked" suffix through the stored content manager and enables
            // each world's entry. Indexing levelMenuEntry by world relies on one entry per world.
            if (staticContentIsTrial && !Guide.IsTrialMode &&
                backgroundScreenContent != null && !staticContentDisposed)
            {
                string loadString = "";
                for (int j = 0; j < WorldManager.Instance.WorldList.Length; j++)
                {
                    for (int i = 0; i < WorldManager.Instance.WeatherList.Length; i++)
                    {
                        loadString = "Textures/FE/Worlds/" + WorldManager.Instance.WorldList[j] + "_" + WorldManager.Instance.WeatherList[i];
                        levelTextures[j, i] = backgroundScreenContent.Load<Texture2D>(loadString);

                    }
                    levelMenuEntry[j].CanSelect = true;
                    levelMenuEntry[j].IsAvailable = true;
                }

                staticContentIsTrial = false;
            }

            // Covers instances built in trial mode even when the shared textures were already
            // reloaded, so each instance unlocks its own entries once.
            if (createdInTrialMode && !Guide.IsTrialMode)
            {
                for (int i = 0; i < levelMenuEntry.Length; i++)
                {
                    levelMenuEntry[i].CanSelect = true;
                    levelMenuEntry[i].IsAvailable = true;

                }

                createdInTrialMode = false;

            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {

            // Draws nothing, menu included, while the shared textures are unloaded.
            if (staticContentDisposed)
                return;

            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Fade the popup alpha during transitions.
            float alpha = TransitionAlpha / 255f;

            Color popupColor = Color.White * alpha;
            // Centres the row of previews. A 1280x720 viewport with 4 worlds starts at 640 -
            // 270*3/2 = 235, then steps by 270 to 505, 775 and 1045, symmetric about 640.
            // Viewports 600 or less high use 220 spacing and y 325; the divisions are integer.
            Vector2 texturePosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2 -
                (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 270 : 220) * (levelTextures.GetLength(0) - 1) / 2,
                (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 400 : 325));

            byte fadeByte;
            float scale = 1.0f;
            float bob = 0;

            spriteBatch.Begin();

            for (int i = 0; i < levelTextures.GetLength(0); i++)
            {
                // Brightness runs from 192 at SelectionFade 0 to 255 at SelectionFade 1, then is
                // scaled by the transition alpha; MenuEntries[i] is taken to match world i.
                fadeByte = (byte)(192 + MenuEntries[i].SelectionFade * (255 - 192));
                popupColor.R = (byte)(fadeByte * alpha);
                popupColor.G = (byte)(fadeByte * alpha);
                popupColor.B = (byte)(fadeByte * alpha);


                // The selected preview pulses. On a tall viewport its scale grows from 0.9 to
                // between 0.99 and 1.01 as the sine bob swings at 6 radians per second.
                bob = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6);
                scale = (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 0.9f : 0.75f) 
                    + MenuEntries[i].SelectionFade * (0.1f + 0.01f * bob); 


                // The origin is the texture centre, so texturePosition marks each preview's centre
                // and scaling grows it in place.
                spriteBatch.Draw(levelTextures[i, selectedLevelVariant[i]], texturePosition, null, popupColor,
                    0, new Vector2(levelTextures[i, selectedLevelVariant[i]].Width / 2f, levelTextures[i, selectedLevelVariant[i]].Height / 2f),
                    scale, SpriteEffects.None, 0);

                texturePosition.X += (ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 270 : 220);

            }

            spriteBatch.End();


        }
    }
}
