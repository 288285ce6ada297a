/*
 * Shows the Ring Rush challenge panel: a five-digit score row and a Checkpoints line giving rings
 * cleared over rings total. Initialize builds and anchors the elements once. Update then rewrites
 * their text from the HUDUpdateInfo on every call before passing on to the base panel.
 */
using Fentato.Engine;
using Microsoft.Xna.Framework;

namespace AvaGlide.HUD
{
    class HUDChallengeRingRush : HUDPanel
    {
        HUDGiantTextBig[] scoreDigits;
        HUDPanelLine checkpointsCleared;

        Color activeColor = Color.Gold;
        float activeAlpha = 1.0f;

        public HUDChallengeRingRush()
            : this(ViewportLocation.FullScreen)
        {
        }

        public HUDChallengeRingRush(ViewportLocation viewLocation)
        {
            this.viewLocation = viewLocation;

            Initialize();
        }

        void Initialize()
        {
            Visible = true;
            title.Text = "Ring Rush";
            titleIcon.Texture = HUDIcon.TextureSheet.Texture;
            titleIcon.SourceRect = HUDIcon.TextureSheet.SourceRectangle("ring");

            topSpace = 60;

            // Five digit cells placed 29 pixels apart from x = 20, each centred on its position.
            int scoreDigitCount = 5;
            scoreDigits = new HUDGiantTextBig[scoreDigitCount];
            for (int i = 0; i < scoreDigits.Length; i++)
            {
                scoreDigits[i] = new HUDGiantTextBig("0");
                scoreDigits[i].HAlign = HAlignment.Centered;
                scoreDigits[i].SetArea(new Rectangle(20 + i * 29, 32, 0, 0));
                AddElement(scoreDigits[i]);
            }

            // The minor value starts as a two-digit placeholder total and is rebuilt on each
            // Update.
            checkpointsCleared = new HUDPanelLine(
                new Rectangle(0, 0, 0, 0),
                null,
                "Checkpoints",
                "0",
                " / 00");
            lines.Add(checkpointsCleared);
            AddElement(checkpointsCleared);



            HAlign = HAlignment.Right;
            VAlign = VAlignment.Top;
            SetWidth(160);
            // With MiddleBottom, the right-aligned panel is anchored 5 pixels left of the screen
            // centre; otherwise it sits at the safe zone's top-right corner.
            if (viewLocation == ViewportLocation.MiddleBottom)
            {
                SetPosition(
                    HUDManager.Instance.Graphics.Viewport.Width / 2 - 5,
                    HUDManager.Instance.SafeZone.Top);
            }
            else
            {
                SetPosition(
                    HUDManager.Instance.SafeZone.Right,
                    HUDManager.Instance.SafeZone.Top);
            }
        }

        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            // Update score
            if (updateInfo.challengeScore <= 0)
            {
                // A zero or negative score shows 00000 with all but the last digit dimmed, so only
                // a single active 0 stands out.
                for (int i = 0; i < scoreDigits.Length - 1; i++)
                {
                    scoreDigits[i].Text = "0";
                    scoreDigits[i].Alpha = inactiveAlpha;
                    scoreDigits[i].Color = inactiveColor;
                }
                // Last one can't be an inactive color.
                scoreDigits[scoreDigits.Length - 1].Text = "0";
                scoreDigits[scoreDigits.Length - 1].Alpha = activeAlpha;
                scoreDigits[scoreDigits.Length - 1].Color = activeColor;
            }
            else
            {
                IntegerToDigits(scoreDigits, (int)updateInfo.challengeScore, activeColor, activeAlpha);
            }


            // Update Checkpoints
            checkpointsCleared.ValueMajor.Text = StringManager.Instance.IntStrings[updateInfo.challengeRingsCleared];

            // Rewrites the existing builder in place instead of assigning a new string. The size
            // is recalculated afterwards because the text width may change.
            checkpointsCleared.ValueMinor.TextBuilder.Remove(0, checkpointsCleared.ValueMinor.TextBuilder.Length);
            checkpointsCleared.ValueMinor.TextBuilder.Append(" / ");
            checkpointsCleared.ValueMinor.TextBuilder.Append(StringManager.Instance.IntStrings[updateInfo.challengeRingsTotal]); // Checkpoints
            checkpointsCleared.ValueMinor.CalculateSize();


            base.Update(gameTime, updateInfo);
        }
    }
}
