/*
 * HUD element that draws one textured region, taken from a whole texture, a given rectangle or a
 * sprite-sheet entry, with rotation, origin, alpha and optional scale, and then passes on to the
 * base element's drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpriteSheetRuntime;
using Fentato.Engine;

namespace AvaGlide.HUD
{
    class HUDBaseGraphic : HUDBase
    {
        Texture2D texture;
        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        Rectangle sourceRect;
        public Rectangle SourceRect
        {
            get { return sourceRect; }
            set { sourceRect = value; }
        }

        float rotation;
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        float scale = 1.0f;
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public HUDBaseGraphic()
        {
            Initialize();
        }

        public HUDBaseGraphic(Rectangle sourceRect)
        {
            this.sourceRect = sourceRect;
            Initialize();
        }

        public HUDBaseGraphic(Texture2D tex)
        {
            Texture = tex;
            // A bare texture uses its full size as the source rectangle.
            sourceRect = new Rectangle(0, 0, tex.Width, tex.Height);
            Initialize();
        }

        public HUDBaseGraphic(Texture2D tex, Rectangle sourceRect)
        {
            Texture = tex;
            this.sourceRect = sourceRect;
            Initialize();
        }

        public HUDBaseGraphic(SpriteSheet spriteSheet, int spriteIndex)
        {
            Texture = spriteSheet.Texture;
            // The sprite sheet supplies both the texture and the rectangle of the given sprite
            // index.
            sourceRect = spriteSheet.SourceRectangle(spriteIndex);
            Initialize();
        }

        protected void Initialize()
        {
        }

        public override void Draw(GameTime gameTime)
        {
            if (Visible)
            {
                // With no texture, nothing of this element is drawn, but base.Draw still runs.
                if (Texture != null)
                {
                    // At scale 1 the sprite is stretched into the element's global rectangle; any
                    // other scale uses the position overload, so the drawn size is the source size
                    // times scale and the area's width and height are ignored.
                    if (scale == 1)
                    {
                        hudManager.SpriteBatch.Draw(Texture, GetGlobalRectangle(), sourceRect, 
                            Color.White * Alpha, Rotation, Origin, SpriteEffects.None, HUDBase.drawDepths[(int)renderDepth]);
                    }
                    else
                    {
                        hudManager.SpriteBatch.Draw(Texture, GetGlobalPosition(), sourceRect,
                            Color.White * Alpha, Rotation, Origin, scale, SpriteEffects.None, HUDBase.drawDepths[(int)renderDepth]);
                    }                        
                }

                // Runs only while visible, after this element has drawn.
                base.Draw(gameTime);
            }
        }
    }
}
