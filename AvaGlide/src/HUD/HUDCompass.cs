/*
 * Draws a compass overlay that shows up to two target indicators inside a square centred on the
 * player's view. The static LoadContent must run before any instance is built, because the
 * constructor creates its graphics from the shared sprite sheet and source rectangles. Each frame,
 * Update reads an HUDUpdateInfo and combines the game's compass alpha with an optional auto-show
 * fade timer. It hides everything when the result is zero. Otherwise it shows each available
 * target either as an edge arrow at an angle or as an in-compass box at a screen position, each
 * with distance text. UpdateTargetIndicators lays out the visible indicators relative to the area
 * that SetArea or Initialize supplies.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;
using SpriteSheetRuntime;

namespace AvaGlide.HUD
{
    /// <summary>
    /// Represents an in-game HUD Compass object.
    /// </summary>
    internal class HUDCompass : HUDBaseGroup
    {
        /// <summary>
        /// Maximum number of targets the HUD compass can display at a time.
        /// </summary>
        public const int MAX_TARGETS = 2;

        // Size of target indicators
        private const int INDICATOR_SIZE = 64;

        // Compass sprite sheet
        private static SpriteSheet compassSpriteSheet;
        /// <summary>
        /// Shared by every instance and filled by LoadContent. Slot i holds the arrow and box
        /// source rectangles for target i.
        /// </summary>
        private static Rectangle[] compassArrowSourceRects = new Rectangle[MAX_TARGETS];
        private static Rectangle[] compassBoxSourceRects   = new Rectangle[MAX_TARGETS];
        
        // Graphics
        private HUDBaseGraphic[] compassRing;

        // Graphic constituents of compass indicators
        private HUDBaseGraphic[]  compassArrows    = new HUDBaseGraphic[MAX_TARGETS];
        private HUDSmallText[]    compassDistances = new HUDSmallText[MAX_TARGETS];
        private HUDBaseGraphic[]  compassBoxes     = new HUDBaseGraphic[MAX_TARGETS];
        
        // Compass rect
        private Rectangle compassRect;
        
        // Target data - calculated in Update
        private float[]   compassAngles    = new float[MAX_TARGETS];
        private Vector2[] compassPositions = new Vector2[MAX_TARGETS];

        // Auto-show
        private float autoShowFadeInDuration;
        private float autoShowDuration;
        private float autoShowFadeOutDuration;
        /// <summary>
        /// A value of -1 means no auto-show is running. AutoShow sets it to the total fade-in, show
        /// and fade-out time in seconds, and Update counts it down.
        /// </summary>
        private float autoShowTimer = -1f;

        /// <summary>
        /// HUD Compass constructor.
        /// </summary>
        public HUDCompass()
            : this(ViewportLocation.None)
        {
        }

        /// <summary>
        /// HUD Compass constructor.
        /// </summary>
        /// <param name="viewLocation">The view location.</param>
        public HUDCompass(ViewportLocation viewLocation)
        {
            // This must be set before Initialize runs, because Initialize uses it to centre and
            // size the compass on one half of a split screen.
            this.viewLocation = viewLocation;
            Initialize();
        }
        
        /// <summary>
        /// Initializes this HUDCompass object.
        /// </summary>
        private void Initialize()
        {
            Visible = false;
            Alpha = 0.75f;

            // Init ring - set all quadrants to visible, then rotate each one 90 degrees clockwise
            compassRing = new HUDBaseGraphic[4];

            // All four quadrants draw the same "compass_ring" source rectangle. They differ only
            // by the rotations set below and the cells that SetArea gives them.
            for (int i = 0; i < 4; i++)
            {
                compassRing[i] = new HUDBaseGraphic(compassSpriteSheet.Texture, compassSpriteSheet.SourceRectangle("compass_ring"));
                compassRing[i].Visible = true;
                compassRing[i].Alpha = 0.1f;
                compassRing[i].VAlign = VAlignment.Centered;
                compassRing[i].HAlign = HAlignment.Centered;
                compassRing[i].RenderDepth = DrawDepth.Compass;
                AddElement(compassRing[i]);
            }
            
            // compassRing[0] keeps rotation 0. The others turn in quarter steps, so the one
            // quadrant graphic is repeated four times to form a full ring.
            compassRing[1].Rotation = MathHelper.PiOver2;
            compassRing[2].Rotation = MathHelper.Pi;
            compassRing[3].Rotation = MathHelper.Pi * 1.5f;


            // Init target indicators
            for (int i = 0; i < MAX_TARGETS; i++)
            {
                // Compass arrow
                HUDBaseGraphic arrow  = new HUDBaseGraphic(compassSpriteSheet.Texture, compassArrowSourceRects[i]);
                compassArrows[i]      = arrow;
                arrow.StaticPosition  = false;
                arrow.Visible         = true;
                arrow.Alpha           = 0.75f;
                // An origin of 32 is half of INDICATOR_SIZE, so the arrow rotates about its centre
                // when Rotation is set.
                arrow.Origin          = new Vector2(32f);
                arrow.RenderDepth     = DrawDepth.CompassMarker;
                AddElement(arrow);

                // Compass distance text
                HUDSmallText compassDist = new HUDSmallText("0000");
                compassDistances[i]      = compassDist;
                compassDist.StaticPosition = false;
                compassDist.Visible        = true;
                compassDist.Alpha          = 1.0f;
                compassDist.VAlign         = VAlignment.Centered;
                compassDist.HAlign         = HAlignment.Centered;
                compassDist.Origin         = new Vector2(32f);
                AddElement(compassDist);

                // Compass target box
                HUDBaseGraphic compassBox = new HUDBaseGraphic(compassSpriteSheet.Texture, compassBoxSourceRects[i]);
                compassBoxes[i]           = compassBox;
                compassBox.StaticPosition = false;
                compassBox.Visible        = true;
                compassBox.Alpha          = 0.33f;
                compassBox.VAlign         = VAlignment.Top;
                compassBox.HAlign         = HAlignment.Left;
                compassBox.Origin         = new Vector2(32f);
                compassBox.RenderDepth    = DrawDepth.CompassMarker;
                AddElement(compassBox);
            }

            // Centered on screen
            VAlign = VAlignment.Centered;
            HAlign = HAlignment.Centered;

            // Set area
            int screenCenterX, screenCenterY;
            screenCenterX = (HUDManager.Instance.Graphics.Viewport.Width / 2);
            screenCenterY = (HUDManager.Instance.Graphics.Viewport.Height / 2);

            // Worked example: a 1280x720 full-screen view gives a centre of (640, 360) and a side
            // of 1280 / 2.5 = 512. In the left player half the centre X becomes 320 and the side
            // becomes 256. In the right half the centre X becomes 640 + 320 = 960. Viewports 800
            // wide or narrower start from 800, which gives a side of 320, or 160 when split.
            int compassScreenWidth = 1280;

            if (HUDManager.Instance.Graphics.Viewport.Width <= 800)
            {
                compassScreenWidth = 800;
            }

            if (viewLocation == ViewportLocation.TwoPlayerLeft)
            {
                screenCenterX /= 2;
                compassScreenWidth /= 2;
            }
            else if (viewLocation == ViewportLocation.TwoPlayerRight)
            {
                screenCenterX += (screenCenterX / 2);
                compassScreenWidth /= 2;
            }
            
            compassRect = new Rectangle(screenCenterX, screenCenterY, (int)(compassScreenWidth / 2.5f), (int)(compassScreenWidth / 2.5f));
            SetArea(compassRect);
        }

        /// <summary>
        /// Loads HUD Compass content.
        /// </summary>
        /// <param name="content">The XNA content manager.</param>
        public static void LoadContent(ContentManager content)
        {
            // Compass sprite sheet
            compassSpriteSheet = content.Load<SpriteSheet>("textures/HUD/CompassSpriteSheet");

            // Init rects
            for (int i = 1; i <= MAX_TARGETS; i++)
            {
                // Names ending in 1 and 2 fill slots 0 and 1, so MAX_TARGETS must match the number
                // of "compass_arrow" and "compass_target" entries in the sheet.
                compassArrowSourceRects[i - 1] = compassSpriteSheet.SourceRectangle("compass_arrow" + i);
                compassBoxSourceRects[i - 1]   = compassSpriteSheet.SourceRectangle("compass_target" + i);
            }
        }

        /// <summary>
        /// Updates this HUDCompass object.
        /// </summary>
        /// <param name="gameTime">The current game time.</param>
        /// <param name="updateInfo">Update information from the game.</param>
        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            // The game's alpha is the base value. The auto-show stage can only raise it, through
            // Math.Max below.
            float alpha = updateInfo.compassAlpha;
            
            // check if timer active
            if (autoShowTimer > 0)
            {
                float autoShowAlpha = 0f;

                // decrement timer
                autoShowTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                // check if we're beyond the scope of the autoshow timer or already visible - skip
                if (autoShowTimer < 0 || alpha > 0f)
                {
                    // If the game already shows the compass, the auto-show is cancelled rather
                    // than paused. A later AutoShow call is needed to start it again.
                    autoShowTimer = -1f;
                }
                else if (autoShowTimer >= autoShowDuration + autoShowFadeOutDuration && autoShowFadeInDuration > 0)
                {
                    // fade in stage
                    float time = autoShowTimer - (autoShowDuration + autoShowFadeOutDuration);
                    // Example for AutoShow(0.25, 1.5, 0.25): the timer starts at 2.0. At 1.9 it is
                    // in the fade-in stage because 1.9 >= 1.75, so time is 0.15 and alpha is 1 -
                    // 0.6 = 0.4. Between 1.75 and 0.25 alpha stays at 1. At 0.1 the fade-out stage
                    // gives 0.1 / 0.25 = 0.4. A zero fade-in or fade-out duration skips that stage
                    // and avoids dividing by zero.
                    autoShowAlpha = 1.0f - time / autoShowFadeInDuration;
                }
                else if (autoShowTimer <= autoShowFadeOutDuration && autoShowFadeOutDuration > 0)
                {
                    // fade out stage
                    autoShowAlpha = autoShowTimer / autoShowFadeOutDuration;
                }
                else
                {
                    // middle stage - visibility at 1
                    autoShowAlpha = 1.0f;
                }

                alpha = Math.Max(autoShowAlpha, alpha);
            }

            // show/hide
            if (alpha <= 0f)
            {
                // Returning here skips base.Update and all indicator work. Arrow, box and text
                // visibility keep whatever they had on the last visible frame, and the
                // inside/outside switch below depends on that.
                Visible = false;
                return;
            }
            else
            {
                Visible = true;
                Alpha = alpha;
            }

            base.Update(gameTime, updateInfo);

            // Get target angles
            for (int i = 0; i < MAX_TARGETS; i++)
            {
                if (updateInfo.targetAvailable[i])
                {
                    // Update target distances
                    int intIndex = (int)MathHelper.Clamp(updateInfo.nearestTargetDistance[i], 0, (float)(StringManager.Instance.IntStrings.Length - 1));
                    compassDistances[i].Text = StringManager.Instance.IntStrings[intIndex];
                    compassDistances[i].Visible = true;

                    // The arrow's visibility from the previous frame tells whether the target has
                    // just moved from outside to inside. The text's vertical alignment changes
                    // only on that switch.
                    if (updateInfo.showNearestTargetInsideCompass[i])
                    {
                        // Target inside small compass
                        if (compassArrows[i].Visible)
                        {
                            // From outside -> inside
                            compassDistances[i].VAlign = VAlignment.Bottom;
                        }

                        compassArrows[i].Visible = false;
                        compassBoxes[i].Visible  = true;
                        // Since sin ranges from -1 to 1, the box alpha pulses between 0.6 and 1.0
                        // at 10 radians per second of total game time. The arrow below uses the
                        // same pulse.
                        compassBoxes[i].Alpha    = 0.6f + 0.2f * (1f + (float)Math.Sin((double)gameTime.TotalGameTime.TotalSeconds * 10.0f));

                        // This is stored as an offset that UpdateTargetIndicators adds to the
                        // compass centre. It is used only while the box is the visible indicator.
                        compassPositions[i]      = updateInfo.nearestTargetScreenPosition[i];
                    }
                    else
                    {
                        // Target is outside the small comapass
                        if (!compassArrows[i].Visible)
                        {
                            // From inside -> outside
                            compassDistances[i].VAlign = VAlignment.Centered;
                        }

                        compassBoxes[i].Visible   = false;
                        compassArrows[i].Visible  = true;
                        compassArrows[i].Alpha    = 0.6f + 0.2f * (1f + (float)Math.Sin((double)gameTime.TotalGameTime.TotalSeconds * 10.0f));

                        // The angle is measured so that 0 points up and pi/2 points right, because
                        // UpdateTargetIndicators uses sin for X and subtracts cos from Y. This
                        // call lays out every slot from its current visibility and stored data,
                        // not only slot i.
                        compassAngles[i]          = updateInfo.nearestTargetAngle[i];
                    }

                    // Update indicator positions
                    UpdateTargetIndicators(compassRect);
                }
                else
                {
                    // No target - hide indicators
                    compassArrows[i].Visible    = false;
                    compassBoxes[i].Visible     = false;
                    // The distance text is hidden here and shown again once the target returns.
                    compassDistances[i].Visible = false;
                }
            }
        }

        /// <summary>
        /// Sets the area of this HUD Compass.
        /// </summary>
        /// <param name="area">The screen rectangle area.</param>
        public override void SetArea(Rectangle area)
        {
            // Example for a 512x512 area: posX and posY are 128, and the width and height are 256.
            // The four quadrants go to (128,128), (640,128), (640,640) and (128,640), each 256
            // square.
            base.SetArea(area);

            // Update ring
            int posX   = area.Width / 4;       // right side of ring
            int width  = area.Width / 2;       // overlap
            int posY   = area.Height / 4;      // bottom side of ring
            int height = area.Height / 2;      // overlap

            compassRing[0].SetArea(new Rectangle(posX, posY, width, height));
            compassRing[1].SetArea(new Rectangle(area.Width + posX, posY, width, height));
            compassRing[2].SetArea(new Rectangle(area.Width + posX, area.Height + posY, width, height));
            compassRing[3].SetArea(new Rectangle(posX, area.Height + posY, width, height));

            // Update indicators
            UpdateTargetIndicators(area);
        }

        /// <summary>
        /// Sets the AUTO-SHOW flags for this HUD Compass.
        /// </summary>
        /// <param name="fadeInDuration">Fade in duration.</param>
        /// <param name="showDuration">Display duration.</param>
        /// <param name="fadeOutDuration">Fade out duration.</param>
        public void AutoShow(float fadeInDuration, float showDuration, float fadeOutDuration)
        {
            autoShowFadeInDuration  = fadeInDuration;
            autoShowDuration        = showDuration;
            autoShowFadeOutDuration = fadeOutDuration;
            // Example: AutoShow(0.25, 1.5, 0.25) sets the timer to 2.0 seconds. Update only counts
            // it down while the value is above zero.
            autoShowTimer = autoShowFadeInDuration + autoShowDuration + autoShowFadeOutDuration;
        }

        /// <summary>
        /// Helper method to update target indicators.
        /// </summary>
        /// <param name="area">The target area.</param>
        private void UpdateTargetIndicators(Rectangle area)
        {
            // At most one indicator per slot is laid out: the arrow if it is visible, otherwise
            // the box. A slot with neither visible is left unchanged.
            for (int i = 0; i < compassAngles.Length; i++)
            {
                if (compassArrows[i].Visible)
                {
                    // Out-of-compass marker
                    float angle = compassAngles[i];
                    double sin  = Math.Sin((double)angle);
                    double cos  = Math.Cos((double)angle);
                    
                    compassArrows[i].Rotation = (float)angle;

                    // The arrow sits on a circle just inside the area, with radius (width - width
                    // / 60) / 2, and is offset by half its size. For a 512 area the radius is (512
                    // - 8) / 2 = 252. Angle 0 gives (256 - 32, 256 - 284) = (224, -28), and angle
                    // pi/2 gives (476, 224).
                    compassArrows[i].SetArea(new Rectangle(
                        area.Width / 2 + (int)(sin * ((area.Width - area.Width / 60) / 2)) - (INDICATOR_SIZE / 2),
                        area.Height / 2 - (int)(cos * ((area.Height - area.Height / 60) / 2) + (INDICATOR_SIZE / 2d)),
                        INDICATOR_SIZE,  INDICATOR_SIZE));

                    // The distance text uses a radius 40 pixels smaller, (512 - 80) / 2 = 216 for
                    // a 512 area, so it sits inward from its arrow along the same direction.
                    compassDistances[i].SetArea(new Rectangle(
                        area.Width / 2  + (int)(sin * ((area.Width - 80) / 2)),
                        area.Height / 2 - (int)(cos * ((area.Height - 80) / 2)),
                        0, 0));
                }
                else if (compassBoxes[i].Visible)
                {
                    // In-compass marker
                    compassBoxes[i].SetArea(new Rectangle(
                        ((area.Width / 2) + (int)compassPositions[i].X) - (area.X + (INDICATOR_SIZE / 2)),
                        ((area.Height / 2) + (int)compassPositions[i].Y) - (area.Y + (INDICATOR_SIZE / 2)),
                        INDICATOR_SIZE, INDICATOR_SIZE));

                    // The box and its text share the target's column. The box's top-left corner is
                    // 32 pixels up and left of the target point, and the text sits 32 + 8 = 40
                    // pixels below that point, just under the box.
                    compassDistances[i].SetArea(new Rectangle(
                        ((area.Width / 2)  + (int)compassPositions[i].X) - area.X,
                        ((area.Height / 2) + (int)compassPositions[i].Y) - area.Y + (INDICATOR_SIZE / 2 + 8),
                        INDICATOR_SIZE, INDICATOR_SIZE));
                }
            }
        }
    }
}
