/*
 * Builds the Star Smash score panel: a five-digit gold counter above a single multiplier line. It
 * is anchored to the top-right of the safe zone or, in split view, just left of the screen's
 * horizontal middle. Each Update rewrites the digits and the percentage from HUDUpdateInfo before
 * passing the call on to the panel's children.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Fentato.Engine;

namespace AvaGlide.HUD
{
    /// <summary>
    /// The challenge for challenge hordes mode
    /// </summary>
    internal class HUDChallengeStars : HUDPanel
    {
        // Style tuning
        private Color activeColor = Color.Gold;
        private float activeAlpha = 1.0f;

        private HUDGiantTextBig [] scoreDigits;
        private HUDPanelLine starsMultiplier;

        public HUDChallengeStars()
            : this(ViewportLocation.FullScreen)
        {
        }

        public HUDChallengeStars(ViewportLocation viewLocation)
        {
            this.viewLocation = viewLocation;
            Initialize();
        }

        private void Initialize()
        {
            Visible = true;

            title.Text = "Star Smash";
            titleIcon.Texture = HUDIcon.TextureSheet.Texture;
            titleIcon.SourceRect = HUDIcon.TextureSheet.SourceRectangle("star");

            // Reserves 60 virtual units above the lines for the digit row; CalculateArea adds this
            // before the first line.
            topSpace = 60;

            SetWidth(168);

            int numDigits = 5;

            scoreDigits = new HUDGiantTextBig[numDigits];

            for (int i = 0; i < scoreDigits.Length; i++)
            {
                scoreDigits[i] = new HUDGiantTextBig("0");
                scoreDigits[i].HAlign = HAlignment.Centered;

                // Digits are centered at x = 24, 54, 84, 114 and 144, 30 apart, on a row 32 below
                // the panel's top.
                scoreDigits[i].SetArea(new Rectangle((24) + 30 * i, 32, 0, 0));

                AddElement(scoreDigits[i]);
            }

            starsMultiplier = new HUDPanelLine(new Rectangle(0, 0, 0, 0), null, "Multiplier", "100", " %");
            lines.Add(starsMultiplier);
            AddElement(starsMultiplier);

            // Right alignment makes SetPosition's x the panel's right edge, so the panel extends
            // leftward from that edge.
            HAlign = HAlignment.Right;

            VAlign = VAlignment.Top;
            SetWidth(160);

            if (viewLocation == ViewportLocation.Split)
            {                
                SetPosition(hudManager.Graphics.Viewport.Width / 2 - 5, hudManager.SafeZone.Top);
            }
            else
            {
                SetPosition(hudManager.SafeZone.Right, hudManager.SafeZone.Top);
            }
        }

        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            // A zero or negative score keeps the final digit in the active gold style, whereas
            // IntegerToDigits would dim it.
            if(updateInfo.challengeScore <= 0)
            {
                for(int i = 0; i < scoreDigits.Length - 1; i++)
                {
                    scoreDigits[i].Text = "0";
                    scoreDigits[i].Alpha = HUDBase.inactiveAlpha;
                    scoreDigits[i].Color = HUDBase.inactiveColor;
                }

                scoreDigits[scoreDigits.Length - 1].Text = "0";
                scoreDigits[scoreDigits.Length - 1].Alpha = activeAlpha;
                scoreDigits[scoreDigits.Length - 1].Color = activeColor;
            }
            else
            {
                IntegerToDigits(scoreDigits, (int)updateInfo.challengeScore, activeColor, activeAlpha);
            }

            // The multiplier is shown as a whole percentage looked up in the integer strings, for
            // example 1.25 becomes 125.
            starsMultiplier.ValueMajor.Text = StringManager.Instance.IntStrings[(int)Math.Round(updateInfo.challengeStarsMultiplier * 100.0f)];

            // Passthrough, for children
            base.Update(gameTime, updateInfo);
        }
    }
}
