/*
 * Draws a collapsible speed panel whose bar fills with the glider's speed as a share of terminal
 * speed, and whose title changes from "Speed" to alternating "STALLING!" and "DIVE!" warnings
 * while the glider stalls. Each Update reads the HUD update info, sets the bar, then runs a fade
 * state machine over the three title texts. The sequence is a 0.3 s crossfade into the warning,
 * then 1.3 s holds between 0.3 s crossfades while stalling lasts, then a 0.3 s crossfade back to
 * "Speed" once it ends. All animation pauses while the panel is collapsed.
 */
#region Using Directives
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Fentato.Engine;
#endregion

namespace AvaGlide.HUD
{
    class HUDSpeed : HUDPanel
    {
        /// <summary>
        /// The panel's single bar line; its fill is set from speed each Update, and the stalling
        /// flag is passed along with it.
        /// </summary>
        HUDBarPanelLine barLine;

        /// <summary>
        /// Length in seconds of each crossfade between title texts.
        /// </summary>
        const float FADE_DURATION = 0.3f;
        /// <summary>
        /// Seconds a warning stays fully shown before the next crossfade; holds run only while
        /// still stalling.
        /// </summary>
        const float PAUSE_DURATION = 1.3f;

        float fadeTimer = 0;
        /// <summary>
        /// Negative (-1) means no hold is running; zero or more counts seconds of the current hold.
        /// </summary>
        float pauseTimer = 0;
        HUDTitleText stallingTitle;
        HUDTitleText diveTitle;
        /// <summary>
        /// Stalling flag from the previous Update, compared with the new one to detect a change.
        /// </summary>
        bool isStalling = false;
        
        /// <summary>
        /// Becomes true once the first crossfade into STALLING! finishes; it keeps the fade logic
        /// running after stalling ends, so the warning can fade back out.
        /// </summary>
        bool showingStalling = false;
        /// <summary>
        /// Tells which warning is fully shown, so the fade-out after stalling dims the right one.
        /// </summary>
        bool showingDive = false;
        /// <summary>
        /// Direction of the warning crossfade; it flips at the end of every crossfade, before the
        /// branch that reads it.
        /// </summary>
        bool ascending = true;


        #region Constructors
        /// <summary>
        /// Uses full-screen placement, which takes the left-edge position in Initialize.
        /// </summary>
        public HUDSpeed(): this(ViewportLocation.FullScreen)
        {            
        }

        public HUDSpeed(ViewportLocation viewLocation)
        {
            // Must be set before Initialize, which picks the panel position from it.
            this.viewLocation = viewLocation;
            Initialize();
        }
        #endregion

        #region Initialization
        private void Initialize()
        {
            flipTitleAlignment = false;
            title.Text = "Speed";
            titleIcon.Texture = null;

            stallingTitle = new HUDTitleText("STALLING!");
            stallingTitle.Color = new Color(243, 0, 0);
            stallingTitle.Visible = false;
            // Both warnings take the title's rectangle so they appear in its place.
            stallingTitle.SetArea(title.Rect);
            AddElement(stallingTitle);

            diveTitle = new HUDTitleText("DIVE!");
            diveTitle.Color = new Color(0, 0, 0);
            diveTitle.Visible = false;
            diveTitle.SetArea(title.Rect);
            AddElement(diveTitle);

            barLine = new HUDBarPanelLine(new Rectangle(), "speed", "stalling", "speed_bar", "stalling_bar");
            lines.Add(barLine);
            AddElement(barLine);

            // default position
            HAlign = HAlignment.Left;
            VAlign = VAlignment.Bottom;
            collapseDown = true;
            // Narrow 120 px width for cooperative split screen on viewports 800 px wide or less,
            // 200 px otherwise.
            SetWidth(GamerManager.Instance.SplitScreen && GamerManager.Instance.Cooperative 
                && HUDManager.Instance.Graphics.Viewport.Width <= 800 ? 120 : 200);
			    
            if (viewLocation == ViewportLocation.MainPlayer)
            {
                // The main player's panel starts 5 px right of screen center, at the bottom of the
                // safe zone.
                SetPosition(HUDManager.Instance.Graphics.Viewport.Width / 2 + 5, HUDManager.Instance.SafeZone.Bottom);
            }
            else
            {
                SetPosition(HUDManager.Instance.SafeZone.Left, HUDManager.Instance.SafeZone.Bottom);
            }
            
        }
        #endregion
        #region Update
        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            if (updateInfo.toggleFlightInfo)
                ToggleCollapse();

            // While collapsed no timers advance, so a fade resumes where it stopped after the
            // panel expands.
            if (!collapsed)
			{
                // Example: speed 30 with terminal speed 60 gives 0.5; speed 90 gives 1.5, clamped
                // to a full bar.
                float fill = (float)updateInfo.gliderSpeed / (float)updateInfo.terminalSpeed;
                fill = MathHelper.Clamp(fill, 0, 1);
                barLine.SetFillPortion(fill, updateInfo.stalling);

                // Any change of stalling state restarts the sequence: no hold, fade from the
                // start, ascending.
                if ((updateInfo.stalling && !isStalling) || (!updateInfo.stalling && isStalling))
                {
                    fadeTimer = 0;
                    pauseTimer = -1;
                    ascending = true;
                }

                isStalling = updateInfo.stalling;

                if (isStalling || showingStalling)
                {
                    bool resetFade = false;

                    // if pausing, do not atempt to fade.
                    if (pauseTimer >= 0 && isStalling)
                    {
                        pauseTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (pauseTimer >= PAUSE_DURATION)
                        {
                            pauseTimer = -1;
                        }
                    }
                    else
                    {
                        fadeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (fadeTimer >= FADE_DURATION)
                        {
                            // Subtracting rather than zeroing keeps the overshoot, so the next
                            // crossfade starts slightly in.
                            fadeTimer -= FADE_DURATION;
                            resetFade = true;
                            ascending = !ascending;
                        }

                        float fadeCycle = (float)MathExtender.Fade(fadeTimer / FADE_DURATION);

                        if (isStalling)
                        {
                            stallingTitle.Visible = true;
                            if (!showingStalling)
                            {
                                // At the end of the first crossfade STALLING! becomes fully shown,
                                // the plain title is hidden, and DIVE! is readied at zero alpha
                                // before the first hold.
                                if (resetFade)
                                {
                                    showingStalling = true;
                                    stallingTitle.Alpha = 1;
                                    title.Visible = false;

                                    diveTitle.Visible = true;
                                    diveTitle.Alpha = 0;
                                    
                                    showingDive = false;

                                    pauseTimer = 0;
                                }
                                else
                                {
                                    title.Alpha = 1 - fadeCycle;
                                    stallingTitle.Alpha = fadeCycle;
                                }
                            }
                            else
                            {
                                if(resetFade)
                                {
                                    pauseTimer = 0;
                                }

                                // Ascending fades DIVE! out and STALLING! in; the other direction
                                // fades to DIVE!. Because ascending flips before this check, the
                                // frame that ends a fade to DIVE! lands here and sets showingDive.
                                if (ascending)
                                {
                                    diveTitle.Alpha = 1 - fadeCycle;
                                    stallingTitle.Alpha = fadeCycle;

                                    if (resetFade)
                                        showingDive = true;
                                }
                                else
                                {
                                    diveTitle.Alpha = fadeCycle;
                                    stallingTitle.Alpha = 1 - fadeCycle;

                                    if (resetFade)
                                        showingDive = false;
                                }
                            }
                            
                        }
                        else
                        {
                            // Stalling has ended: the shown warning fades out as "Speed" fades in,
                            // and when that fade completes both warnings are hidden and reset.
                            title.Visible = true;
                            if(resetFade)
                            {
                                showingStalling = false;
                                showingDive = false;
                                stallingTitle.Visible = false;
                                diveTitle.Visible = false;
                                diveTitle.Alpha = 0;
                                stallingTitle.Alpha = 0;
                                title.Alpha = 1;
                            }
                            else
                            {
                                if(showingDive)
                                    diveTitle.Alpha = 1 - fadeCycle;
                                else
                                    stallingTitle.Alpha = 1 - fadeCycle;

                                title.Alpha = fadeCycle;
                            }
                        }
                        
                    }
                }
                else
                {
                    // Not stalling and no warning showing, so only the plain title stays at full
                    // alpha.
                    title.Alpha = 1;
                    stallingTitle.Visible = false;
                }                
			}
			
            base.Update(gameTime, updateInfo);
        }
        #endregion    
    }
}
