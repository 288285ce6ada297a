/*
 * Displays a full-screen trial upsell image with button prompts. While the game is in trial mode,
 * a player can open the marketplace to buy, continue past it when AllowContinue is set, or quit
 * the game. The static Instance points at the screen from construction until UnloadContent clears
 * it. LoadContent lays out a 1280x720 design and shifts it for small viewports. Update closes the
 * screen on its own once trial mode ends, such as after a purchase.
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



namespace AvaGlide
{
    class UpsellScreen : GameScreen
    {

        public static readonly float TIME_TO_SHOW = 450f;
        /// <summary>
        /// Set by the constructor and reset to null in UnloadContent.
        /// </summary>
        static UpsellScreen instance = null;

        Texture2D upsellImage;
        Texture2D continueImage;
        Texture2D continueMessageImage;
        Texture2D unlockImage;
        Texture2D exitImage;

        Rectangle upsellRect;
        Rectangle continueButtonRect;
        Rectangle continueMessageRect;
        Rectangle unlockButtonRect;
        Rectangle exitButtonRect;
        
        ContentManager content;
        

        /// <summary>
        /// Controls both the continue prompt in Draw and whether A closes the screen; false on
        /// construction.
        /// </summary>
        bool allowContinue;
        public bool AllowContinue
        {
            get { return allowContinue; }
            set { allowContinue = value; }
        }
        
        public static UpsellScreen Instance
        {
            get { return instance; }
        }
        public UpsellScreen()
        {
            allowContinue = false;
            instance = this;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            // Creates its own content manager only once, so unloading it frees only this screen's
            // assets.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);

            // Button icons come from the screen manager and are not disposed here, unlike the two
            // images loaded below.
            continueImage = ScreenManager.buttonIcons[2];
            unlockImage = ScreenManager.buttonIcons[4];
            exitImage = ScreenManager.buttonIcons[3];

            upsellImage = content.Load<Texture2D>("Textures/Frontend/Upsell2");
            continueMessageImage = content.Load<Texture2D>("Textures/Frontend/UpsellContinueMessage");
            
            upsellRect = new Rectangle(0, 0, 1280, 720);
            continueButtonRect = new Rectangle(308, 576, 48, 48);
            continueMessageRect = new Rectangle(356, 576, continueMessageImage.Width, continueMessageImage.Height);
            unlockButtonRect = new Rectangle(490, 576, 48, 48);
            exitButtonRect = new Rectangle(680, 576, 48, 48);

            // The layout targets 1280x720. On narrow viewports everything moves by half the
            // difference from 800x600: (1280-800)/2 = 240 and (720-600)/2 = 60, which keeps the
            // design centred.
            if (ScreenManager.GraphicsDevice.Viewport.Width <= 800)
            {
                upsellRect.X -= 240;
                upsellRect.Y -= 60;

                continueButtonRect.X -= 240;
                continueButtonRect.Y -= 60;

                continueMessageRect.X -= 240;
                continueMessageRect.Y -= 60;

                unlockButtonRect.X -= 240;
                unlockButtonRect.Y -= 60;

                exitButtonRect.X -= 240;
                exitButtonRect.Y -= 60;
            }

        }

        /// <summary>
        /// Disposes the two images this screen loaded, unloads its content manager and clears
        /// Instance.
        /// </summary>
        public override void UnloadContent()
        {
            upsellImage.Dispose();
            continueMessageImage.Dispose();
            
            content.Unload();
            content = null;
            instance = null;
            continueMessageImage = null;
            continueImage = null;
            unlockImage = null;
            exitImage = null;
            OptimizationSystem.Clear();
            System.GC.Collect();
        }

        public override void Update(GameTime gameTime,
                                     bool otherScreenHasFocus,
                                     bool coveredByOtherScreen)
        {
            if (IsExiting)
            {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                return;
            }
            // Leaving trial mode, for example after a purchase, closes the screen automatically.
            if (!Guide.IsTrialMode)
            {
                ExitScreen();
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                return;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void HandleInput(InputManager input)
        {
            if (IsExiting)
                return;


            PlayerIndex playerIndex;
            // Input is ignored once the game is unlocked; Update handles the exit.
            if (!Guide.IsTrialMode)
            {
                return;
            }
            
            else if (input.IsExtendedAction(null, out playerIndex))
            {
                // Any player may press the extended action; the pressing controller is matched to
                // a signed-in gamer, who becomes the buyer.
                SignedInGamer signedInGamer = null;

                for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                {
                    if (Gamer.SignedInGamers[i].PlayerIndex == playerIndex)
                    {
                        signedInGamer = Gamer.SignedInGamers[i];
                        break;
                    }
                }

                // No one is signed in on that controller, so this opens the online-only sign-in
                // with four panes; the next press tries again.
                if (signedInGamer == null)
                {
                    Guide.ShowSignIn(4, true);
                    return;
                }

                if (signedInGamer.IsSignedInToLive &&
                    signedInGamer.Privileges.AllowPurchaseContent)
                {

                    // Marketplace errors are swallowed, so the screen stays up and the player can
                    // retry.
                    try
                    {
                        Guide.ShowMarketplace(signedInGamer.PlayerIndex);
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    // Profiles not signed in to LIVE, or without purchase rights, get a message
                    // instead of the marketplace.
                    MessageBoxScreen messageBox = new MessageBoxScreen("The profile you are signed in with cannot purchase LIVE content", false);
                    ScreenManager.AddScreen(messageBox, signedInGamer.PlayerIndex);

                    return;
                }

            }
            else if (allowContinue && InputManager.Instance.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                // Continue reacts only to A from the controlling player, and only while continuing
                // is allowed.
                ExitScreen();
                return;
            }

            else if (input.IsMenuCancel(null, out playerIndex))
            {
                // Cancel from any player quits the whole game.
                ScreenManager.Game.Exit();
            }
        }




        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            // Every element fades with the transition alpha; the continue prompt and its message
            // appear only when continuing is allowed.
            spriteBatch.Draw(upsellImage, upsellRect, Color.White * (TransitionAlpha / 255f));
            if (allowContinue)
            {
                spriteBatch.Draw(continueImage, continueButtonRect, Color.White * (TransitionAlpha / 255f));
                spriteBatch.Draw(continueMessageImage, continueMessageRect, Color.White * (TransitionAlpha / 255f));
            }
            spriteBatch.Draw(unlockImage, unlockButtonRect, Color.White * (TransitionAlpha / 255f));
            spriteBatch.Draw(exitImage, exitButtonRect, Color.White * (TransitionAlpha / 255f));
            
            spriteBatch.End();
        }


    }
}
