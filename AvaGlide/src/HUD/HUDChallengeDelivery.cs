/*
 * Builds a top-of-screen panel for the delivery challenge. It shows the score as five large digits
 * and a "Targets Hit" line of cleared over total targets. Initialize lays out the digits and the
 * line and anchors the panel. Update refreshes them every frame from the HUDUpdateInfo it is
 * given, then hands on to the base panel. The constructor must set viewLocation before calling
 * Initialize, because placement depends on it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Fentato.Engine;


namespace AvaGlide.HUD
{
    internal class HUDChallengeDelivery : HUDPanel
    {
        /// <summary>
        /// Digit elements from left to right; Initialize always creates five.
        /// </summary>
        private HUDGiantTextBig[] scoreDigits;
        private HUDPanelLine targetsCleared;

        private Color activeColor = Color.Gold;
        private float activeAlpha = 1;


        public HUDChallengeDelivery()
            : this(ViewportLocation.Single)
        {
        }
        public HUDChallengeDelivery(ViewportLocation viewLocation)
        {
            this.viewLocation = viewLocation;
            Initialize();
        }

        private void Initialize()
        {
            Visible = true;

            title.Text = "Delivery Dash";
            titleIcon.Texture = HUDIcon.TextureSheet.Texture;
            titleIcon.SourceRect = HUDIcon.TextureSheet.SourceRectangle("crate");

            topSpace = 60;
            int digits = 5;
            scoreDigits = new HUDGiantTextBig[digits];
            for (int i = 0; i < scoreDigits.Length; i++)
            {
                scoreDigits[i] = new HUDGiantTextBig("0");
                scoreDigits[i].HAlign = HAlignment.Centered;
                // Digits sit 29 px apart starting at x 20, so the five start at 20, 49, 78, 107
                // and 136 inside the 160 px panel.
                scoreDigits[i].SetArea(new Rectangle(20 + (29 * i), 32, 0, 0));
                AddElement(scoreDigits[i]);
            }

            targetsCleared = new HUDPanelLine(new Rectangle(0, 0, 0, 0), null, "Targets Hit", "0", " / 00");
            lines.Add(targetsCleared);
            AddElement(targetsCleared);

            HAlign = HAlignment.Right;
            VAlign = VAlignment.Top;
            SetWidth(160);
            // In the left split view the panel is set against the middle of the screen, 5 px
            // left of centre, instead of the right safe edge.
            if (viewLocation == ViewportLocation.LeftHalf)
            {
                SetPosition(
                    HUDManager.Instance.Graphics.Viewport.Width / 2 - 5,
                    HUDManager.Instance.SafeZone.Top);
            }
            else
            {
                SetPosition(HUDManager.Instance.SafeZone.Right, HUDManager.Instance.SafeZone.Top);
            }
        }


        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            // A score of zero or less is not passed to IntegerToDigits. Every digit shows 0 and
            // all but the last are dimmed with the inactive colour, so the panel reads 00000 with
            // only the final 0 lit.
            if (updateInfo.challengeScore <= 0)
            {
                for (int i = 0; i < scoreDigits.Length - 1; i++)
                {
                    scoreDigits[i].Text = "0";
                    scoreDigits[i].Alpha = inactiveAlpha;
                    scoreDigits[i].Color = inactiveColor;
                }
                scoreDigits[scoreDigits.Length - 1].Text = "0";
                scoreDigits[scoreDigits.Length - 1].Alpha = activeAlpha;
                scoreDigits[scoreDigits.Length - 1].Color = activeColor;
            }
            else
            {
                IntegerToDigits(scoreDigits, (int)updateInfo.challengeScore, activeColor, activeAlpha);
            }

            // IntStrings is indexed by the count itself, so the cleared and total counts must lie
            // within that table.
            targetsCleared.ValueMajor.Text = StringManager.Instance.IntStrings[updateInfo.challengeTargetsCleared];
            // The minor text is rebuilt in place as " / " plus the total, e.g. 3 of 12 shows "3"
            // and " / 12". CalculateSize then runs because the text length may have changed.
            targetsCleared.ValueMinor.TextBuilder.Remove(0, targetsCleared.ValueMinor.TextBuilder.Length);
            targetsCleared.ValueMinor.TextBuilder.Append(" / ");
            targetsCleared.ValueMinor.TextBuilder.Append(
                StringManager.Instance.IntStrings[updateInfo.challengeTargetsTotal]);
            targetsCleared.ValueMinor.CalculateSize();

            base.Update(gameTime, updateInfo);
        }
    }

}
