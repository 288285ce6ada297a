/*
 * Shows a short "+N" or "-N" popup at a HUD position that fades in, holds, then fades out. When
 * floatUp is set it also drifts upward while fading out. Only one value is shown at a time: calls
 * to Show while one is on screen go into a queue. Update takes the next queued value only once the
 * current one has finished. Callers can pass an id to change, retime or remove a particular value,
 * whether it is on screen or still queued.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Fentato.Engine;

namespace AvaGlide.HUD
{
    /// <summary>
    /// The outer component carries the on-screen position and alpha, and valueDisplay is the text
    /// inside it.
    /// </summary>
    class HUDValueAdded : HUDBase
    {
        private const string plusSign = "+";
        private const string negSign = "-";

        /// <summary>
        /// Set in the constructor from the three phase times, after the field defaults below have
        /// been applied: 0.25 + 0.25 + 1.25 = 1.75 seconds. Changing the phase fields afterwards
        /// does not update it.
        /// </summary>
        public float TOTAL_DISPLAY_TIME;
        
        /// <summary>
        /// Counts down in seconds from the current value's display time. The popup hides when it
        /// reaches zero.
        /// </summary>
        private float displayTimer = 0;

        private HUDGiantTextBig valueDisplay;
        private int startX;
        private int startY;

        /// <summary>
        /// Applied in SetStartPosition. X is added for left or centre alignment and subtracted for
        /// right alignment, so the text stands clear of the given point on its aligned side.
        /// </summary>
        public int X_OFFSET = 10;
        public int Y_OFFSET = 33;

        /// <summary>
        /// Phase lengths in seconds. Update measures fade-in from the start and fade-out from the
        /// end of the countdown, and whatever time is left between them is the hold.
        /// </summary>
        public float FADE_IN_TIME = 0.25f;
        public float SHOW_DURATION = 0.25f;
        public float FADE_OUT_TIME = 1.25f;

        /// <summary>
        /// Pixels per second of upward drift during fade-out. For example, a 1/60-second frame
        /// moves it 2 pixels.
        /// </summary>
        public float MOVE_UP_SPEED = 120;

        bool showingValue;

        HAlignment textAlign;
        
        Color textColour;

        /// <summary>
        /// When false, the fade-out branch in Update never runs, so the popup stays fully opaque
        /// until its timer ends.
        /// </summary>
        bool floatUp = false;

        /// <summary>
        /// Holds a queued or current value. It is a class, so the foreach loops in SetValue and
        /// SetDisplayTime can change queue items in place.
        /// </summary>
        class ValueWithID
        {
            public int Value;
            public int ID;
            public float TotalDisplayTime;

            public ValueWithID()
            {
                Value = 0;
                ID = 0;
                TotalDisplayTime = 0;
            }

            public ValueWithID( int value, int id, float totalDisplayTime )
            {
                Value = value;
                ID = id;
                TotalDisplayTime = totalDisplayTime;
            }
        }

        /// <summary>
        /// The value on screen now. This single object is reused across shows rather than replaced.
        /// </summary>
        ValueWithID valueAdded = new ValueWithID();
        List<ValueWithID> valuesAddedQueue = new List<ValueWithID>(4);

        public HUDValueAdded(int startX, int startY, HAlignment align, Color textColour)
            : this(startX, startY, align, textColour, ViewportLocation.TopScreen, true)
        {
        }

        public HUDValueAdded(int startX, int startY, HAlignment align, Color textColour, ViewportLocation viewLocation, bool floatUp)
        {
            // Computed from the phase defaults, so the one-argument Show lasts 1.75 seconds unless
            // those fields were changed first.
            TOTAL_DISPLAY_TIME = FADE_IN_TIME + SHOW_DURATION + FADE_OUT_TIME;
            this.viewLocation = viewLocation;
            this.textColour = textColour;
            this.floatUp = floatUp;

            SetStartPosition( startX, startY, align);
        }
        
        public void SetStartPosition(int startX, int startY, HAlignment align)
        {
            //Changing the Halignment keeps the text on the correct side of the box.
            //As such it is used to set the X offset from the start position given
            //i.e. for left align, the offset is added, for right align it is subtracted
            textAlign = align;

            SetStartPosition(startX, startY);
        }

        public void SetStartPosition(int startX, int startY)
        {
            // Offsets are applied to the given point every time, so calling this again with the
            // same point leaves the result unchanged instead of adding the offset twice.
            this.startX = startX + X_OFFSET;
            if (textAlign == HAlignment.Right)
            {
                this.startX = startX - X_OFFSET;
            }

            this.startY = startY + Y_OFFSET;

            // Initialize rebuilds the text and hides the popup, so moving it while a value is
            // showing ends that value. The queue is kept.
            Initialize();
        }

        /// <summary>
        /// Creates the text at the start point, copies its rectangle to this component, then
        /// parents it. Once parented, the text is reset to an area at 0,0, and placement on screen
        /// comes from this component's area, which Update moves.
        /// </summary>
        private void Initialize()
        {
            showingValue = false;
            Visible = false;

            valueDisplay = new HUDGiantTextBig("+0");
            valueDisplay.HAlign = textAlign;
            valueDisplay.SetArea( new Rectangle( startX, startY, 50, 50 ));
            SetArea(valueDisplay.Rect);
            valueDisplay.Parent = this;
            valueDisplay.SetArea(new Rectangle(0, 0, 50, 50));
            valueDisplay.Color = textColour;
            
        }

        public void Show(int newValueAdded)
        {
            Show(newValueAdded, 0, TOTAL_DISPLAY_TIME);
        }

        public void Show(int newValueAdded, int id, float totalDisplayTime)
        {
            // Only one value shows at a time. Later values wait in arrival order until
            // ServiceQueue starts them.
            if (showingValue)
            {
                //Already showing a value, so this one gets queued up
                //will be called on later to fetch from the queue
                valuesAddedQueue.Add(new ValueWithID(newValueAdded, id, totalDisplayTime));
            }
            else
            {
                //Setup the values for the one being shown now
                valueAdded.ID = id;
                valueAdded.Value = newValueAdded;
                valueAdded.TotalDisplayTime = totalDisplayTime;

                //Start animation from beginning
                StaticPosition = true;
                // Starting at zero alpha lets the fade-in in Update bring the popup up from
                // invisible.
                Alpha = 0;
                showingValue = true;
                Visible = true;

                // The countdown starts at the full display time, so the first frames fall in the
                // fade-in range.
                displayTimer = totalDisplayTime;

                //Ensure the inner component does not resume an animation
                valueDisplay.StaticPosition = true;

                //Work out the text
                if (newValueAdded >= 0)
                {
                    valueDisplay.Text = plusSign;
                }
                else
                {
                    valueDisplay.Text = negSign;
                    newValueAdded = -newValueAdded;
                }

                // The magnitude picks a cached digit string. Values beyond the table's last index
                // show that last entry instead.
                int addIndex = (int)MathHelper.Clamp(newValueAdded, 0, StringManager.Instance.IntStrings.Length - 1);
                valueDisplay.TextBuilder.Append(StringManager.Instance.IntStrings[addIndex]);

                //Work out the size
                valueDisplay.CalculateSize();
                // The popup's area is resized to the measured text so that it fits the new number.
                SetArea(new Rectangle(startX, startY, valueDisplay.Rect.Width, valueDisplay.Rect.Height));
                valueDisplay.SetArea(new Rectangle(0, 0, 50, 50));
                valueDisplay.Color = textColour;
            }

        }

        public void SetValue(int value, int id)
        {
            // Only the value showing now with this id is changed in place. Otherwise the first
            // queued item with the id is changed. An unknown id changes nothing.
            if( showingValue && valueAdded.ID == id)
            {
                valueAdded.Value = value;

                if (value >= 0)
                {
                    valueDisplay.Text = plusSign;
                }
                else
                {
                    valueDisplay.Text = negSign;
                    value = -value;
                }
                int addIndex = (int)MathHelper.Clamp(value, 0, StringManager.Instance.IntStrings.Length - 1);
                valueDisplay.TextBuilder.Append(StringManager.Instance.IntStrings[addIndex]);
            }
            else
            {
                //find in the queued values and change it
                foreach( ValueWithID v in valuesAddedQueue)
                {
                    // Only the first match is changed, so duplicate ids in the queue keep their
                    // old values.
                    if( v.ID == id )
                    {
                        v.Value = value;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For the value on screen, the countdown restarts at the new total, which starts its
        /// fade-in over.
        /// </summary>
        public void SetDisplayTime(float totalDisplayTime, int id)
        {
            if (showingValue && valueAdded.ID == id)
            {
                valueAdded.TotalDisplayTime = totalDisplayTime;
                displayTimer = totalDisplayTime;
            }
            else
            {
                //find in the queued values and change it
                foreach (ValueWithID v in valuesAddedQueue)
                {
                    if (v.ID == id)
                    {
                        v.TotalDisplayTime = totalDisplayTime;
                        break;
                    }
                }
            }
        }

        public bool IsVisible( int id )
        {
            return showingValue && valueAdded.ID == id;
        }
        
        public void Remove(int id)
        {
            // Removing the shown value shortens it to at most the fade-out time, so it fades away
            // instead of vanishing. A queued value is simply dropped.
            if (showingValue && valueAdded.ID == id)
            {
                //Found it, start fading it out
                valueAdded.TotalDisplayTime = FADE_OUT_TIME;
                // A timer already inside the fade-out window is left alone, so it does not jump
                // back up.
                if(displayTimer > FADE_OUT_TIME)
                {
                    displayTimer = FADE_OUT_TIME;
                }
            }
            else
            {
                //Not showing, remove from queue
                for (int i = 0; i < valuesAddedQueue.Count; i++)
                {
                    if (valuesAddedQueue[i].ID == id)
                    {
                        valuesAddedQueue.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public void Clear()
        {
            Visible = false;
            showingValue = false;
            valuesAddedQueue.Clear();

            // An ID of -1 means calls for id 0, the default used by Show(int), no longer match the
            // cleared value.
            valueAdded.ID = -1;
            valueAdded.Value = 0;
            valueAdded.TotalDisplayTime = 0;
        }

        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            if (Visible)
            {
                // Seconds elapsed this frame are subtracted. On reaching zero the popup hides, and
                // the next queued value can start on a later frame.
                displayTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (displayTimer <= 0)
                {
                    showingValue = false;
                    Visible = false;
                }
                else
                {

                    //Animate!
                    float newAlpha = 1;
                    // The hold length. For example, with a 1.75 total it is 1.75 - (0.25 + 1.25) =
                    // 0.25 seconds.
                    float displayAddedTime = valueAdded.TotalDisplayTime - (FADE_IN_TIME + FADE_OUT_TIME);

                    // Fade-in covers the first FADE_IN_TIME seconds of the countdown. For example,
                    // with a 1.75 total and the timer at 1.6, time = 1.6 - 1.5 = 0.1 and alpha = 1
                    // - 0.1/0.25 = 0.6.
                    if (displayTimer >= displayAddedTime + FADE_OUT_TIME && FADE_IN_TIME > 0)
                    {
                        //fade in process
                        float time = displayTimer - (displayAddedTime + FADE_OUT_TIME);
                        newAlpha = 1 - (time / FADE_IN_TIME);
                    }
                    else if (displayTimer <= FADE_OUT_TIME && FADE_OUT_TIME > 0 && floatUp)
                    {
                        //move the text up
                        StaticPosition = false;
                        // Turning off static positioning on both components lets the area change
                        // below show up as movement.
                        valueDisplay.StaticPosition = false;

                        //fade out
                        newAlpha = displayTimer / FADE_OUT_TIME;

                        //move up
                        Rectangle newRect = Rect;
                        // The area moves up by speed times frame time, truncated to whole pixels
                        // each frame.
                        newRect.Y -= (int)((float)gameTime.ElapsedGameTime.TotalSeconds * MOVE_UP_SPEED);
                        SetArea(newRect);
                    }

                    // Clamping keeps alpha in the 0–1 range, even if the timer is past the
                    // expected window.
                    Alpha = MathHelper.Clamp(newAlpha, 0, 1);
                }
            }
            else
            {
                // New values start only after the previous one has hidden, on a later frame.
                ServiceQueue();

            }
        }

        /// <summary>
        /// Starts the oldest queued value, in first-in, first-out order. The value keeps its own id
        /// and display time.
        /// </summary>
        private void ServiceQueue()
        {
            //goes through the queue of messages and starts showing them if possible
            if (!showingValue && valuesAddedQueue.Count > 0)
            {
                ValueWithID v = valuesAddedQueue[0];
                valuesAddedQueue.RemoveAt(0);
                Show(v.Value, v.ID, v.TotalDisplayTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            valueDisplay.Draw(gameTime);
        }
    }
}
