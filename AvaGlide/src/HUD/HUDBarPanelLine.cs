/*
 * Lays out one HUD panel row: a left icon and a fill bar boxed by a black outer frame and a white
 * inner frame, and animates a switch between a normal and an urgent look. SetFillPortion sets the
 * fill and the urgency flag and shrinks the inner frame to hug the filled part. Update, run every
 * frame, cross-fades between the two looks over CROSS_FADE_TIME and, while urgent, pulses the
 * urgent bar's tint and swaps the two icons each period. isUrgent holds the requested look and
 * showingUrgent the one a finished fade has reached.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Fentato.Engine;

namespace AvaGlide.HUD
{
    class HUDBarPanelLine : HUDPanelLine
    {
        HUDBar normalBar;
        HUDBar urgentBar;
        HUDIcon urgentIcon;

        const float CROSS_FADE_TIME = 0.3f;
        HUDIcon[] outerFrame = new HUDIcon[4];
        HUDIcon[] innerFrame = new HUDIcon[4];
        float fadeTimer;
        bool isUrgent;
        bool showingUrgent;
        /// <summary>
        /// Flips each time fadeTimer wraps past CROSS_FADE_TIME and sets which way the urgent glow
        /// and the icon swap run.
        /// </summary>
        bool ascending;

        public HUDBarPanelLine(Rectangle area, string normalIconName, string urgentIconName, string normalBarIconName, string urgentBarIconName)
        {            
            // icon and underline are inherited fields; every element is added before SetArea
            // positions them.
            icon = new HUDIcon(normalIconName);
            icon.VAlign = VAlignment.Bottom;
            AddElement(icon);

            urgentIcon = new HUDIcon(urgentIconName);
            urgentIcon.Visible = false;
            urgentIcon.VAlign = VAlignment.Bottom;
            AddElement(urgentIcon);

            normalBar = new HUDBar(normalBarIconName);
            AddElement(normalBar);
            urgentBar = new HUDBar(urgentBarIconName);
            urgentBar.Visible = false;
            AddElement(urgentBar);

            // Indices 0 and 1 are the left and right vertical strips, 2 and 3 the horizontal ones,
            // and each inner strip sits one pixel inside its outer strip.
            for (int i = 0; i < 4; i++)
            {
                outerFrame[i] = new HUDIcon("colour_black");
                outerFrame[i].VAlign = VAlignment.Bottom;
                AddElement(outerFrame[i]);

                innerFrame[i] = new HUDIcon("colour_white");
                innerFrame[i].VAlign = VAlignment.Bottom;
                AddElement(innerFrame[i]);
            }

            underline = new HUDIcon("colour_white");
            underline.Alpha = 0.5f;
            underline.RenderDepth = DrawDepth.Line;
            AddElement(underline);

            SetArea(area);
        }


        public override void SetArea(Rectangle area)
        {
            Rect = area;
            underline.SetArea(new Rectangle(0, 33, area.Width, 1));

            // Left icon
            icon.SetArea(new Rectangle(0, 30, icon.SourceRect.Width, icon.SourceRect.Height));
            urgentIcon.SetArea(new Rectangle(0, 30, urgentIcon.SourceRect.Width, urgentIcon.SourceRect.Height));

            // The frame starts two pixels right of the icon and takes the remaining width, with
            // the bars inset two more pixels; an icon 32 wide in a 300-wide row gives left 34,
            // right 266, and bars at x 36 with width 262.
            int left = icon.Rect.Width + 2;
            int right = area.Width - left;
            int height = icon.Rect.Height;

            normalBar.SetArea(new Rectangle(left + 2, 8, right - 4, height - 4));
            urgentBar.SetArea(new Rectangle(left + 2, 8, right - 4, height - 4));

            outerFrame[0].SetArea(new Rectangle(left, 30, 1, icon.Rect.Height));
            innerFrame[0].SetArea(new Rectangle(left + 1, 29, 1, height - 2));

            outerFrame[1].SetArea(new Rectangle(left + right - 1, 30, 1, height));
            innerFrame[1].SetArea(new Rectangle(left + right - 2, 29, 1, height - 2));
            innerFrame[1].StaticPosition = false;

            outerFrame[2].SetArea(new Rectangle(left, 30, right, 1));
            innerFrame[2].SetArea(new Rectangle(left + 1, 29, right - 2, 1));
            innerFrame[2].StaticPosition = false;

            outerFrame[3].SetArea(new Rectangle(left, 7, right, 1));
            innerFrame[3].SetArea(new Rectangle(left + 1, 8, right - 2, 1));
            innerFrame[3].StaticPosition = false;
        }

        public void SetFillPortion(float fillPortion, bool urgent)
        {
            // The fade restarts only when urgency flips, so repeated calls with the same flag do
            // not reset the animation.
            if ((urgent && !isUrgent) || (!urgent && isUrgent))
            {
                fadeTimer = 0.0f;
                ascending = true;
            }

            isUrgent = urgent;

            normalBar.FillPortion = fillPortion;
            urgentBar.FillPortion = fillPortion;

            // The right inner strip and both horizontal inner strips track the filled width; with
            // bar left 36, width 262 and fill 0.5, right is 167 and the strips start at 35 and are
            // 133 pixels wide.
            int left = normalBar.Rect.Left;
            int right = left + (int)(normalBar.Rect.Width * normalBar.FillPortion);
            int width = right - left;
            innerFrame[1].SetArea(new Rectangle(right, 29, 1, icon.Rect.Height - 2));
            innerFrame[2].SetArea(new Rectangle(left - 1, 29, width + 2, 1));
            innerFrame[3].SetArea(new Rectangle(left - 1, 8, width + 2, 1));
        }

        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            base.Update(gameTime, updateInfo);

            if (isUrgent || showingUrgent)
            {
                bool switchSides = false;
                // The timer wraps rather than resetting, so leftover time carries into the next
                // period, and each wrap ends one fade period.
                fadeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (fadeTimer >= CROSS_FADE_TIME)
                {
                    fadeTimer -= CROSS_FADE_TIME;
                    switchSides = true;

                    ascending = !ascending;
                }                

                // Progress through the current period, from 0 to 1, eased by MathExtender.Fade.
                float fadeAmount = (float)MathExtender.Fade(fadeTimer / CROSS_FADE_TIME);

                if (isUrgent)
                {
                    urgentBar.Visible = true;
                    urgentIcon.Visible = true;

                    // In the first period after turning urgent, the normal bar and icon fade out
                    // as the urgent ones fade in; at the wrap the normal bar is hidden and the
                    // urgent look is fully shown.
                    if (!showingUrgent)
                    {
                        if (switchSides)
                        {
                            showingUrgent = true;
                            normalBar.Visible = false;

                            urgentBar.Alpha = 1.0f;
                            urgentIcon.Alpha = 1.0f;
                        }
                        else
                        {
                            normalBar.Alpha = 1.0f - fadeAmount;
                            icon.Alpha = 1.0f - fadeAmount;

                            urgentBar.Alpha = fadeAmount;
                            urgentIcon.Alpha = fadeAmount;
                        }
                    }
                    else
                    {
                        // With the urgent look showing, the bar tint ramps from black to white and
                        // back on alternate periods, and the two icons trade alpha in step.
                        Color glowColour = new Color(fadeAmount, fadeAmount, fadeAmount);

                        if (!ascending)
                        {
                            glowColour = new Color(1.0f - fadeAmount, 1.0f - fadeAmount, 1.0f - fadeAmount);
                            icon.Alpha = fadeAmount;
                            urgentIcon.Alpha = 1.0f - fadeAmount;
                        }
                        else
                        {
                            icon.Alpha = 1.0f - fadeAmount;
                            urgentIcon.Alpha = fadeAmount;
                        }

                        urgentBar.Colour = glowColour;
                    }
                }
                else
                {
                    // When urgency ends, the normal bar and icon fade back in against the urgent
                    // ones until the next wrap, which hides the urgent elements and restores a
                    // white tint.
                    normalBar.Visible = true;

                    if (switchSides)
                    {
                        showingUrgent = false;
                        urgentBar.Colour = Color.White;
                        urgentBar.Visible = false;
                        urgentIcon.Visible = false;

                        icon.Alpha = 1.0f;
                        normalBar.Alpha = 1.0f;
                    }
                    else
                    {
                        normalBar.Alpha = fadeAmount;
                        urgentBar.Alpha = 1.0f - fadeAmount;

                        icon.Alpha = fadeAmount;
                        urgentIcon.Alpha = 1.0f - fadeAmount;
                    }
                }
            }
            else
            {
                // With urgency neither requested nor showing, the normal look is applied again
                // every frame.
                urgentBar.Visible = false;
                urgentBar.Alpha = 0.0f;

                urgentIcon.Visible = false;
                urgentIcon.Alpha = 0.0f;

                normalBar.Visible = true;
                normalBar.Alpha = 1.0f;

                icon.Visible = true;
                icon.Alpha = 1.0f;
            }
        }

        /// <summary>
        /// Restores the normal bar and restarts the fade clock; isUrgent and showingUrgent keep
        /// their values, so the next Update still follows them.
        /// </summary>
        public void Reset()
        {
            normalBar.Alpha = 1.0f;
            urgentBar.Visible = false;

            normalBar.Visible = true;
            fadeTimer = 0.0f;
            ascending = true;
        }
    }
}
