/*
 * Animates the player's avatar riding the glider. It builds an avatar description from the
 * signed-in gamer or at random, creates the renderer, submits it to the render manager, then looks
 * up the matching render-side avatar. Each Update picks an emotion from crash state, speed and a
 * random timer, blends four directional poses from smoothed steering, and writes bones and facial
 * expression to that render avatar. A lock taken by both the gamer-avatar callback and Update
 * keeps the two from overlapping. Ragdoll, hand IK and complex blending run only when their static
 * switches are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Fentato.Engine;
using SynapseGaming.LightingSystem.Animation;
using Microsoft.Xna.Framework.GamerServices;

namespace AvaGlide.Gameplay
{
    class Pilot
    {
        private SynapseGaming.LightingSystem.Rendering.Avatar avatar;
        private AvatarDescription avatarDesc;
        private AvatarRenderer avatarRenderer;
        /// <summary>
        /// Held by GetGamerAvatarCallback while it builds the avatar and by Update while it
        /// animates, so Update never sees the fields mid-replacement on that path.
        /// </summary>
        private readonly object avatarLock = new object();

        /// <summary>
        /// Index order matters: slots 0 and 1 are driven by positive and negative steering X, slots
        /// 2 and 3 by positive and negative Y, matching blendWeightings.
        /// </summary>
        private static readonly string[] ANIMATION_NAMES = { "left_turn", "right_turn", "dive", "climb" };
        private AvatarMultiBlendAnimation multiAnimation;
        /// <summary>
        /// The avatar instance found inside the render manager by Submit; Update does nothing while
        /// it is null.
        /// </summary>
        private SynapseGaming.LightingSystem.Rendering.IAvatar synapseAvatar = null;

        private const float TIME_BETWEN_STALLED_SOUNDS = 2.0f;

        private AvatarEmotion emotion;
        private const float EXCITED_SPEED = 45.0f;
        private const float FRIGHTENED_SPEED = 80.0f;
        private const float RANDOM_EMOTION_TIME = 20.0f;

        /// <summary>
        /// Holds one weight per entry of ANIMATION_NAMES, rebuilt from the steering direction on
        /// each Update.
        /// </summary>
        private float[] blendWeightings;
        private static bool doRagdoll = false;
        private static bool doIK = false;
        private static bool doComplexBlend = false;
        private IKAnimator leftHandIK;
        private IKAnimator rightHandIK;
        private AvatarRagdoll ragdoll;
        private bool ragdolled;
        private bool initialisedRagdoll;

        private const float LERP_MULTIBLEND_TO_DIRECTION_RATE = 3.0f;
        /// <summary>
        /// The last smoothed direction, used as the start of the next frame's lerp.
        /// </summary>
        private Vector2 previousDirection = Vector2.Zero;
        private const string DEFAULT_ANIMATION_NAME = "idle";

        private bool crashed;

        private const float ANIMATION_SPEED = 0.426f; // This is defined by the speed of the Pilot fiddling about in his seat while it is moving to try to maintain his balance.

        /// <summary>
        /// Counts down only while the pilot is calm and the emotion is not fixed. When it passes
        /// zero, a random emotion is chosen.
        /// </summary>
        private float randomEmotionTimer = RANDOM_EMOTION_TIME;
        private bool fixedEmotion;
        /// <summary>
        /// Starts below zero so the first stall gasps at once. After that, a stall is voiced at
        /// most every TIME_BETWEN_STALLED_SOUNDS seconds.
        /// </summary>
        private float stalledSoundTime = -1.0f;

        public Matrix World
        {
            get { return avatar.World; }
            set { avatar.World = value; }
        }

        public Emotion CurrentEmotion
        {
            get { return emotion.CurrentEmotion; }
        }

        public bool FixedEmotion
        {
            get { return fixedEmotion; }
            set
            {
                // Only the change from free to fixed refills the random timer, and the timer does
                // not run while fixed. So once the emotion is freed, the next random change is a
                // full RANDOM_EMOTION_TIME away.
                if (!fixedEmotion && value)
                {
                    randomEmotionTimer = RANDOM_EMOTION_TIME;
                }
                fixedEmotion = value;
            }
        }

        public bool Visible
        {
            get
            {
                // Reads false when no avatar exists, and setting the value with no avatar is
                // ignored.
                if (avatar == null)
                {
                    return false;
                }
                return avatar.Visible;
            }
            set
            {
                if (avatar != null)
                {
                    avatar.Visibility = value ? SynapseGaming.LightingSystem.Core.ObjectVisibility.Rendered : SynapseGaming.LightingSystem.Core.ObjectVisibility.None;
                }
            }
        }

        public Pilot()
        {
            multiAnimation = new AvatarMultiBlendAnimation(DEFAULT_ANIMATION_NAME, ANIMATION_NAMES);
            blendWeightings = new float[ANIMATION_NAMES.Length];
            emotion = new AvatarEmotion(Emotion.Neutral);

            // Every weight starts at zero except slot 0, so before any steering the blend holds
            // only the first animation.
            ZeroBlendWeights();
            blendWeightings[0] = 1.0f;
        }

        private void ZeroBlendWeights()
        {
            for (int i = 0; i < blendWeightings.Length; ++i)
            {
                blendWeightings[i] = 0.0f;
            }
        }

        public void LoadContent(ContentManager content)
        {
            multiAnimation.LoadContent(content);
        }

        public void SetAvatar(PlayerIndex player, bool useGamerAvatar)
        {
            SetAvatar(player, useGamerAvatar, false);
        }

        public void SetAvatar(PlayerIndex player, bool useGamerAvatar, bool castShadows)
        {
            // Clearing avatarDesc makes Update return early until a new description is in place.
            // Any previous renderer is then removed from the render manager and disposed.
            // Exceptions anywhere below are caught and discarded, so the caller gets no failure
            // signal.
            avatarDesc = null;

            try
            {
                if (avatarRenderer != null)
                {
                    Remove();
                    Unload();
                }

                if (useGamerAvatar)
                {
                    for (int i = 0; i < SignedInGamer.SignedInGamers.Count; ++i)
                    {
                        SignedInGamer gamer = SignedInGamer.SignedInGamers[i];
                        if (gamer.PlayerIndex == player && !gamer.IsGuest)
                        {
                            // This call returns at once and GetGamerAvatarCallback finishes the
                            // set-up, so the avatar is not ready when SetAvatar returns. Guests,
                            // or no gamer on that index, fall through to a random avatar.
                            AvatarDescription.BeginGetFromGamer(gamer, GetGamerAvatarCallback, null);
                            return;
                        }
                    }
                }

                avatarDesc = AvatarDescription.CreateRandom();
                FinishSetAvatar();
            }
            catch (Exception)
            {
            }
        }

        private void GetGamerAvatarCallback(IAsyncResult getGamerAvaterResult)
        {
            lock (avatarLock)
            {
            // An incomplete result or an exception from EndGetFromGamer leaves avatarDesc null,
            // and the random fallback below then applies.
            if (getGamerAvaterResult != null && getGamerAvaterResult.IsCompleted)
            {
                try
                {
                    avatarDesc = AvatarDescription.EndGetFromGamer(getGamerAvaterResult);
                }
                catch (Exception)
                {
                    avatarDesc = null;
                }
            }

            if (avatarDesc == null || !avatarDesc.IsValid)  // guard against GetFromGamer reporting success and returning a blank
            {
                avatarDesc = AvatarDescription.CreateRandom();
            }

            FinishSetAvatar();
            }
        }

        private void FinishSetAvatar()
        {
            // Needs avatarDesc set. It builds the renderer and render avatar from it, binds the
            // skin bones to the blend animation's bone array, and submits last so the lookup can
            // find the new avatar.
            avatarRenderer = new AvatarRenderer(avatarDesc, false);

            avatar = new SynapseGaming.LightingSystem.Rendering.Avatar(avatarRenderer, avatarDesc);
            avatar.Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.Rendered;

            multiAnimation.InitialiseDefaultAnimation();

            avatar.SkinBones = multiAnimation.BoneTransforms;
            avatar.World = Matrix.Identity;

            // A ragdoll exists only when doRagdoll is set. Reset and OnGliderCrashed touch it only
            // in that case.
            if (doRagdoll)
                ragdoll = new AvatarRagdoll(avatarRenderer);

            ragdolled = false;

            // Each hand's IK chain is given as four bone indices in the listed order.
            List<int> leftHand = new List<int>(4);
            leftHand.Add(33);
            leftHand.Add(25);
            leftHand.Add(20);
            leftHand.Add(12);
            leftHandIK = new IKAnimator(leftHand, avatarRenderer);
            List<int> rightHand = new List<int>(4);
            rightHand.Add(36);
            rightHand.Add(28);
            rightHand.Add(22);
            rightHand.Add(16);
            rightHandIK = new IKAnimator(rightHand, avatarRenderer);

            emotion.SetEmotion(Emotion.Happy);

            Submit();
        }

        public void Unload()
        {
            avatarRenderer.Dispose();
            avatarDesc = null;
            avatar = null;
        }

        public void Reset()
        {
            crashed = false;

            // The ragdoll is reset only if a crash started it. Clearing crashed stops Update from
            // forcing the Crashed emotion.
            if (ragdolled == true)
            {
                ragdolled = false;
                ragdoll.Reset();
            }
        }

        public void OnGliderCrashed(Vector3 velocity)
        {
            emotion.SetEmotion(Emotion.Crashed);
            crashed = true;

            if (doRagdoll)
            {
                // The ragdoll starts from the current animated bones and world transform, given
                // the glider's velocity.
                ragdoll.Start(multiAnimation.BoneTransforms, World, velocity);
                ragdolled = true;
            }
        }

        public void OnGliderStalled()
        {
            if (stalledSoundTime <= 0.0f)
            {
                // Female body types get the female gasp, and a missing description falls back to
                // the male one. Both play at the avatar's world position.
                if (avatarDesc != null && avatarDesc.BodyType == AvatarBodyType.Female)
                    SoundManager.Instance.PlayCue("GaspFemale", World.Translation);
                else
                    SoundManager.Instance.PlayCue("GaspMale", World.Translation);
                SetEmotion(Emotion.Frightened);
                stalledSoundTime = TIME_BETWEN_STALLED_SOUNDS;
            }
        }

        // Don't call this too frequently. Only call it if you want the emotion to change. It might change anyway within x seconds.
        public void SetEmotion(Emotion newEmotion)
        {
                emotion.SetEmotion(newEmotion);
        }

        public void Update(GameTime gameTime, Vector2 pilotDirection, Vector3 leftHandPosition, Vector3 rightHandPosition, float speed, float flareMagnitude)
        {
            // The stall cooldown runs down on every call, even while the avatar is not ready and
            // the rest of Update is skipped.
            stalledSoundTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            lock (avatarLock)
            {

            // Nothing is animated until the renderer reports Ready and Submit has found the render
            // avatar.
            if (avatar == null || avatarDesc == null || avatarRenderer == null || avatarRenderer.State != AvatarRendererState.Ready || synapseAvatar == null)
            {
                return;
            }

            // Update Emotion?
            if (!fixedEmotion)
            {
                // Priority runs crashed first, then Frightened above speed 80, then Excited above
                // 45. The random timer runs only at 45 or below, so at speed 60 the pilot is
                // Excited and the timer stays paused.
                if (crashed)
                {
                    emotion.SetEmotion(Emotion.Crashed);
                }
                else if (speed > FRIGHTENED_SPEED)
                {
                    emotion.SetEmotion(Emotion.Frightened);
                }
                else if (speed > EXCITED_SPEED)
                {
                    emotion.SetEmotion(Emotion.Excited);
                }
                else if (randomEmotionTimer > 0.0f)
                {
                    randomEmotionTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (randomEmotionTimer <= 0.0f)
                    {
                        int randomEmotion = PseudoRandom.Next(0, 3);
                        emotion.SetEmotion((Emotion)randomEmotion);
                        // The next random change is 17.5 to 22.5 seconds away, that is 20 minus or
                        // plus 12.5% of 20.
                        randomEmotionTimer = PseudoRandom.Next(RANDOM_EMOTION_TIME - (RANDOM_EMOTION_TIME * 0.125f), RANDOM_EMOTION_TIME + (RANDOM_EMOTION_TIME * 0.125f));
                    }
                }
            }
            emotion.Update(gameTime);

            if (doRagdoll && !initialisedRagdoll)
            {
                ragdoll.Initialise();
                initialisedRagdoll = true;
            }

            ZeroBlendWeights();
            // The lerp factor is three times the frame time: at 60 fps it is 0.05, so a jump from
            // (0,0) to (1,0) gives X 0.05 on the first frame. Flare then pulls Y toward -1, fully
            // at flareMagnitude 1, which puts full weight on slot 3.
            pilotDirection = Vector2.Lerp(previousDirection, pilotDirection, (float)gameTime.ElapsedGameTime.TotalSeconds * LERP_MULTIBLEND_TO_DIRECTION_RATE);    // Don't make this too fast: want to smoothly blend between poses
            pilotDirection.Y = MathHelper.Lerp(pilotDirection.Y, -1.0f, flareMagnitude);
            previousDirection = pilotDirection;

            // Each axis feeds one weight by its sign, so at most two weights are non-zero. An axis
            // at exactly zero leaves both of its slots at zero.
            if (pilotDirection.X > 0.0f)
            {
                blendWeightings[0] = pilotDirection.X;
            }
            else
            if (pilotDirection.X < 0.0f)
            {
                blendWeightings[1] = -pilotDirection.X;
            }

            if (pilotDirection.Y > 0.0f)
            {
                blendWeightings[2] = pilotDirection.Y;
            }
            else if (pilotDirection.Y < 0.0f)
            {
                blendWeightings[3] = -pilotDirection.Y;
            }

            // While ragdolled, the ragdoll supplies the world transform and bones, and blending
            // and IK are skipped.
            if (ragdolled)
            {
                World = ragdoll.Update(gameTime);
                synapseAvatar.SkinBones = ragdoll.BoneTransforms;
            }
            else
            {
                // Animation time runs at 0.426 of game time. A 1/60 s frame of about 166,667 ticks
                // advances the animation about 71,000 ticks.
                TimeSpan animTime = gameTime.ElapsedGameTime;
                long ticks = gameTime.ElapsedGameTime.Ticks;
                animTime = new TimeSpan((long)(ticks * ANIMATION_SPEED));

                // === UPDATE ===
                if (doComplexBlend)
                {
                    multiAnimation.UpdateBlendComplex(animTime, blendWeightings, true);
                }
                else
                {
                    multiAnimation.UpdateBlendSimple(animTime, blendWeightings, true);
                }

                if (doIK)
                {
                    // IK edits the blended bones in place before they are handed to the render
                    // avatar.
                    leftHandIK.Update(multiAnimation.BonesForEdit, leftHandPosition);
                    rightHandIK.Update(multiAnimation.BonesForEdit, rightHandPosition);
                }
                synapseAvatar.SkinBones = multiAnimation.BoneTransforms;
            }

            // Animate expression
            synapseAvatar.Expression = emotion.Expression;
            }
        }

        /// <summary>
        /// Submits the avatar to the graphics engine.
        /// </summary>
        private void Submit()
        {
            RenderManager.Instance.Submit(avatar);

            // After a 100 ms pause, the render manager's avatars are searched for the first one
            // whose Description matches avatarDesc. If the search throws, synapseAvatar is cleared
            // and Update keeps returning early.
            Thread.Sleep(100);
            List<SynapseGaming.LightingSystem.Rendering.Avatar> avatars = new List<SynapseGaming.LightingSystem.Rendering.Avatar>(2);

            try
            {
                RenderManager.Instance.GetAvatars(avatars);
                foreach (SynapseGaming.LightingSystem.Rendering.Avatar a in avatars)
                {
                    if (a.Description == avatarDesc)
                    {
                        synapseAvatar = a;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                synapseAvatar = null;
            }
        }

        /// <summary>
        /// Removes the avatar from the graphics engine.
        /// </summary>
        public void Remove()
        {
            RenderManager.Instance.Remove(avatar);
        }

    }
}
