/*
 * Shows a countdown of the time remaining as large minute and second digits plus one small digit
 * for tenths, with a smaller panel line beneath it for the time elapsed. Initialize builds and
 * places a fixed set of text elements once. Update then rewrites their text, colour and alpha each
 * frame from HUDUpdateInfo, and hands off to the base panel update last. The countdown changes
 * colour and pulses as the remaining time drops under 60 and then 30 seconds. Text is rebuilt in
 * reused builders from cached integer strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Fentato.Engine;

namespace AvaGlide.HUD
{
    class HUDTimerRemainingElapsed : HUDPanel
    {
        /// <summary>
        /// The two big minute digits sit at x 20 and 47 (20 + 27 * i), the colon at 67, and the two
        /// second digits at 89 and 116; the small dot and tenths digit sit lower, at y 62, after
        /// them.
        /// </summary>
        HUDGiantTextBig[] minutesDigits;
        HUDGiantTextBig colon;
        HUDGiantTextBig[] secondsDigits;
        HUDGiantTextSmall dot;
        HUDGiantTextSmall millisecondsDigit;
        HUDPanelLine timeElapsed;
        

        /// <summary>
        /// The default constructor uses the full-screen layout, which puts the panel at the safe
        /// zone's top-left corner.
        /// </summary>
        public HUDTimerRemainingElapsed()
            : this(ViewportLocation.FullScreen)
        {
        }

        readonly Color neutralColor = new Color(90, 160, 230);
        /// <summary>
        /// These are overwritten at the start of every Update before any element reads them, and
        /// are then applied to every countdown element.
        /// </summary>
        Color activeColor = new Color(90, 160, 230);
        float activeAlpha = 1.0f;
        /// <summary>
        /// Reused every frame to build a zero-padded seconds string; a capacity of 2 covers "00" to
        /// "09".
        /// </summary>
        StringBuilder secondsBuilder = new StringBuilder(2);

        public HUDTimerRemainingElapsed(ViewportLocation viewLocation)
        {
            // Stored before Initialize runs, because Initialize reads it to choose the panel
            // position.
            this.viewLocation = viewLocation;

            Initialize();
        }

        void Initialize() 
        {
            Visible = true;
            
            title.Text = "Time Remaining";
            this.flipTitleAlignment = true;

            titleIcon.Texture = HUDIcon.TextureSheet.Texture;
            titleIcon.SourceRect = HUDIcon.TextureSheet.SourceRectangle("clock");

            topSpace = 60;

            int numDigits = 2;
		    minutesDigits = new HUDGiantTextBig[numDigits];
            for(int i = 0; i < numDigits; i++)
            {
                minutesDigits[i] = new HUDGiantTextBig("0");
                minutesDigits[i].HAlign = HAlignment.Centered;
                minutesDigits[i].SetArea(new Rectangle(20 + 27 * i, 32, 0, 0));
                AddElement(minutesDigits[i]);
            }

            colon = new HUDGiantTextBig(":");
            colon.HAlign = HAlignment.Centered;
            colon.SetArea(new Rectangle(67, 30, 0, 0));
            AddElement( colon );

            secondsDigits = new HUDGiantTextBig[numDigits];
            for(int i = 0; i < numDigits; i++)
            {
                secondsDigits[i] = new HUDGiantTextBig("0");
                secondsDigits[i].HAlign = HAlignment.Centered;
                secondsDigits[i].SetArea(new Rectangle(89 + 27 * i, 32, 0, 0));
                AddElement(secondsDigits[i]);
            }

            dot = new HUDGiantTextSmall(".");
            dot.HAlign = HAlignment.Centered;
            dot.SetArea(new Rectangle(133, 62, 0, 0));
            AddElement( dot );

            millisecondsDigit = new HUDGiantTextSmall("0");
            millisecondsDigit.HAlign = HAlignment.Centered;
            millisecondsDigit.SetArea(new Rectangle(143, 62, 0, 0));
            AddElement( millisecondsDigit );

            timeElapsed = new HUDPanelLine(new Rectangle(0,0,0,0), null, "Time Elapsed", "0:00", ".0");
            lines.Add( timeElapsed );
            this.AddElement( timeElapsed );
            
            HAlign = HAlignment.Left;
            VAlign = VAlignment.Top;

            SetWidth(160);
            
            // In the right-hand split-screen view the panel starts 5 pixels past the horizontal
            // middle of the viewport; any other location uses the safe zone's left edge.
            if (viewLocation == ViewportLocation.Right)
            {
                SetPosition(HUDManager.Instance.Graphics.Viewport.Width / 2 + 5, HUDManager.Instance.SafeZone.Top);
            }
            else
            {
                SetPosition(HUDManager.Instance.SafeZone.Left, HUDManager.Instance.SafeZone.Top);
            }
        }

        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            // Under 30 seconds the countdown switches to the danger colour, and under 60 it keeps
            // the neutral colour. In both cases alpha pulses as 0.8 + 0.2 * sin(10t), swinging
            // between 0.6 and 1.0 about 1.6 times per second.
            if (updateInfo.timeRemaining < 30)
            {
                activeAlpha = 0.8f + (float)(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10) * 0.2f);
                activeColor = HUDBase.dangerColor;
            }
            else if (updateInfo.timeRemaining < 60)
            {
                activeAlpha = 0.8f + (float)(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10) * 0.2f);
                activeColor = neutralColor;
            }
            else
            {
                activeAlpha = 1.0f;
                activeColor = neutralColor;
            }

            int minutes = (int)(updateInfo.timeRemaining / 60.0f);
            // With no whole minute left, the colon is dimmed to the inactive style, and minutes is
            // clamped so a negative remaining time never yields negative minutes.
            if (minutes <= 0)
            {
                colon.Alpha = HUDBase.inactiveAlpha;
                colon.Color = HUDBase.inactiveColor;
                minutes = 0;
            }
            else
            {
                colon.Alpha = activeAlpha;
                colon.Color = activeColor;
            }

            HUDBase.IntegerToDigits(minutesDigits, minutes, activeColor, activeAlpha);

            // Example: 75.37 seconds remaining gives minutes 1, seconds 15 and a tenths digit of
            // 3.
            int seconds = (int)(updateInfo.timeRemaining) % 60;
            // Padding is added only while a minute is shown, so 65 seconds gives "05". Below one
            // minute the seconds go straight to IntegerToDigits.
            if (seconds < 10 && minutes > 0)
            {
                // The builder is refilled in place and its text handed to the digits.
                secondsBuilder.Remove(0, secondsBuilder.Length);
                secondsBuilder.Append(StringManager.Instance.IntStrings[seconds]);
                secondsBuilder.Insert(0, "0");
                HUDBase.StringToDigits(secondsDigits, secondsBuilder.ToString(), activeColor, activeAlpha);
            }
            else
            {
                HUDBase.IntegerToDigits(secondsDigits, seconds, activeColor, activeAlpha);
            }

            dot.Alpha = activeAlpha;
            dot.Color = activeColor;

            // The fractional part times ten gives a single tenths digit. A negative remaining time
            // makes this negative, and the clamp keeps the IntStrings lookup from a negative
            // index.
            int milliseconds = (int)((updateInfo.timeRemaining - (int)updateInfo.timeRemaining) * 10.0f);
            if (milliseconds < 0)
                milliseconds = 0;
            millisecondsDigit.Text = StringManager.Instance.IntStrings[milliseconds];
            millisecondsDigit.Alpha = activeAlpha;
            millisecondsDigit.Color = activeColor;

            // The elapsed line uses the same split into minutes, seconds and tenths. For example,
            // 83.6 seconds elapsed gives "1:23" and ".6", with seconds always zero-padded to two
            // digits.
            minutes = (int)(updateInfo.timeElapsed / 60.0f);
            seconds = (int)(updateInfo.timeElapsed) % 60;
            milliseconds = (int)((updateInfo.timeElapsed - (int)updateInfo.timeElapsed) * 10.0f);

            timeElapsed.ValueMajor.TextBuilder.Remove(0, timeElapsed.ValueMajor.TextBuilder.Length); // Clear to 0 length
            timeElapsed.ValueMajor.TextBuilder.Append(StringManager.Instance.IntStrings[minutes]);
            timeElapsed.ValueMajor.TextBuilder.Append(":");
            if (seconds < 10)
                timeElapsed.ValueMajor.TextBuilder.Append("0");
            timeElapsed.ValueMajor.TextBuilder.Append(StringManager.Instance.IntStrings[seconds]);
            // CalculateSize is called after each rewrite because the text length can change, for
            // example from "9:59" to "10:00".
            timeElapsed.ValueMajor.CalculateSize();

            timeElapsed.ValueMinor.TextBuilder.Remove(0, timeElapsed.ValueMinor.TextBuilder.Length); // Clear to 0 length
            timeElapsed.ValueMinor.TextBuilder.Append(".");
            timeElapsed.ValueMinor.TextBuilder.Append(StringManager.Instance.IntStrings[milliseconds]);
            timeElapsed.ValueMinor.CalculateSize();

            // The base update runs last, after every child element has its new text and style.
            base.Update(gameTime, updateInfo);
        }

    }
}
