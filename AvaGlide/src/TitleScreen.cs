/*
 * Shows the title image and a Press Start prompt until Start is pressed, then plays a two-logo
 * fly-off animation, asks the pressing player for a storage device and opens the main menu.
 * HandleInput latches the first Start press, remembers who pressed it and starts animationTimer.
 * Draw advances that timer each frame and moves, fades and scales both copies of the image from
 * it. Update watches the timer and, once the 1.5 s animation has passed, drives the storage-device
 * prompt. It opens the main menu when a valid device exists or the prompt was rejected, then exits
 * the screen.
 */
#region Using Directives
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using Fentato.Engine;
#endregion

namespace AvaGlide
{
    /// <summary>
    /// Encapsulates the first menu screen that pops up... waiting for the Start button to be pressed
    /// </summary>
    class TitleScreen : MenuScreen
    {
        /// <summary>
        /// Speed factor for the main logo's motion: its offset is direction times this times
        /// elapsed animation time.
        /// </summary>
        const float GAME_LOGO_ANIMATION_SPEED = 240f;
        /// <summary>
        /// Seconds the main logo takes to fade out; Update waits for animationTimer to pass this
        /// before handling storage.
        /// </summary>
        const float GAME_LOGO_ANIMATION_DURATION = 1.5f;
        const float GAME_LOGO_GLIDE_UP_RATE = 0.5f;

        bool startPressed;
        /// <summary>
        /// Negative until Start is pressed; Draw then advances it from zero.
        /// </summary>
        float animationTimer = -1;
        bool continueToMainMenu;
        ContentManager content;
        Texture2D image;
        PlayerIndex playerThatPressedStart;

        /// <summary>
        /// Starts pointing left and down; Draw lowers Y by 0.5 per second, so the main logo curves
        /// upward after about one second.
        /// </summary>
        Vector2 animDirection = new Vector2(-1f, 0.5f);

        bool promptedForDevice = false;
        /// <summary>
        /// Game time in seconds when the storage prompt was opened, or -1 when none is pending.
        /// </summary>
        double promptedForDeviceTime = -1.0;

        public TitleScreen()
            : base("")
        {
            TransitionOffTime = TimeSpan.FromSeconds(0.1f);

            // Navigation and cancel are off, so Start is the only way forward.
            canNavigate = false;
            canCancel = false;
            animationTimer = -1;
            animDirection = new Vector2(-1f, 0.5f);
            secondAnimDirection = new Vector2(0.85f, 2.05f);

            MenuEntry pressStart = new MenuEntry(
                "", "Press Start to Continue...", true, true, false);
            // The prompt entry is display only and cannot be selected.
            pressStart.CanSelect = false;
            MenuEntries.Add(pressStart);

            canCancel = false;
            FindFirstAvailableEntry();
        }

        public override void LoadContent()
        {
            // The content manager is created once and reused if content is loaded again.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);

            image = content.Load<Texture2D>("Textures/Frontend/TitleImage");

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            image.Dispose();
            image = null;
            content.Unload();
        }

        /// <summary>
        /// Cancel is ignored, so the player cannot back out of the title screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            return;
        }

        public override void HandleInput(InputManager input)
        {
            if (IsExiting)
                return;

            PlayerIndex pIndex;

            bool isStartPressed = input.IsStartPress(null, out pIndex);
            // Only a press while startPressed is false records the player, plays the select cue
            // and initialises storage.
            if (isStartPressed && !startPressed) // start wasn't pressed yet
            {
                playerThatPressedStart = pIndex;
                Fentato.Engine.SoundManager.Instance.PlayCue("MenuSelect");
                StorageManager.Instance.Initialise("AvaGlide2 Storage");
            }
            
            if (startPressed || isStartPressed)
            {
                // The timer starts only from its negative state, so repeated presses do not
                // restart the animation.
                if (animationTimer < 0)
                {
                    animationTimer = 0;
                }

                startPressed = true;
            }
        }

        /// <summary>
        /// Second logo timing: it appears 0.25 s after Start, moves with a 350 speed factor, grows
        /// by 0.46 per second and climbs faster than the main logo.
        /// </summary>
        static float SECOND_GAME_LOGO_START_DELAY = 0.25f;
        static float SECOND_GAME_LOGO_ANIMATION_SPEED = 350f;
        static float SECOND_GAME_LOGO_SCALE_SPEED = 0.46f;
        static float SECOND_GAME_LOGO_GLIDE_UP_RATE = 1f;

        Vector2 secondAnimDirection = new Vector2(0.85f, 2.05f);

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Relies on Draw, which is the only place animationTimer is incremented.
            if (animationTimer > GAME_LOGO_ANIMATION_DURATION && !IsExiting)
            {
                // Proceeds when a device is available, or when the prompt was shown and rejected.
                if ((promptedForDevice && StorageManager.Instance.DeviceRejected) || StorageManager.Instance.HasValidStorageDevice)
                {
                    continueToMainMenu = true;
                }
                else if (!promptedForDevice)
                {
                    StorageManager.Instance.PromptForDevice(playerThatPressedStart);
                    promptedForDevice = true;
                    // Recorded so the check below can wait one second after the prompt before
                    // treating a hidden Guide as closed.
                    promptedForDeviceTime = gameTime.TotalGameTime.TotalSeconds;
                }
                else if (promptedForDevice 
                    && !Guide.IsVisible && promptedForDeviceTime > 0)
                {                    
                    if (gameTime.TotalGameTime.TotalSeconds - promptedForDeviceTime > 1.0)
                    {
                        // cant tell when the storage prompt screen closes/if the player
                        // denied the use of the device
                        // so wait 1 second, if the guide isnt visible by then, assume
                        // it has been closed and we no longer have a device and reset
                        // the input state back to waiting for the user to press start
                        startPressed = false;
                        promptedForDevice = false;
                        promptedForDeviceTime = -1.0;
                    }
                }
            }

            // The IsExiting check prevents a second main menu from being added during the 0.1 s
            // transition off.
            if (continueToMainMenu && !IsExiting)
            {
                // The player who pressed Start is passed to the gamer manager and owns the new
                // main menu.
                GamerManager.CreateInstance(playerThatPressedStart);
                ScreenManager.AddScreen(new MainMenuScreen(), playerThatPressedStart);
                ExitScreen();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // The base draw runs first, so the logos are drawn over the menu entry.
            base.Draw(gameTime);

            SpriteBatch batch = ScreenManager.SpriteBatch;
            Vector2 gameLogoPosition = Vector2.Zero;
            Vector2 secondGamelLogoPosition = Vector2.Zero;

            Vector2 titleOrigin = Vector2.Zero;

            // Both colors follow the screen transition, scaled by TransitionAlpha over 255.
            Color gameLogoColor = Color.White * (TransitionAlpha / 255f);
            Color secondGameLogoColor = Color.White * (TransitionAlpha / 255f);

            // second game logo zooms in over time
            float scale = (ScreenManager.GraphicsDevice.Viewport.Height > 600) ? 0.25f : 0.15f;

            // The main logo rests at screen center, lowered by a twentieth of the height; the
            // second logo starts a tenth of the height from the top.
            gameLogoPosition.X = ScreenManager.GraphicsDevice.Viewport.Width / 2f;
            gameLogoPosition.Y = ScreenManager.GraphicsDevice.Viewport.Height / 2f;  // center
            gameLogoPosition.Y += ScreenManager.GraphicsDevice.Viewport.Height / 20f; //move bit lower
            secondGamelLogoPosition.X = ScreenManager.GraphicsDevice.Viewport.Width / 2f;
            secondGamelLogoPosition.Y = ScreenManager.GraphicsDevice.Viewport.Height / 10f;
            titleOrigin.X = image.Width / 2;
            titleOrigin.Y = image.Height / 2;

            if (animationTimer >= 0)
            {
                // Main logo alpha drops linearly to zero over 1.5 s; for example, 0.75 s gives
                // 0.5.
                float f = 1f - (animationTimer / GAME_LOGO_ANIMATION_DURATION);
                f = MathHelper.Clamp(f, 0, 1);
                gameLogoColor *= f;

                // The direction changes here in Draw, so the curve depends on how often Draw runs.
                animDirection.Y -= (float)gameTime.ElapsedGameTime.TotalSeconds * GAME_LOGO_GLIDE_UP_RATE;

                animationTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // The offset grows with elapsed time; near 1 s the direction is about (-1, 0),
                // putting the logo about 240 px left of its rest point.
                gameLogoPosition += animDirection * GAME_LOGO_ANIMATION_SPEED * animationTimer;
            }

            if (animationTimer > SECOND_GAME_LOGO_START_DELAY)
            {
                float f = 1f;
                float secondLogoUsedT = animationTimer - SECOND_GAME_LOGO_START_DELAY;
                // With these constants the fade-out lasts 1.5 - (0.25 + 0.75) = 0.5 s, ending when
                // animationTimer reaches 1.5, as the main logo's does.
                float secondAnimDuration = GAME_LOGO_ANIMATION_DURATION - (SECOND_GAME_LOGO_START_DELAY + 0.75f);
                float f2 = (secondLogoUsedT - 0.75f);

                // Second logo alpha fades in over its first 0.25 s, holds at 1 until 0.75 s, then
                // fades out. For example, animationTimer 1.25 gives used time 1.0, f2 0.25 and
                // alpha 1 - 0.25/0.5 = 0.5.
                if(secondLogoUsedT > 0.75f)
                {
                    f = 1f - (f2 / secondAnimDuration);
                }
                else if (secondLogoUsedT >= 0.25f)
                {
                    f = 1f;
                }
                else
                {
                    f = (secondLogoUsedT / 0.25f);
                }

                f = MathHelper.Clamp(f, 0, 1);
                secondGameLogoColor *= f;

                secondAnimDirection.Y -= (float)gameTime.ElapsedGameTime.TotalSeconds * SECOND_GAME_LOGO_GLIDE_UP_RATE;

                secondGamelLogoPosition += secondAnimDirection * SECOND_GAME_LOGO_ANIMATION_SPEED * secondLogoUsedT;
                // Scale grows from the base 0.25, or 0.15 on viewports 600 px high or less; at 1.0
                // s of used time it is 0.25 + 0.46 = 0.71.
                scale += (secondLogoUsedT) * SECOND_GAME_LOGO_SCALE_SPEED;
            }

            batch.Begin();
            // The mirrored second logo is drawn first, so the main logo lies over it.
            if (animationTimer > SECOND_GAME_LOGO_START_DELAY)
                batch.Draw(image, secondGamelLogoPosition, null, secondGameLogoColor, 0,
                    titleOrigin, scale, SpriteEffects.FlipHorizontally, 0);
            // Main logo scale is 0.9 on viewports taller than 600 px and 0.7 otherwise.
            batch.Draw(image, gameLogoPosition, null, gameLogoColor, 0,
                titleOrigin, ScreenManager.GraphicsDevice.Viewport.Height>600?0.9f : 0.7f, SpriteEffects.None, 0);
            batch.End();
        }
    }
}
