/*
 * Shows one large message, starting as "3", that is refreshed every frame from the HUD update
 * info. Update copies the message and its size, scaled up three times, into the text element and
 * re-centers it on its measured size before the base group updates.
 */
#region Using Directives
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion

namespace AvaGlide.HUD
{
    class HUDPreGame : HUDBaseGroup
    {
        const float SCALE_FACTOR = 3.0f;

        HUDGiantTextBig zoomMessage;
        

        public HUDPreGame()
        {
            zoomMessage = new HUDGiantTextBig("3");
            zoomMessage.HAlign = HAlignment.Left;
            zoomMessage.VAlign = VAlignment.Top;
            zoomMessage.StaticPosition = false;
            AddElement(zoomMessage);

            HAlign = HAlignment.Centered;
            VAlign = VAlignment.Centered;
            Visible = true;
            SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width,
                HUDManager.Instance.Graphics.Viewport.Height,
                HUDManager.Instance.Graphics.Viewport.Width,
                HUDManager.Instance.Graphics.Viewport.Height));
        }

        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            zoomMessage.Text = updateInfo.spawnMessage;
            zoomMessage.Scale = updateInfo.spawnMessageSize * SCALE_FACTOR;

            // Half the measured unscaled size becomes the origin, so scaling grows the text around
            // its center; a 40x20 measurement gives origin (20, 10).
            Vector2 textsize = zoomMessage.Font.MeasureString(zoomMessage.Text);
            zoomMessage.Origin = new Vector2(textsize.X / 2, textsize.Y / 2);

            // Shifts the element's area up and left by that origin, keeping its width and height,
            // to match the centered origin.
            zoomMessage.SetArea(new Rectangle(
                (int)-zoomMessage.Origin.X, (int)-zoomMessage.Origin.Y,
                zoomMessage.Rect.Width, zoomMessage.Rect.Height));

            base.Update(gameTime, updateInfo);
        }

        public void ClearText()
        {
            // Empties the message until the next Update copies spawnMessage back in.
            zoomMessage.Text = "";
        }
    }
}
