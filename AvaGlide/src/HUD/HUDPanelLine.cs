/*
 * Lays out one row of a HUD panel: an optional icon, a title, a right-aligned major and minor
 * value, and a faint underline, all added as children of a group. The constructors build the parts
 * and then call SetArea. SetArea places each part at fixed offsets within the row and shortens the
 * title so it does not run into the values.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvaGlide.HUD
{
    class HUDPanelLine : HUDBaseGroup
    {
        #region Attributes

        protected HUDIcon icon;
        private HUDSmallText title;
        private HUDBodyText valueMajor;
        private HUDSmallText valueMinor;
        protected HUDIcon underline;

        #endregion

        #region Getters and Setters

        public HUDIcon Icon { get { return icon; } }
        public HUDSmallText Title { get { return title; } set { title = value; } }
        public HUDBodyText ValueMajor { get { return valueMajor; } set { valueMajor = value; } }
        public HUDSmallText ValueMinor { get { return valueMinor; } set { valueMinor = value; } }

        #endregion


        /// <summary>
        /// The parts stay null here, so a subclass must create the title, values and underline
        /// before SetArea runs, because SetArea uses them.
        /// </summary>
        public HUDPanelLine() : base()
        {//Since it gets called by various subclasses, we shouldn't call initialize here, but on the children.
        }
        public HUDPanelLine(Rectangle area, Texture2D icon, Rectangle iconSourceRect, string title, string majorValue, string minorValue)
            : base()
        {

            Initialize(area, icon, iconSourceRect, title, majorValue, minorValue);
        }
        public HUDPanelLine(Rectangle area, string iconName, string title, string majorValue, string minorValue)
            : base()
        {
            // A non-null icon name is looked up in the shared icon texture sheet for its source
            // rectangle. A null name builds the row without an icon.
            if (iconName != null)
                Initialize(area, HUDIcon.TextureSheet.Texture, HUDIcon.TextureSheet.SourceRectangle(iconName), title, majorValue, minorValue);
            else
                Initialize(area, title, majorValue, minorValue);
        }

        private void Initialize(Rectangle area, Texture2D icon, Rectangle iconSourceRect, string title, string majorValue, string minorValue)
        {
            if (icon != null)
            {
                this.icon = new HUDIcon(icon, iconSourceRect);
                AddElement(this.icon);
            }

            Initialize(area, title, majorValue, minorValue);
        }

        private void Initialize(Rectangle area, string title, string majorValue, string minorValue)
        {
            this.title = new HUDSmallText(title);
            AddElement(this.title);

            this.valueMajor = new HUDBodyText(majorValue);
            this.valueMajor.HAlign = HAlignment.Right;
            AddElement(valueMajor);

            this.valueMinor = new HUDSmallText(minorValue);
            this.valueMinor.HAlign = HAlignment.Right;
            AddElement(valueMinor);

            // A one-pixel line at half alpha on its own line layer. SetArea stretches it across
            // the row's width.
            underline = new HUDIcon("colour_white");
            underline.Alpha = 0.5f;
            underline.RenderDepth = DrawDepth.Line;
            AddElement(underline);

            SetArea(area);
        }

        /// <summary>
        /// Loads the individual components that are used by this class.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
        }

        public override void SetArea(Rectangle area)
        {
            base.SetArea(area);

            this.underline.SetArea(
                new Rectangle(
                    0, 33,
                    area.Width, 1));

            // With an icon, the title starts 4 pixels past the icon's width. Without one, it
            // starts at the left edge.
            if (icon != null)
            {
                this.icon.SetArea(
                    new Rectangle(
                        0, 30,
                        icon.SourceRect.Width, icon.SourceRect.Height));
                this.icon.VAlign = VAlignment.Bottom;

                this.title.SetArea(
                    new Rectangle(
                        (icon.SourceRect.Width + 4), 8,
                        0, 0));
            }
            else
            {
                this.title.SetArea(
                    new Rectangle(
                        0, 8,
                        0, 0));
            }

            // Truncation is skipped for a zero or negative width. Otherwise it drops characters
            // from the end until the measured title fits, then appends "...". For example, a width
            // of 200 with a 24-pixel icon allows a title of 200 - 65 - 24 = 111 pixels.
            if (area.Width > 0)
            {
                bool cut = false;
                int maxTitleWidth = area.Width - 65;
                if (icon != null)
                    maxTitleWidth -= icon.SourceRect.Width;
                while (title.Rect.Width > maxTitleWidth && title.Text.Length > 0)
                {
                    title.TextBuilder.Remove(title.Text.Length - 1, 1);
                    title.CalculateSize();
                    cut = true;
                }

                if (cut)
                {
                    title.TextBuilder.Append("...");
                }
            }

            // The minor value is right-aligned, so its x of area.Width puts its right edge at the
            // row's right edge.
            this.valueMinor.SetArea(
                new Rectangle(
                    area.Width, 8,
                    0, 0));

            // The major value's right edge sits 1 pixel left of the minor value. For example, a
            // width of 200 and a minor value 30 wide place it at x = 169.
            this.valueMajor.SetArea(
                new Rectangle(
                    area.Width - valueMinor.Rect.Width - 1, 0,
                    0, 0));
        }
    }
}
