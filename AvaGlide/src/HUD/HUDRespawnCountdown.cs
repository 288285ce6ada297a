/*
 * Shows the respawn screen for one viewport: either a large zoomed countdown text, or a prompt row
 * with a navigate icon and label beside an A button and a Respawn label. The constructor lays the
 * row out around a quarter of the screen width near the bottom, and sizes the group to the full
 * screen or a quarter of it. SetPromptPositions redoes that layout and can recentre the A prompt
 * alone. StartCountdown, ShowPrompt and EndCountdown switch between the two displays, while Update
 * copies the countdown text and size from the HUD update info. The static LoadContent must run
 * before any instance is built, since the constructor reads the button textures' widths.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fentato.Engine;

namespace AvaGlide.HUD
{
    class HUDRespawnCountdown : HUDBaseGroup
    {
        private const float SCALE_FACTOR = 3.0f;
        private static int TEXT_Y_OFFSET = 64;
        private static int MESSAGE_SPACER = 8;

        private HUDGiantTextBig zoomMessage;
        private HUDTitleText respawnMessage;
        private HUDTitleText navigateMessage;
        private HUDBaseGraphic buttonA;
        private HUDBaseGraphic buttonNavigate;

        static Texture2D buttonAImage;
        static Texture2D buttonNavigateImage;

        public static void LoadContent(ContentManager content)
        {
            buttonAImage = content.Load<Texture2D>("Textures/Buttons/48/button_a");
            buttonNavigateImage = content.Load<Texture2D>("Textures/Buttons/48/dpad_leftright");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="viewLocation">Which quadrant of the screen to place this element</param>
        public HUDRespawnCountdown( ViewportLocation viewLocation )
        {
            this.viewLocation = viewLocation;

            zoomMessage = new HUDGiantTextBig("1");
            zoomMessage.HAlign = HUDBase.HAlignment.Centered;
            zoomMessage.VAlign = HUDBase.VAlignment.Centered;
            zoomMessage.StaticPosition = false;
            AddElement(zoomMessage);

            respawnMessage = new HUDTitleText("Respawn");
            respawnMessage.HAlign = HUDBase.HAlignment.Left;
            respawnMessage.VAlign = HUDBase.VAlignment.Centered;
            respawnMessage.Font = HUDBaseText.bodyLargeFont;
            AddElement(respawnMessage);

            navigateMessage = new HUDTitleText("Navigate");
            navigateMessage.HAlign = HUDBase.HAlignment.Left;
            navigateMessage.VAlign = HUDBase.VAlignment.Centered;
            navigateMessage.Font = HUDBaseText.bodyLargeFont;
            AddElement(navigateMessage);

            buttonA = new HUDBaseGraphic(buttonAImage);
            buttonA.RenderDepth = HUDBase.DrawDepth.Icon;
            buttonA.HAlign = HUDBase.HAlignment.Left;
            buttonA.VAlign = HUDBase.VAlignment.Centered;
            AddElement(buttonA);

            buttonNavigate = new HUDBaseGraphic(buttonNavigateImage);
            buttonNavigate.RenderDepth = HUDBase.DrawDepth.Icon;
            buttonNavigate.HAlign = HUDBase.HAlignment.Left;
            buttonNavigate.VAlign = HUDBase.VAlignment.Centered;
            AddElement(buttonNavigate);

            // The group starts hidden; one of the show methods makes it visible.
            Visible = false;
            int screenWidth = HUDManager.Instance.Graphics.Viewport.Width;
            int screenHeight = HUDManager.Instance.Graphics.Viewport.Height;
            // Viewports 800 wide or narrower are laid out as if 800 by 600.
            if (HUDManager.Instance.Graphics.Viewport.Width <= 800)
            {
                screenWidth = 800;
                screenHeight = 600;
            }

            // This applies the row with its 4-pixel nudges, but the SetArea calls below replace
            // those areas with un-nudged ones. The nudges only come back when ShowPrompt runs.
            SetPromptPositions(true);
            Vector2 respawnMsgSize = respawnMessage.Font.MeasureString("Respawn");
            Vector2 navigateMsgSize = navigateMessage.Font.MeasureString("Navigate");
            // Row width is both icons, both labels and four spacers. With 48-pixel icons, labels
            // 100 and 90 wide and an 800-wide screen, that is 318, so the row starts at 200 - 159
            // = 41. The Navigate label then sits at 97, the A button at 213 and the Respawn label
            // at 269, all 64 pixels above the bottom edge.
            float messageWidths = buttonNavigateImage.Width + MESSAGE_SPACER + navigateMsgSize.X + MESSAGE_SPACER + MESSAGE_SPACER + buttonAImage.Width + MESSAGE_SPACER + respawnMsgSize.X;
            Rectangle navigateButtonRect = new Rectangle(screenWidth / 4 - (int)(messageWidths / 2.0f), screenHeight - TEXT_Y_OFFSET, 48, 48);
            Rectangle navigateMsgRect = navigateButtonRect;
            navigateMsgRect.X += buttonNavigateImage.Width + MESSAGE_SPACER;
            Rectangle aButtonRect = navigateMsgRect;
            aButtonRect.X += (int)navigateMsgSize.X + MESSAGE_SPACER + MESSAGE_SPACER;
            Rectangle respawnMsgRect = aButtonRect;
            respawnMsgRect.X += buttonAImage.Width + MESSAGE_SPACER;

            buttonA.Origin = new Vector2(buttonAImage.Width * 0.5f, buttonAImage.Height * 0.5f);
            buttonNavigate.Origin = new Vector2(buttonNavigateImage.Width * 0.5f, buttonNavigateImage.Height * 0.5f);
            buttonNavigate.SetArea(navigateButtonRect);
            navigateMessage.SetArea(navigateMsgRect);
            buttonA.SetArea(aButtonRect);
            respawnMessage.SetArea(respawnMsgRect);

            // By default the group covers the whole screen and the zoom area starts at its centre.
            // TopLeft shrinks the group to the top-left quarter, and BottomLeft uses a
            // quarter-sized area starting halfway across at the top. Both split cases start the
            // zoom text at a quarter of the width and half the height.
            Rectangle rect = new Rectangle(0, 0, screenWidth, screenHeight);
            Rectangle zoomRect = new Rectangle(screenWidth / 2, screenHeight / 2, screenWidth, screenHeight);
            if (viewLocation == ViewportLocation.TopLeft)
            {
                rect = new Rectangle(0, 0, screenWidth / 2, screenHeight / 2);
                zoomRect = new Rectangle(screenWidth / 4, screenHeight / 2, screenWidth, screenHeight);    // parent rect ignored by zoomMessage - As zoom text is half size of screen, then start text at centre of parent rect (which is half screen size) == quarter width/half height of full screen size
            }
            else if (viewLocation == ViewportLocation.BottomLeft)
            {
                rect = new Rectangle(screenWidth / 2, 0, screenWidth / 2, screenHeight / 2);
                zoomRect = new Rectangle(screenWidth / 4, screenHeight / 2, screenWidth, screenHeight);
            }

            VAlign = VAlignment.Top;
            HAlign = HAlignment.Left;
            zoomMessage.SetArea(zoomRect);
            VAlign = VAlignment.Top;
            HAlign = HAlignment.Left;
            SetArea(rect);
        }

        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            // The zoom scale follows spawnMessageSize every frame, so 0.5 gives 1.5. The text is
            // replaced only when a non-null message differs from the current one, so a null
            // message keeps the old text.
            zoomMessage.Scale = updateInfo.spawnMessageSize * SCALE_FACTOR;
            
            if( updateInfo.spawnMessage != null && zoomMessage.Text != updateInfo.spawnMessage)
            {
                zoomMessage.Text = updateInfo.spawnMessage;
            }            

            base.Update(gameTime, updateInfo);
        }

        public override void Draw(GameTime gameTime)
        {
            if( !this.Visible )
                return;

            // Skipped while hidden. Otherwise sin(10t) swings the icon scale between 0.9382 and
            // 1.0618, one cycle about every 0.63 seconds.
            float scaleMultipler = 1.0f + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10) * 0.0618f;
            buttonA.Scale = scaleMultipler;
            buttonNavigate.Scale = scaleMultipler;

            base.Draw(gameTime);
        }

        void SetPromptPositions(bool canNavigate)
        {
            int screenWidth = HUDManager.Instance.Graphics.Viewport.Width;
            int screenHeight = HUDManager.Instance.Graphics.Viewport.Height;
            if (HUDManager.Instance.Graphics.Viewport.Width <= 800)
            {
                screenWidth = 800;
                screenHeight = 600;
            }

            Vector2 respawnMsgSize = respawnMessage.Font.MeasureString("Respawn");
            Vector2 navigateMsgSize = navigateMessage.Font.MeasureString("Navigate");
            float messageWidths = buttonNavigateImage.Width + MESSAGE_SPACER + navigateMsgSize.X + MESSAGE_SPACER + MESSAGE_SPACER + buttonAImage.Width + MESSAGE_SPACER + respawnMsgSize.X;
            Rectangle navigateButtonRect = new Rectangle(screenWidth / 4 - (int)(messageWidths / 2.0f), screenHeight - TEXT_Y_OFFSET, 48, 48);
            Rectangle navigateMsgRect = navigateButtonRect;
            navigateMsgRect.X += buttonNavigateImage.Width + MESSAGE_SPACER;
            Rectangle aButtonRect = navigateMsgRect;
            aButtonRect.X += (int)navigateMsgSize.X + MESSAGE_SPACER + MESSAGE_SPACER;
            Rectangle respawnMsgRect = aButtonRect;
            respawnMsgRect.X += buttonAImage.Width + MESSAGE_SPACER;

            // After repeating the constructor's layout, icons move right 4 and up 4 and labels
            // move up 4.
            navigateMsgRect.Y -= 4;
            respawnMsgRect.Y -= 4;
            navigateButtonRect.X += 4;
            navigateButtonRect.Y -= 4;
            buttonNavigate.SetArea(navigateButtonRect);
            navigateMessage.SetArea(navigateMsgRect);

            // Without navigation the A prompt is recentred on its own width. With a 48-pixel icon
            // and a 90-pixel label that width is 146, so on an 800-wide screen the A button lands
            // at 200 - 73 + 4 = 131 and the label at 183.
            if (!canNavigate)
            {
                messageWidths = buttonAImage.Width + MESSAGE_SPACER + respawnMsgSize.X;
                aButtonRect = new Rectangle(screenWidth / 4 - (int)(messageWidths / 2.0f), screenHeight - TEXT_Y_OFFSET, 48, 48);
                respawnMsgRect = aButtonRect;
                respawnMsgRect.X += buttonAImage.Width + MESSAGE_SPACER;
            }

            aButtonRect.X += 4;
            aButtonRect.Y -= 4;
            buttonA.SetArea(aButtonRect);
            respawnMessage.SetArea(respawnMsgRect);
        }

        void ShowPromptInternal(bool show)
        {
            buttonA.Visible = show;
            buttonNavigate.Visible = show;
            respawnMessage.Visible = show;
            navigateMessage.Visible = show;
        }

        public void ShowPrompt(bool canNavigate)
        {
            Visible = true;
            zoomMessage.Visible = false;
            // All four items are shown before the navigate pair is hidden, because
            // ShowPromptInternal sets every one of them visible.
            ShowPromptInternal(true);
            SetPromptPositions(canNavigate);
            if (!canNavigate)
            {
                navigateMessage.Visible = false;
                buttonNavigate.Visible = false;
            }
        }

        public void StartCountdown()
        {
            Visible = true;
            zoomMessage.Visible = true;
            // The countdown hides the prompt row and shows only the zoom text.
            ShowPromptInternal(false);
        }

        public void EndCountdown()
        {
            Visible = false;
            zoomMessage.Visible = false;
            // Ending hides the group but leaves the prompt items marked visible, so they reappear
            // once the group is shown again.
            ShowPromptInternal(true);
        }

        public void ClearText()
        {
            // Update refills this only when a different non-null message arrives.
            zoomMessage.Text = "";
        }
    }
}
