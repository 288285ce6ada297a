/*
 * Drives an avatar's facial expression over time from one chosen emotion. SetEmotion switches to a
 * non-default emotion for a limited time, and SetCurrentExpression builds that emotion's base face
 * and timers. Update, called once per frame, counts down shared timers that revert to the default
 * emotion, trigger random glances, vary the mouth or eyes for some emotions, and schedule blinks.
 * Blinks and glances save the eyes they replace and restore them when they end, and glances and
 * dazed eye steps wait while a blink is in progress.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;

namespace Fentato.Engine
{       
    public class AvatarEmotion
    {
        /// <summary>
        /// Mouths an excited face switches between every 2 to 3 seconds; Update picks an entry at
        /// random, so the same mouth can repeat.
        /// </summary>
        private static readonly AvatarMouth[] RANDOM_EXCITED_MOUTHS = new AvatarMouth[] { AvatarMouth.Laughing, AvatarMouth.PhoneticDth, AvatarMouth.PhoneticAi, AvatarMouth.SemiOpen, AvatarMouth.Shocked, AvatarMouth.Happy };
        private static readonly AvatarMouth[] RANDOM_FRIGHTENED_MOUTHS = new AvatarMouth[] { AvatarMouth.Angry, AvatarMouth.SemiOpen, AvatarMouth.Shocked, AvatarMouth.Sad, AvatarMouth.Confused };
        /// <summary>
        /// Order a dazed eye steps through: each change moves to the next entry, wrapping from
        /// LookRight back to LookUp.
        /// </summary>
        private static readonly AvatarEye[] DAZED_EYES = new AvatarEye[] {AvatarEye.LookUp, AvatarEye.LookLeft, AvatarEye.LookDown, AvatarEye.LookRight};
        
        /// <summary>
        /// Gap before the first glance after a return to the default emotion; later gaps are drawn
        /// between 5.5 and 7.5 seconds.
        /// </summary>
        const float NO_LOOK_TIME            = 6.5f;
        const float LOOK_TIME               = 3.0f;

        /// <summary>
        /// Blink gap for First and Happy; other emotions offset it, giving 4 s for Excited, 2 s for
        /// Sad, 3 s for Dazed and 14 s for Frightened.
        /// </summary>
        const float DEFAULT_NO_BLINK_TIME   = 6.0f;
        /// <summary>
        /// Blinks last 0.10 to 0.20 seconds, this value plus or minus 0.05.
        /// </summary>
        const float DEFAULT_BLINK_TIME      = 0.15f;
        /// <summary>
        /// Used only as the Angry face's blink gap.
        /// </summary>
        const float DEFAULT_EMOTION_DURATION = 10.0f;

        /// <summary>
        /// Lower bound of a glance's length; glances last 2.5 to 3.5 seconds.
        /// </summary>
        const float VARIATION_TIME          = 2.5f;
        /// <summary>
        /// Used as the fractional jitter of the blink gap: each new gap is the base gap plus or
        /// minus 10 percent.
        /// </summary>
        const float DAZED_EYES_TIME         = 0.1f;
                
        /// <summary>
        /// Seconds left before a non-default emotion reverts; counted only while currentEmotion
        /// differs from defaultEmotion.
        /// </summary>
        float emotionTimer;    

        /// <summary>
        /// These alternate: while noBlinkTimer is positive the eyes are open, and once it runs out
        /// blinkTimer times the closed-eye spell.
        /// </summary>
        float noBlinkTimer;
        float blinkTimer;

        /// <summary>
        /// noLookTimer times the gap before a glance and lookTimer the glance itself; only one of
        /// them counts down at a time.
        /// </summary>
        float noLookTimer;
        float lookTimer;

        Emotion defaultEmotion;
        Emotion requestedEmotion;
        Emotion currentEmotion;
        AvatarExpression expression;

        /// <summary>
        /// Eyes restored when a glance ends, taken from the emotion's base face and replaced by the
        /// eyes shown when each glance starts.
        /// </summary>
        private AvatarEye defaultLeftEyeExpression;
        private AvatarEye defaultRightEyeExpression;

        /// <summary>
        /// Eyes restored when a blink ends, captured when the blink begins, so a blink during a
        /// glance reopens onto the glance.
        /// </summary>
        private AvatarEye noBlinkLeftEyeExpression;
        private AvatarEye noBlinkRightEyeExpression;

        /// <summary>
        /// Countdowns to the next random mouth for Excited or Frightened and to each dazed eye's
        /// next step; SetCurrentExpression seeds the ones its emotion uses.
        /// </summary>
        private float excitedTimer;
        private float frightenedTimer;
        private float leftEyeDazedTimer;
        private float rightEyeDazedTimer;

        /// <summary>
        /// Base blink gap of the current emotion, the centre of the range drawn when a blink ends.
        /// </summary>
        private float  defaultNoBlinkTime;

        /// <summary>
        /// Gets the expression.
        /// </summary>
        /// <value>The expression.</value>
        public AvatarExpression Expression
        {
            get { return expression; }
        }

        /// <summary>
        /// Gets the current emotion.
        /// </summary>
        /// <value>The current emotion.</value>
        public Emotion CurrentEmotion
        {
            get { return currentEmotion; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AvatarEmotion"/> class.
        /// </summary>
        /// <param name="defaultEmotion">The default emotion.</param>
        public AvatarEmotion(Emotion defaultEmotion)
        {            
            this.defaultEmotion     = defaultEmotion;
            currentEmotion          = defaultEmotion;
            requestedEmotion        = defaultEmotion;            

            // Not counted until a non-default emotion is set, because Update decrements it only
            // while currentEmotion differs from defaultEmotion.
            emotionTimer            = -1.0f;
            blinkTimer              = 0;
            // SetCurrentExpression below replaces this for every emotion it has a case for.
            noBlinkTimer            = DEFAULT_NO_BLINK_TIME;
            noLookTimer             = NO_LOOK_TIME;
            lookTimer               = 0;

            // Must exist before SetCurrentExpression, which writes each feature into it.
            expression              = new AvatarExpression();   
            SetCurrentExpression();
        } 
        
        /// <summary>
        /// Sets the current expression.
        /// </summary>
        private void SetCurrentExpression()
        {
            // Zeroing this ends any blink in progress; a leftover positive value would hold off
            // glances and dazed eye steps, which wait for blinkTimer <= 0, until the next blink
            // ran it down.
            blinkTimer = 0;

            // An emotion with no case below leaves the face and blink gap as they were.
            switch (currentEmotion)
            {
                case Emotion.First:

                    expression.Mouth = AvatarMouth.Neutral;
                    expression.LeftEye = AvatarEye.Neutral;
                    expression.RightEye = AvatarEye.Neutral;
                    expression.LeftEyebrow = AvatarEyebrow.Neutral;
                    expression.RightEyebrow = AvatarEyebrow.Neutral;
                    noBlinkTimer = DEFAULT_NO_BLINK_TIME;
                    break;

                case Emotion.Happy:

                    expression.Mouth = AvatarMouth.Happy;
                    expression.LeftEye = AvatarEye.Happy;
                    expression.RightEye = AvatarEye.Happy;
                    expression.LeftEyebrow = AvatarEyebrow.Neutral;
                    expression.RightEyebrow = AvatarEyebrow.Neutral;
                    noBlinkTimer = DEFAULT_NO_BLINK_TIME;

                    break;

                case Emotion.Excited:

                    expression.Mouth = AvatarMouth.PhoneticAi;
                    expression.LeftEye = AvatarEye.Happy;
                    expression.RightEye = AvatarEye.Happy;
                    expression.LeftEyebrow = AvatarEyebrow.Raised;
                    expression.RightEyebrow = AvatarEyebrow.Raised;
                    noBlinkTimer = DEFAULT_NO_BLINK_TIME - 2.0f;
                    excitedTimer = PseudoRandom.Next(2.0f, 3.0f);

                    break;

                case Emotion.Angry:

                    expression.Mouth = AvatarMouth.Angry;
                    expression.LeftEye = AvatarEye.Angry;
                    expression.RightEye = AvatarEye.Angry;
                    expression.LeftEyebrow = AvatarEyebrow.Angry;
                    expression.RightEyebrow = AvatarEyebrow.Angry;
                    noBlinkTimer = DEFAULT_EMOTION_DURATION;

                    break;

                case Emotion.Sad:

                    expression.Mouth = AvatarMouth.Sad;
                    expression.LeftEye = AvatarEye.Sad;
                    expression.RightEye = AvatarEye.Sad;
                    expression.LeftEyebrow = AvatarEyebrow.Sad;
                    expression.RightEyebrow = AvatarEyebrow.Sad;
                    noBlinkTimer = DEFAULT_NO_BLINK_TIME - 4.0f;

                    break;

                case Emotion.Frightened:

                    expression.Mouth = AvatarMouth.Shocked;
                    expression.LeftEye = AvatarEye.Shocked;
                    expression.RightEye = AvatarEye.Shocked;
                    expression.LeftEyebrow = AvatarEyebrow.Raised;
                    expression.RightEyebrow = AvatarEyebrow.Raised;
                    noBlinkTimer = DEFAULT_NO_BLINK_TIME + 8.0f;
                    frightenedTimer = PseudoRandom.Next(2.0f, 3.0f);

                    break;

                case Emotion.Dazed:

                    expression.Mouth = AvatarMouth.Confused;
                    expression.LeftEye = AvatarEye.LookUp;
                    expression.RightEye = AvatarEye.LookDown;
                    expression.LeftEyebrow = AvatarEyebrow.Confused;
                    expression.RightEyebrow = AvatarEyebrow.Confused;
                    noBlinkTimer = DEFAULT_NO_BLINK_TIME - 3.0f;
                    // Each eye gets its own 0.07 to 0.13 second step timer, so the two eyes drift
                    // out of step.
                    leftEyeDazedTimer = PseudoRandom.Next(0.07f, 0.13f);
                    rightEyeDazedTimer = PseudoRandom.Next(0.07f, 0.13f);

                    break;
            }

            // Captured after the switch so that a glance still running across an emotion change
            // ends on the new emotion's eyes.
            defaultNoBlinkTime              = noBlinkTimer;
            defaultLeftEyeExpression        = expression.LeftEye;
            defaultRightEyeExpression       = expression.RightEye;

            noBlinkLeftEyeExpression        = expression.LeftEye;
            noBlinkRightEyeExpression       = expression.RightEye;

            // Reset look timers
            if (currentEmotion == defaultEmotion)
            {
                // Only a return to the default restarts the 6.5 second gap; switching to another
                // emotion leaves the glance timers running.
                noLookTimer                    = NO_LOOK_TIME;
                lookTimer                      = 0;
            }            
        }

        /// <summary>
        /// Sets the emotion.
        /// </summary>
        /// <param name="emotion">The emotion.</param>
        public void SetEmotion(Emotion emotion)
        {
            // Duration drawn between 9 and 11 seconds.
            SetEmotion(emotion, PseudoRandom.Next(9.0f, 11.0f));
        }

        /// <summary>
        /// Sets the emotion.
        /// </summary>
        /// <param name="emotion">The emotion.</param>
        /// <param name="duration">The duration.</param>
        public void SetEmotion(Emotion emotion, float duration)
        {            
            // Repeating the active non-default emotion only extends it, leaving the face and its
            // variation timers untouched.
            if (currentEmotion == emotion && emotion != defaultEmotion)
            {
                emotionTimer = duration;
            }
            else
            {
                // Requesting the default leaves emotionTimer alone, since it is not counted while
                // the default is current.
                if (emotion != defaultEmotion)
                {
                    requestedEmotion   = emotion;
                    emotionTimer       = duration;
                }

                // Example: default Happy, current Sad; SetEmotion(Happy) switches back at once,
                // while SetEmotion(Angry, 5) sets a 5 second timer and rebuilds the face as Angry.
                if (emotion != currentEmotion)
                {
                    currentEmotion = emotion;
                    SetCurrentExpression();
                }
            }
        }

        /// <summary>
        /// Updates the specified game time.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public void Update(GameTime gameTime)
        {                 
            float elapsed = (float) gameTime.ElapsedGameTime.TotalSeconds;

            // Emotions in this group glance around; any emotion other than the default counts
            // down emotionTimer and reverts to the default.
            if (currentEmotion == Emotion.First || currentEmotion == Emotion.Happy || currentEmotion == Emotion.Excited || currentEmotion == Emotion.Frightened)
            {
                // Glances neither start nor end during a blink, so the eyes saved by a blink stay
                // valid until it reopens.
                if (blinkTimer <= 0)
                {
                    if (noLookTimer > 0)
                    {
                        noLookTimer -= elapsed;

                        if (noLookTimer <= 0)
                        {
                            // Save the eyes the glance hides so they can be put back when it ends.
                            defaultLeftEyeExpression        = expression.LeftEye;
                            defaultRightEyeExpression       = expression.RightEye;

                            // Adds 0 to 3 to the LookLeft enum value, choosing one of the four
                            // values starting there; both eyes look the same way.
                            AvatarEye newEye                = AvatarEye.LookLeft + PseudoRandom.Next(0, 4);                        

                            expression.LeftEye = newEye;
                            expression.RightEye = newEye;

                            lookTimer                       = PseudoRandom.Next(VARIATION_TIME, 3.5f);
                        }
                    }
                    else if (lookTimer > 0)
                    {
                        lookTimer -= elapsed;

                        if (lookTimer <= 0)
                        {
                            expression.LeftEye = defaultLeftEyeExpression;
                            expression.RightEye = defaultRightEyeExpression;

                            // Next gap before a glance, 5.5 to 7.5 seconds.
                            noLookTimer                     = PseudoRandom.Next(NO_LOOK_TIME - 1.0f, NO_LOOK_TIME + 1.0f);
                        }
                    }
                }
            }
            // Runs after the glance step, so on the frame the timer expires the rest of Update
            // already acts on the default emotion.
            if (currentEmotion != defaultEmotion)
            {
                emotionTimer -= elapsed;

                if (emotionTimer <= 0)
                {
                    currentEmotion = defaultEmotion;
                    // Because the emotion is now the default, this also restarts the glance
                    // timers.
                    SetCurrentExpression();
                }
            }

            // Mouth variation for excitement
            if (currentEmotion == Emotion.Excited)
            {
                excitedTimer -= elapsed;

                if (excitedTimer <= 0)
                {
                    // Next(0, Length) excludes the upper bound, so every index can be picked.
                    expression.Mouth = RANDOM_EXCITED_MOUTHS[PseudoRandom.Next(0, RANDOM_EXCITED_MOUTHS.Length)];
                    excitedTimer = PseudoRandom.Next(2.0f, 3.0f);
                }
            }
            else if (currentEmotion == Emotion.Frightened)
            {
                frightenedTimer -= elapsed;

                if (frightenedTimer <= 0)
                {
                    expression.Mouth = RANDOM_FRIGHTENED_MOUTHS[PseudoRandom.Next(0, RANDOM_FRIGHTENED_MOUTHS.Length)];
                    frightenedTimer = PseudoRandom.Next(2.0f, 3.0f);
                }
            }
            else if (currentEmotion == Emotion.Dazed)
            {
                // Dazed eyes hold still during a blink, so the closed eyes are not replaced
                // mid-blink.
                if (blinkTimer <= 0)
                {
                    leftEyeDazedTimer -= elapsed;
                    if (leftEyeDazedTimer <= 0)
                    {
                        // An eye not found in DAZED_EYES starts from index 0, so its first step
                        // goes to LookLeft. Example: LookDown at 2 steps to LookRight at 3, which
                        // then wraps to LookUp.
                        int eyeIndex = 0;
                        for (int i = 0; i < DAZED_EYES.Length; i++)
                        {
                            if (expression.LeftEye == DAZED_EYES[i])
                            {
                                eyeIndex = i;
                                break;
                            }
                        }
                        eyeIndex++;
                        if (eyeIndex >= DAZED_EYES.Length) eyeIndex = 0;
                        expression.LeftEye = DAZED_EYES[eyeIndex];
                        leftEyeDazedTimer = PseudoRandom.Next(0.07f, 0.13f);
                    }

                    rightEyeDazedTimer -= elapsed;
                    if (rightEyeDazedTimer <= 0)
                    {
                        int eyeIndex = 0;
                        for (int i = 0; i < DAZED_EYES.Length; i++)
                        {
                            if (expression.RightEye == DAZED_EYES[i])
                            {
                                eyeIndex = i;
                                break;
                            }
                        }
                        eyeIndex++;
                        if (eyeIndex >= DAZED_EYES.Length) eyeIndex = 0;
                        expression.RightEye = DAZED_EYES[eyeIndex];                        
                        rightEyeDazedTimer = PseudoRandom.Next(0.07f, 0.13f);
                    }
                }
            }

            // Blink
            if (noBlinkTimer > 0)
            {
                // A blink starts on the frame the gap runs out; because of the else below,
                // blinkTimer is counted only from the next frame.
                noBlinkTimer -= elapsed;

                if (noBlinkTimer <= 0)
                {
                    // Keep the eyes being closed, including a glance or dazed direction, so the
                    // blink reopens onto them.
                    noBlinkLeftEyeExpression = expression.LeftEye;
                    noBlinkRightEyeExpression = expression.RightEye;


                    expression.LeftEye = AvatarEye.Blink;
                    expression.RightEye = AvatarEye.Blink;

                    blinkTimer = PseudoRandom.Next(DEFAULT_BLINK_TIME - 0.05f, DEFAULT_BLINK_TIME + 0.05f);                    
                }                
            }
            else if (blinkTimer > 0)
            {
                blinkTimer -= elapsed;

                if (blinkTimer <= 0)
                {
                    expression.LeftEye = noBlinkLeftEyeExpression;
                    expression.RightEye = noBlinkRightEyeExpression;   

                    // Example: a base gap of 6 seconds gives a next gap between 5.4 and 6.6
                    // seconds.
                    noBlinkTimer = PseudoRandom.Next(defaultNoBlinkTime - (defaultNoBlinkTime * DAZED_EYES_TIME), defaultNoBlinkTime + (defaultNoBlinkTime * DAZED_EYES_TIME));
                    
                }
            }            
        }

    }
}
