/*
 * Lays out a titled panel: a title text and optional icon on top, a background beneath them, and a
 * vertical stack of HUDPanelLine rows inside the background. SetWidth and SetPosition store the
 * requested width and anchor, then call CalculateArea. CalculateArea derives the height from the
 * title and the line count, places each child relative to the panel, and finally sets the panel's
 * own rectangle. Subclasses add rows to lines and adjust topSpace before calling these setters, so
 * the layout includes them.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvaGlide.HUD
{
    /// <summary>
    /// A faux-physical "panel" of information consisting of a title and a bunch of information lines underneath it.
    /// </summary>
    internal class HUDPanel : HUDBaseGroup
    {
        // General dimensions
        private Vector2 position = new Vector2(0, 0);
        /// <summary>
        /// CalculateArea recomputes size.Y from scratch each time; only size.X is kept from
        /// SetWidth.
        /// </summary>
        private Vector2 size = new Vector2(200, 0);

        // Internal spaces
        private int topBuffer = 2;
        private int bottomBuffer = 6;
        private int hBuffer = 10;
        protected int topSpace = 0;
        private int lineHeight = 35;
        private int lineSpacing = 0;

        protected bool flipTitleAlignment = false;

        protected List<HUDPanelLine> lines = new List<HUDPanelLine>();

        private HUDPanelBackground background;

        protected HUDTitleText title;
        protected HUDIcon titleIcon;

        protected bool collapsed;
        protected bool collapseDown;

        public HUDPanel()
        {
            Initialize();
        }

        private void Initialize()
        {
            background = new HUDPanelBackground();
            AddElement(background);

            title = new HUDTitleText("Title");
            AddElement(title);

            titleIcon = new HUDIcon();
            AddElement(titleIcon);
        }

        public static void LoadContent(ContentManager content)
        {
        }

        /// <summary>
        /// Only the background and lines are hidden; the title and icon stay visible.
        /// </summary>
        public void ToggleCollapse()
        {
            collapsed = !collapsed;
            background.Visible = !collapsed;

            foreach (HUDPanelLine line in lines)
            {
                line.Visible = !collapsed;
            }

            if (collapseDown == true)
            {
                if (collapsed == true)
                {
                    // Moves the top to 30 units above the old bottom; for example, Y 100 with
                    // height 133 becomes 203, and expanding subtracts the same amount to return to
                    // 100.
                    SetArea(new Rectangle(Rect.X, Rect.Y + Rect.Height - 30, Rect.Width, Rect.Height));
                }
                else
                {
                    SetArea(new Rectangle(Rect.X, Rect.Y - Rect.Height + 30, Rect.Width, Rect.Height));
                }
            }
        }

        /// <summary>
        /// Set the size of the entire panel. Used before lines are ever set. Min 50, max 700 (that's in "virtual" size)
        /// </summary>
        public void SetWidth(int width)
        {
            // Width set from 50 to 700
            size.X = width;

            // Example: 800 is stored as 700 and 30 as 50.
            if (size.X < 50)
            {
                size.X = 50;
            }

            if (size.X > 700)
            {
                size.X = 700;
            }

            // Redo the static global position
            StaticGlobalPosition = CalculateGlobalPosition();

            CalculateArea();
        }

        /// <summary>
        /// Set the location of this panel in virtual screen coordinates.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            position.X = x;
            position.Y = y;

            // Redo the static global position
            StaticGlobalPosition = CalculateGlobalPosition();

            CalculateArea();
        }

        private void CalculateArea()
        {
            // Determine our global area in keeping with virtual coordinates
            size.Y = 0;

            int titleHeight = 0;

            // Title
            if(title != null && title.Text.Length > 0)
            {
                titleHeight = title.GetGlobalRectangle().Height;
                size.Y += titleHeight;

                // The flipped layout puts the title flush with the right edge and the icon at the
                // left; otherwise the icon sits at the right edge, vertically centered on the
                // title.
                if(flipTitleAlignment == true)
                {
                    title.HAlign = HAlignment.Right;
                    title.SetArea(new Rectangle((int)size.X, 0, 0, 0));

                    if(titleIcon != null && titleIcon.Texture != null)
                    {
                        titleIcon.VAlign = VAlignment.Centered;
                        titleIcon.SetArea(new Rectangle(0, titleHeight / 2, titleIcon.SourceRect.Width, titleIcon.SourceRect.Height));
                    }
                }
                else
                {
                    if(titleIcon != null && titleIcon.Texture != null)
                    {
                        titleIcon.HAlign = HAlignment.Right;
                        titleIcon.VAlign = VAlignment.Centered;
                        titleIcon.SetArea(new Rectangle((int)size.X, titleHeight / 2, titleIcon.SourceRect.Width, titleIcon.SourceRect.Height));
                    }
                }
            }

            // Example for one line with topSpace 60: 6 + 2 + 60 + 35 + 0 = 103 units below the
            // title.
            int linesHeight = bottomBuffer + topBuffer + topSpace + lines.Count * lineHeight + (lines.Count - 1) * lineSpacing;
            size.Y += linesHeight;

            // Re/Set the background size
            background.SetArea(new Rectangle(0, titleHeight, (int)size.X, linesHeight));

            // Re/Set the area of the various text lines
            for (int i = 0; i < lines.Count; i++)
            {
                // Rows start at x 10, are 20 narrower than the panel, and are stacked 35 apart
                // below the title, topBuffer and topSpace.
                lines[i].SetArea(new Rectangle(hBuffer, titleHeight + i * lineHeight + i * lineSpacing + topBuffer + topSpace, (int)size.X - hBuffer * 2, lineHeight));
            }

            SetArea(new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y));

            for (int i = 0; i < lines.Count; ++i)
            {
                // The panel's SetArea has just moved it, so each line's cached position is
                // refreshed to include the new panel offset.
                lines[i].StaticGlobalPosition = lines[i].CalculateGlobalPosition();
            }
        }
    }
}
