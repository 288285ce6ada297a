/*
 * Singleton that owns every HUD element, routes per-frame updates and draws to them, works out the
 * safe-zone bounds and runs a fade to or from black for each of two players. Elements go into a
 * full-screen list or a left or right split list by their ViewLocation. Update and Draw serve
 * single view, while the array overload of Update and DrawSplit serve split view, where
 * full-screen elements use player 0's info. Initialize must run before the safe zone is touched,
 * since the calculation reads the graphics device. LoadContent must run before a fade is drawn,
 * because the fade uses the blank texture.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Fentato.Engine;

using SpriteSheetRuntime;


namespace AvaGlide.HUD
{

    internal class HUDManager
    {
        #region Properties


        /// <summary>
        /// Pixel bounds filled by CalculateSafeZone; a value set here lasts until a margin setter
        /// or Initialize recalculates it.
        /// </summary>
        public SafeZoneLimits SafeZone
        {
            get { return safeZone; }
            set { safeZone = value; }
        }


        /// <summary>
        /// Horizontal margin as a fraction of viewport width, clamped to 0.01..0.1, so 0.2 is
        /// stored as 0.1. Each set recalculates the safe zone and so needs Initialize to have run
        /// first.
        /// </summary>
        public float SafeZoneW
        {
            get { return safeZoneW; }
            set
            {
                safeZoneW = value;
                if (safeZoneW < 0.01f)
                {
                    safeZoneW = 0.01f;
                }
                else if (safeZoneW > 0.1f)
                {
                    safeZoneW = 0.1f;
                }
                CalculateSafeZone();
            }
        }


        /// <summary>
        /// Vertical counterpart of SafeZoneW, with the same 0.01..0.1 clamp.
        /// </summary>
        public float SafeZoneH
        {
            get { return safeZoneH; }
            set
            {
                safeZoneH = value;
                if (safeZoneH < 0.01f)
                {
                    safeZoneH = 0.01f;
                }
                else if (safeZoneH > 0.1f)
                {
                    safeZoneH = 0.1f;
                }
                CalculateSafeZone();
            }
        }


        public static HUDManager Instance
        {
            get { return instance; }
        }


        public GraphicsDevice Graphics
        {
            get { return graphics; }
        }
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }


        /// <summary>
        /// player is 0 or 1. True once a fade out has reached full black; cleared when a fade in
        /// finishes or a new fade out starts.
        /// </summary>
        public bool IsFadedToBlack(int player)
        {
            return isFadedToBlack[player];
        }


        #endregion

      
        public struct SafeZoneLimits
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        private float safeZoneW = 0.088f;
        private float safeZoneH = 0.088f;

        /// <summary>
        /// Per-player fade state, index 0 for the single or left view and 1 for the right.
        /// fadeAmount counts seconds elapsed toward fadeDuration.
        /// </summary>
        private float[] fadeDuration = new float[2];
        private float[] fadeAmount = new float[2];
        private bool[] isFadingIn = new bool[2];
        private bool[] isFadingOut = new bool[2];
        private bool[] isFadedToBlack = new bool[2];

        private List<HUDBase> hudElements = new List<HUDBase>();
        /// <summary>
        /// Elements for the left (0) and right (1) halves; drawSplits records whether each half is
        /// drawn this frame.
        /// </summary>
        private List<HUDBase>[] hudSplitElements = new List<HUDBase>[2];
        private bool[] drawSplits = new bool[2];

        private static readonly HUDManager instance = new HUDManager();
        private HUDManager.SafeZoneLimits safeZone;
        private GraphicsDevice graphics;
        private SpriteBatch spriteBatch;
        private Texture2D blankTexture;


        private HUDManager()
        {
            hudSplitElements[0] = new List<HUDBase>();
            hudSplitElements[1] = new List<HUDBase>();
        }


        /// <summary>
        /// Called once, when the Game is created.
        /// </summary>
        public void Initialize(Game game)
        {
            // The SpriteBatch is taken from the game's services, so it must be registered there
            // before this call.
            spriteBatch = (SpriteBatch)game.Services.GetService(typeof(SpriteBatch));
            graphics = game.GraphicsDevice;

            CalculateSafeZone();
        }


        /// <summary>
        /// Called once, when the Game is created.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            for (int i = 0; i < 2; i++)
            {
                isFadingIn[i] = false;
                isFadingOut[i] = false;
                isFadedToBlack[i] = false;
            }

            blankTexture = content.Load<Texture2D>("Textures/FrontEnd/Blank");
        }


        /// <summary>
        /// Called before the content manager is unloaded.
        /// </summary>
        public void UnloadContent()
        {
            blankTexture.Dispose();
            blankTexture = null;

            hudElements.Clear();
            hudSplitElements[0].Clear();
            hudSplitElements[1].Clear();
        }


        public void StartFadeToBlack(float fadeDuration, int player)
        {
            isFadedToBlack[player] = false;
            isFadingOut[player] = true;
            isFadingIn[player] = false;
            this.fadeDuration[player] = fadeDuration;
            fadeAmount[player] = 0;
        }
        /// <summary>
        /// isFadedToBlack stays set here and is cleared only once this fade has fully lifted in
        /// DrawFade.
        /// </summary>
        public void StartFadeFromBlack(float fadeDuration, int player)
        {
            isFadingOut[player] = false;
            isFadingIn[player] = true;
            this.fadeDuration[player] = fadeDuration;
            fadeAmount[player] = 0;
        }
        /// <summary>
        /// Stops both players' fades from drawing but leaves isFadedToBlack as it was.
        /// </summary>
        public void CancelFades()
        {
            for (int i = 0; i < 2; i++)
            {
                isFadingIn[i] = false;
                isFadingOut[i] = false;
            }
        }


        public void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            foreach (HUDBase element in hudElements)
            {
                element.Update(gameTime, updateInfo);
            }
        }
        public void Draw(GameTime gameTime)
        {
            // Only player 0's fade applies in single view. It is drawn in its own batch before the
            // HUD batch, so the HUD appears over the black.
            if (isFadingIn[0] || isFadingOut[0])
            {
                DrawFade(gameTime, 0, new Rectangle(0, 0, graphics.Viewport.Width, graphics.Viewport.Height));
            }

            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
            foreach (HUDBase element in hudElements)
            {
                element.Draw(gameTime);
            }
            spriteBatch.End();
        }


        public void Update(GameTime gameTime, HUDUpdateInfo[] updateInfos)
        {
            for (int i = 0; i < 2; i++)
            {
                // Each player's drawHUD decides whether that half's elements are drawn in
                // DrawSplit.
                drawSplits[i] = updateInfos[i].drawHUD;
                foreach (HUDBase element in hudSplitElements[i])
                {
                    element.Update(gameTime, updateInfos[i]);
                }
            }

            // the below code isn't the cleanest, but makes it easy to use the standard
            // update functions in Draw()

            foreach (HUDBase element in hudElements)
            {
                // Full-screen elements take player 0's info in split view.
                element.Update(gameTime, updateInfos[0]);
            }
        }
        public void DrawSplit(GameTime gameTime)
        {
            // Each player fades only their own half; halves use integer division, so a 1280 px
            // width gives two 640 px halves.
            for (int i = 0; i < 2; i++)
            {
                if (isFadingIn[i] || isFadingOut[i])
                {
                    Rectangle viewportRect;
                    if (i == 0)
                    {
                        viewportRect = new Rectangle(
                            0,
                            0,
                            graphics.Viewport.Width / 2,
                            graphics.Viewport.Height);
                    }
                    else
                    {
                        viewportRect = new Rectangle(
                            graphics.Viewport.Width / 2,
                            0,
                            graphics.Viewport.Width / 2,
                            graphics.Viewport.Height);
                    }
                    DrawFade(gameTime, i, viewportRect);
                }
            }

            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
            for (int i = 0; i < 2; i++)
            {
                if (drawSplits[i])
                {
                    foreach (HUDBase element in hudSplitElements[i])
                    {
                        element.Draw(gameTime);
                    }
                }
            }

            // Full-screen elements are drawn when at least one half is shown.
            if (drawSplits[0] || drawSplits[1])
            {
                foreach (HUDBase element in hudElements)
                {
                    element.Draw(gameTime);
                }
            }
            spriteBatch.End();
        }


        /// <summary>
        /// Advances the fade by the frame's elapsed seconds and draws the overlay, with the ratio
        /// capped at 1. 0.75 s into a 1.5 s fade out draws black at 0.5; a fade in at the same
        /// point also draws 0.5, counting down from 1. A finished fade out stays flagged and keeps
        /// drawing full black. A fade in ends when the inverted ratio reaches 0, which clears all
        /// three flags.
        /// </summary>
        private void DrawFade(GameTime gameTime, int player, Rectangle viewportRect)
        {
            fadeAmount[player] += (float)gameTime.ElapsedGameTime.TotalSeconds;
            float amount = fadeAmount[player] / fadeDuration[player];
            if (amount >= 1)
            {
                fadeAmount[player] = fadeDuration[player];
                amount = 1;
                if (isFadingOut[player])
                {
                    isFadedToBlack[player] = true;
                }
            }
            if (isFadingIn[player])
            {
                amount = 1 - amount;
            }

            if (amount > 0)
            {
                // Begins its own batch, so it must be called outside any other Begin/End pair, as
                // Draw and DrawSplit do.
                spriteBatch.Begin();
                spriteBatch.Draw(blankTexture, viewportRect, Color.Black * amount);
                spriteBatch.End();
            }
            else
            {
                isFadingIn[player] = false;
                isFadingOut[player] = false;
                isFadedToBlack[player] = false;
            }
        }


        public void AddElement(HUDBase element)
        {
            // A ViewLocation matching none of these cases is not added anywhere.
            switch (element.ViewLocation)
            {
                case ViewportLocation.Single:
                    hudElements.Add(element);
                    break;
                case ViewportLocation.LeftHalf:
                    hudSplitElements[0].Add(element);
                    break;
                case ViewportLocation.RightHalf:
                    hudSplitElements[1].Add(element);
                    break;
            }
        }
        public void RemoveElement(HUDBase element)
        {
            // Removes from all three lists, so the caller need not know where the element was
            // added.
            hudElements.Remove(element);
            hudSplitElements[0].Remove(element);
            hudSplitElements[1].Remove(element);
        }


        private void CalculateSafeZone()
        {
            // With a width of 1280 and the default 0.088, Left is (int)112.64 = 112 and Right is
            // (int)1167.36 = 1167.
            safeZone.Left = (int)(graphics.Viewport.Width * safeZoneW);
            safeZone.Right = (int)(graphics.Viewport.Width - (graphics.Viewport.Width * safeZoneW));
            safeZone.Top = (int)(graphics.Viewport.Height * safeZoneH);
            safeZone.Bottom = (int)(graphics.Viewport.Height - (graphics.Viewport.Height * safeZoneH));
        }
    }

}
